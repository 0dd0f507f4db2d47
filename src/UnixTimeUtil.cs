/*
 * Gives Unix epoch milliseconds; a DateTime of Unspecified kind counts as local time.
 */
namespace DeckTracker
{
    using System;

    public static class UnixTimeUtil
    {
        public static long ToUnixTimeMilliseconds(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
        }
    }
}

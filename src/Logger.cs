namespace DeckTracker
{
    using System;

    using DeckTracker.Messages;

    /// <summary>
    /// Writes lines to the client: "timestamp|Type|text", or "timestamp|Command|id|text" for a
    /// command's answer, mirroring the command lines that MessageDispatcher parses. Diagnostics go
    /// out as Debug lines.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Written only in debug mode.
        /// </summary>
        public static void Log(string message)
        {
            if (State.DebugMode)
            {
                Log(MessageType.Debug, message);
            }
        }

        public static void LogError(string message)
        {
            Log(MessageType.Debug, message);
        }

        public static void Log(MessageType type, object message)
        {
            Log(DateTime.UtcNow.ToUnixTimeMilliseconds(), type, message);
        }

        public static void Log(MessageType type, int commandId, object message)
        {
            Log(type, $"{commandId}|{ToText(message)}");
        }

        public static void Log(long timestamp, MessageType type, object message)
        {
            SocketStreamServer.WriteLine($"{timestamp}|{type}|{ToText(message)}");
        }

        private static string ToText(object message)
        {
            return message == null ? "" : message as string ?? Json.ToJson(message);
        }
    }
}

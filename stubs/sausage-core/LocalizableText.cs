// Stand-in for the game's dwd.core localization (assembly sausage-core): a text id and the string
// table, which the host fills.
using System.Collections.Generic;

namespace dwd.core.localization
{
    public class LocalizableText
    {
        public static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

        public string id;

        public LocalizableText(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// The text in the string table, else the id.
        /// </summary>
        public override string ToString()
        {
            return id != null && Strings.TryGetValue(id, out var text) ? text : id;
        }
    }
}

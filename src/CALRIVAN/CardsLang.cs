/*
 * Card-related text tables read from translation data. Types and classes are flat maps; instances,
 * equipment and keywords are two-level maps. Each map starts empty, so a section missing from the
 * data leaves an empty map rather than null.
 */
using System.Collections.Generic;

namespace CALRIVAN
{
    public class CardsLang
    {
        public Dictionary<string, string> types { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> classes { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, string>> instances { get; set; } = new Dictionary<string, Dictionary<string, string>>();
        public Dictionary<string, Dictionary<string, string>> equipment { get; set; } = new Dictionary<string, Dictionary<string, string>>();
        public Dictionary<string, Dictionary<string, string>> keywords { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }
}

/*
 * Root of the deserialized translation tree, with one section per content area. ById walks a
 * dot-separated path: each part indexes the current value if it is a dictionary, and otherwise
 * reads a public property of that name by reflection. For example, "cards.types.x" reads the cards
 * property, then its types map, then the key "x".
 */
using System.Collections;
using System.Collections.Generic;

namespace CALRIVAN
{
    public class Translation
    {
        public Dictionary<string, UILang> ui { get; set; } = new Dictionary<string, UILang>();
        public CardsLang cards { get; set; } = new CardsLang();
        public Dictionary<string, CharacterLang> characters { get; set; } = new Dictionary<string, CharacterLang>();
        public Dictionary<string, HeistLang> heists { get; set; } = new Dictionary<string, HeistLang>();
        public Dictionary<string, HeistDialogue> dialogues { get; set; } = new Dictionary<string, HeistDialogue>();
        public Dictionary<string, HeistDialogue> choices { get; set; } = new Dictionary<string, HeistDialogue>();
        public Dictionary<string, HackingLang> hackings { get; set; } = new Dictionary<string, HackingLang>();
        public Dictionary<string, Dictionary<string, Dictionary<string, string>>> intermissions { get; set; } = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        public Dictionary<string, string> lootAssets { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> cyberware { get; set; } = new Dictionary<string, string>();

        public string ById(string id)
        {
            object current = this;
            foreach (var part in id.Split('.'))
            {
                // The non-generic dictionary indexer returns null for a missing key, as does a
                // missing property. Once the value is null, it stays null through the remaining
                // parts.
                current = current is IDictionary dictionary ? dictionary[part] : current?.GetType().GetProperty(part)?.GetValue(current);
            }
            // A null result throws KeyNotFoundException with the full id. If the path ends on a
            // dictionary or another non-string value, the cast fails instead.
            return (string)current ?? throw new KeyNotFoundException(id);
        }
    }
}

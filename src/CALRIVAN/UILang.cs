/*
 * Plain containers for localised text keyed by string, shaped for YAML deserialisation: UI
 * buttons, dialogs and labels; a heist title with per-node text maps; dialogue, character and
 * hacking-objective strings. Each constructor starts its dictionaries empty, so an instance that
 * has not been filled gives an empty map instead of null.
 */
using System.Collections.Generic;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace CALRIVAN {
        public class UILang {
            public Dictionary<string, string> buttons { get; set; }
            public Dictionary<string, string> dialogs { get; set; }
            public Dictionary<string, string> labels { get; set; }

            public UILang() {
                buttons = new Dictionary<string, string>();
                dialogs = new Dictionary<string, string>();
                labels = new Dictionary<string, string>();
            }
        }
        
        public class HeistLang {
            public string title { get; set; }
            
            /// <summary>
            /// Two levels deep: the outer key selects a node and the inner map holds that node's
            /// strings by key.
            /// </summary>
            public Dictionary<string, Dictionary<string, string>> nodes { get; set; }
            
            public HeistLang() {
                nodes = new Dictionary<string, Dictionary<string, string>>();
            }
        }

        public class HeistDialogue {
            public Dictionary<string, string> texts { get; set; }
            
            public HeistDialogue() {
                texts = new Dictionary<string, string>();
            }
        }
        
        public class CharacterLang {
            public Dictionary<string, string> texts { get; set; }
            
            public CharacterLang() {
                texts = new Dictionary<string, string>();
            }
        }
        
        public class HackingLang {
            /// <summary>
            /// The outer key selects an objective and the inner map holds its strings by key.
            /// </summary>
            public Dictionary<string, Dictionary<string, string>> objectives { get; set; }
            public HackingLang() {
                objectives = new Dictionary<string, Dictionary<string, string>>();
            }
        }
}

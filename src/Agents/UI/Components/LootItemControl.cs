/*
 * Shows the value of one loot entry through a Translate component. The loot type decides how value
 * is used: as part of a translation key, mapped to a fixed label key, or written directly as text.
 */
using System;
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Agents.UI.Components
{
    public class LootItemControl : Control
    {
        /// <summary>
        /// Keeps values that were serialized under the old field name "ValueTranslate".
        /// </summary>
        [FormerlySerializedAs("ValueTranslate")]
        public Translate valueTranslate;

        public Button actionBtn;

        public void SetValue(Logic.Loot.LootType type, string value)
        {
            switch (type)
            {
                case Logic.Loot.LootType.Alertness:
                    // The two known alert strings map to fixed label keys; any other string is
                    // shown literally.
                    switch (value)
                    {
                        case "is_triggered":
                            valueTranslate.SetTextId("ui.loot_item.labels.alert_triggered");
                            break;
                        case "is_not_triggered":
                            valueTranslate.SetTextId("ui.loot_item.labels.alert_not_triggered");
                            break;
                        default:
                            valueTranslate.GetComponent<TMP_Text>().text = value;
                            break;
                    };
                    break;
                case Logic.Loot.LootType.Card:
                    // For example, value "x" becomes the key "cards.instances.x.title";
                    // CardUpgrade below builds its key the same way.
                    valueTranslate.SetTextId($"cards.instances.{value}.title");
                    break;
                case Logic.Loot.LootType.Money:
                    // Money and HP are shown exactly as passed, for example "250", after the text
                    // id is set to empty.
                    valueTranslate.SetTextId("");
                    valueTranslate.GetComponent<TMP_Text>().text = value;
                    break;
                case Logic.Loot.LootType.Asset:
                    // For example, value "key" becomes "lootAssets.key".
                    valueTranslate.SetTextId($"lootAssets.{value}");
                    break;
                case Logic.Loot.LootType.HP:
                    valueTranslate.SetTextId("");
                    valueTranslate.GetComponent<TMP_Text>().text = value;
                    break;
                case Logic.Loot.LootType.CardUpgrade:
                    valueTranslate.SetTextId($"cards.instances.{value}.title");
                    break;
                case Logic.Loot.LootType.Unknown:
                    valueTranslate.SetTextId("ui.loot_item.labels.unknown-value");
                    break;
                default:
                    // Only a type with no case above, such as a cast integer, reaches here; it
                    // throws.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}

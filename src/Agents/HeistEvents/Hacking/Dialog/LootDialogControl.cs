/*
 * Message dialog that gathers loot item views under one container and can force that container's
 * layout to rebuild at once.
 */
using Agents.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.Dialog
{
  public class LootDialogControl : MessageDialogControl
  {
    public Transform lootItems;

    public void AddLootItem(LootItemControl lootItemControl)
    {
      // Passing false keeps the item's local placement instead of its world position.
      lootItemControl.transform.SetParent(lootItems, false);
    }

    public void Resize()
    {
      LayoutRebuilder.ForceRebuildLayoutImmediate(lootItems as RectTransform);
    }
  }
}

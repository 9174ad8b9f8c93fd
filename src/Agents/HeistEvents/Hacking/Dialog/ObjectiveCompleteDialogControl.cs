/*
 * Loot dialog that adds a secondary button and keeps the loot item handling.
 */
using Agents.UI.Components;

namespace Agents.HeistEvents.Hacking.Dialog
{
  public class ObjectiveCompleteDialogControl : LootDialogControl
  {
    public HGButton secondaryBtn;
  }
}

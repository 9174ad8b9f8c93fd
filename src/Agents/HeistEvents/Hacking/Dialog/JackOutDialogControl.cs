/*
 * Message dialog with an extra secondary button exposed for wiring.
 */
using Agents.UI.Components;

namespace Agents.HeistEvents.Hacking.Dialog
{
  public class JackOutDialogControl : MessageDialogControl
  {
    public HGButton secondaryBtn;
  }
}

/*
 * Grave control for the hacking table, using the shared grave logic.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Hacking.Table.Grave
{
    public class HackingGraveControl : GraveControl<HackingControl, HackingState, CALRIVAN.Generics.Model, HackingGraveView>
    {
    }
}

/*
 * Grave view for hacking, reusing the shared grave view unchanged.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Hacking.Table.Grave
{
    public class HackingGraveView : GraveView
    {
    }
}

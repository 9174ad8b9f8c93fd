/*
 * Empty combat view with no members beyond its View base class.
 */
using CALRIVAN.Generics;

namespace Agents.HeistEvents.Combat
{
    public class CombatView : View
    {
    }
}

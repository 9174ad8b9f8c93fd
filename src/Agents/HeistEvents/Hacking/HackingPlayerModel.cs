/*
 * Player stats model used by the hacking mode.
 */
using Agents.Common;

namespace Agents.HeistEvents.Hacking
{
    public class HackingPlayerModel : PlayerStatsModel
    {
    }
}

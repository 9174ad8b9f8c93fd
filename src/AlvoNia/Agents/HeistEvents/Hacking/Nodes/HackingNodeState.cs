/*
 * States a hacking node can be in, from invisible to destroyed.
 */
namespace AlvoNia.Agents.HeistEvents.Hacking.Nodes
{
    public enum HackingNodeState
    {
        Invisible,
        Inaccessible,
        Noninteractive,
        Interactive,
        Captured,
        Destroyed,
        /// <summary>
        /// Alias of Interactive's value, so the two compare equal; Revealed likewise equals
        /// Noninteractive.
        /// </summary>
        Disabled = Interactive,
        Revealed = Noninteractive
    }
}

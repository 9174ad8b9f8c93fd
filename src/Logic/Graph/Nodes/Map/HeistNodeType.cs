/*
 * Heist map node kinds: combat, dialogue, hacking or choice.
 */
namespace Logic.Graph.Nodes.Map
{
    public enum HeistNodeType
    {
        Combat,
        Dialogue,
        Hacking,
        Choice
    }
}

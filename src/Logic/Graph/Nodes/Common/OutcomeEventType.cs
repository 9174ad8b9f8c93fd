/*
 * Kinds of event an outcome can lead to: combat, dialogue or hacking.
 */
namespace Logic.Graph.Nodes.Common
{
    public enum OutcomeEventType
    {
        Combat,
        Dialogue,
        Hacking
    }
}

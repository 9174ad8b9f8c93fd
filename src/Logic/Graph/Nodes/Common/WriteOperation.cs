/*
 * Write modes for a value: Set or Add.
 */
namespace Logic.Graph.Nodes.Common
{
    public enum WriteOperation
    {
        Set,
        Add
    }
}

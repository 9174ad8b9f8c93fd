/*
 * Holder for a single text string.
 */
namespace Logic.Graph.Nodes.Common
{
    public class TextOption
    {
        public string text;
    }
}

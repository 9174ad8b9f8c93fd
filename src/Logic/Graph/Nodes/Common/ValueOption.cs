/*
 * Half-open number range [min, max), stored as strings and parsed by the value switch nodes.
 */
using UnityEngine;

namespace Logic.Graph.Nodes.Common
{
    public class ValueOption
    {
        public string min;
        public string max;
    }
}

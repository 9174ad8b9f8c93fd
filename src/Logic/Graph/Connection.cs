/*
 * Holds one link in a graph: the two connection points it joins and the nodes that own them, all
 * set together by Init.
 */
using System;

namespace Logic.Graph
{
    [Serializable]
    public class Connection
    {
        public ConnectionPoint inPoint;
        public ConnectionPoint outPoint;

        public Node inNode;
        public Node outNode;

        public void Init(ConnectionPoint inPoint, ConnectionPoint outPoint, Node inNode, Node outNode)
        {
            this.inPoint = inPoint;
            this.outPoint = outPoint;
            this.inNode = inNode;
            this.outNode = outNode;
        }
    }
}

/*
 * A point is known by its own id and its node's id, and it keeps a list of the connections
 * attached to it after loading.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Logic.Graph.Points;

namespace Logic.Graph
{
    [Serializable]
    [XmlInclude(typeof(InPoint))]
    [XmlInclude(typeof(OutPoint))]
    public class ConnectionPoint
    {
        public string id;
        public string nodeId;

        [NonSerialized]
        public List<Connection> connections;
    }
}

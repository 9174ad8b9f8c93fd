/*
 * Reads a graph of nodes and connections from XML, given either a file path or a TextAsset, and
 * then wires it up in two passes. Both loaders deserialize through a reader that refuses DTDs and
 * resolves nothing external. Each then calls Init on every node with the given MainControl. Only
 * after that does it rebuild each connection's links to the live node and point objects, and both
 * overloads keep this order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Agents.Main;
using UnityEngine;

namespace Logic.Graph
{
    public class GraphData
    {
        public List<Node> Nodes;
        public List<Connection> Connections;

        public static GraphData Load(string path, MainControl mainControl)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GraphData));
            StreamReader reader = new StreamReader(path);
            GraphData graph = (GraphData) serializer.Deserialize(CreateSafeReader(reader.BaseStream));
            reader.Close();
            
            graph.InitNodes(mainControl);
            graph.InitConnections();

            return graph;
        }

        public static GraphData Load(TextAsset graphFile, MainControl mainControl)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GraphData));
            MemoryStream stream = new MemoryStream(graphFile.bytes);
            GraphData graph = (GraphData) serializer.Deserialize(CreateSafeReader(stream));
            stream.Close();
            
            graph.InitNodes(mainControl);
            graph.InitConnections();

            return graph;
        }

        private static XmlReader CreateSafeReader(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            return XmlReader.Create(stream, settings);
        }

        private void InitNodes(MainControl mainControl)
        {
            foreach (var node in Nodes)
            {
                node.Init(mainControl);
            }
        }
        
        private void InitConnections()
        {
            foreach (var connection in Connections)
            {
                // Deserialized connections hold point objects that carry only ids, and these
                // lookups replace them with the matching node and point instances. First throws
                // InvalidOperationException when an id has no match, so a graph that names a
                // missing node or point fails to load.
                Node inNode = Nodes.First(n => n.id == connection.inPoint.nodeId);
                Node outNode = Nodes.First(n => n.id == connection.outPoint.nodeId);
                ConnectionPoint inPoint = inNode.InPoints.First(n => n.id == connection.inPoint.id);
                ConnectionPoint outPoint = outNode.OutPoints.First(n => n.id == connection.outPoint.id);
                connection.Init(inPoint, outPoint, inNode, outNode);
                // The connection is registered on both of its ends so each point can reach it;
                // both points' connection lists must already exist at this step.
                inPoint.connections.Add(connection);
                outPoint.connections.Add(connection);
            }
        }
    }
}

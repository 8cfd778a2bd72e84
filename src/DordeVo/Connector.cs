using System.Collections.Generic;

namespace DordeVo
{
    /// <summary>
    /// A node's connection point. connections are the connectors it leads to; homeNode is the node
    /// a connector belongs to, so connectors[0].connections[0].homeNode is the node a node's first
    /// connector leads to.
    /// </summary>
    [System.Serializable]
    public class Connector
    {
        public Node homeNode;
        public List<Connector> connections = new List<Connector>();

        public Connector(Node homeNode)
        {
            this.homeNode = homeNode;
        }
    }
}

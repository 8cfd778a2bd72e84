using System.Collections.Generic;
using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Runs a node graph on its object. At Start every node gets self and the machine enters the
    /// StartAINode; the current node then gets OnUpdate each frame and the object's collision and
    /// trigger messages. When it reports Success it is marked finished and the machine moves to
    /// the node its first connection leads to, or stops when it leads nowhere. NextState enters a
    /// node directly (StartAgainNode uses it to restart the graph).
    /// </summary>
    public class EasyAIFSM : MonoBehaviour
    {
        public List<Node> nodes = new List<Node>();
        Node current;

        void Start()
        {
            foreach (Node node in nodes)
            {
                node.self = gameObject;
            }
            foreach (Node node in nodes)
            {
                if (node is StartAINode)
                {
                    NextState(node);
                    break;
                }
            }
        }

        public void NextState(Node node)
        {
            if (current != null && current != node)
            {
                current.isRunning = false;
            }
            current = node;
            node.hasFinished = false;
            node.OnStart();
        }

        void Update()
        {
            if (current != null)
            {
                Node node = current;
                Done(node, node.OnUpdate());
            }
        }

        // A node that changed the state itself (NextState during its call) is not moved on from.
        void Done(Node node, Task task)
        {
            if (task != Task.Success || node != current)
            {
                return;
            }
            node.hasFinished = true;
            node.isRunning = false;
            current = null;
            foreach (Connector connector in node.connectors)
            {
                if (connector.connections.Count > 0)
                {
                    NextState(connector.connections[0].homeNode);
                    return;
                }
            }
        }

        void OnCollisionEnter(Collision other)
        {
            if (current != null)
            {
                Node node = current;
                Done(node, node.OnCollisionEnter(other));
            }
        }

        void OnCollisionExit(Collision other)
        {
            if (current != null)
            {
                Node node = current;
                Done(node, node.OnCollisionExit(other));
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (current != null)
            {
                Node node = current;
                Done(node, node.OnTriggerEnter(other));
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (current != null)
            {
                Node node = current;
                Done(node, node.OnTriggerExit(other));
            }
        }
    }
}

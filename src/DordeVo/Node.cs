using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DordeVo
{
    /// <summary>
    /// One state of an EasyAIFSM graph. The machine sets self to its object, calls OnStart when the
    /// node becomes the current state, then OnUpdate every frame and the collision and trigger
    /// handlers for the object's messages; the first Success moves the machine along the node's
    /// first connection. Actions is left null until a scene assigns it. fsmVariables is the graph's
    /// variable list; indexVarSelected picks a variable for each of the node's slots, and
    /// useInternalVar says whether a slot writes its result there.
    /// </summary>
    public class Node : ScriptableObject
    {
        public GameObject self;
        public bool isRunning;
        public bool hasFinished;
        public UnityEvent Actions;
        public List<FsmVariable> fsmVariables = new List<FsmVariable>();
        public int[] indexVarSelected = new int[2];
        public bool[] useInternalVar = new bool[2];
        public List<Connector> connectors = new List<Connector>();

        public Node()
        {
            connectors.Add(new Connector(this));
        }

        public virtual void OnStart()
        {
        }

        /// <summary>
        /// A node without work of its own (the Start node) passes straight on.
        /// </summary>
        public virtual Task OnUpdate()
        {
            return Task.Success;
        }

        public virtual Task OnCollisionEnter(Collision other)
        {
            return Task.Running;
        }

        public virtual Task OnCollisionExit(Collision other)
        {
            return Task.Running;
        }

        public virtual Task OnTriggerEnter(Collider other)
        {
            return Task.Running;
        }

        public virtual Task OnTriggerExit(Collider other)
        {
            return Task.Running;
        }

        public virtual void OnDrawGizmos()
        {
        }
    }
}

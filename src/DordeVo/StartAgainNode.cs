using UnityEngine;

namespace DordeVo
{
    [Node("Actions/Start Again",true)]
    public class StartAgainNode : Node
    {
        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            // Stays true only if no Start node with an outgoing connection is found.
            isRunning = true;
            EasyAIFSM controller = self.GetComponent<EasyAIFSM>();
            // Jumps to whatever the first Start node's first connector leads to. This restarts the
            // graph. Requires an EasyAIFSM on the same object.
            for(int i = 0; i < controller.nodes.Count; i++)
            {
                if(controller.nodes[i] is StartAINode)
                {
                    if(controller.nodes[i].connectors[0].connections.Count > 0)
                    {
                        Node connection = controller.nodes[i].connectors[0].connections[0].homeNode;
                        controller.NextState(connection);
                        isRunning = false;
                        break;
                    }
                }
            }
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {

            return Task.Success;
        }
    }
}

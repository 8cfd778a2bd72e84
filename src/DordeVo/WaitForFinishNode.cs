using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Waits until the node on its first connector reports hasFinished.
    /// </summary>
    [Node("Conditionals/Wait for Finish",true)]
    public class WaitForFinishNode : Node
    {
        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            // Stays Running when nothing is connected. Only the first connection is checked.
            if (connectors[0].connections.Count > 0)
            {
                // Other connections on this connector are ignored.
                Node connection = connectors[0].connections[0].homeNode;
                if (connection.hasFinished)
                {
                    return Task.Success;
                }
            }
            return Task.Running;
        }
    }
}

using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Always reports Running, so the state never finishes itself and holds the machine here.
    /// </summary>
    [Node("Actions/Running", true)]
    public class RunningNode : Node
    {

        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            return Task.Running;
        }
    }
}

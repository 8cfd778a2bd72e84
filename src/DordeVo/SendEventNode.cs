using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Fires its actions once on entry, then succeeds on the next update.
    /// </summary>
    [Node("Send Event", true)]
    public class SendEventNode : Node
    {
        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            isRunning = true;
            // Actions must be assigned, otherwise entering this state throws.
            Actions.Invoke();
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            return Task.Success;
        }
    }
}

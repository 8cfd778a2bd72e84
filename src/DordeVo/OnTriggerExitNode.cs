using UnityEngine;



namespace DordeVo
{
    /// <summary>
    /// Succeeds when a collider whose tag exactly equals Tag leaves this trigger.
    /// </summary>
    [Node("Conditionals/On Trigger Exit", true)]
    public class OnTriggerExitNode : Node
    {
        public string Tag;

        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            isRunning = true;
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            // Only the trigger callback can end this node, so updates just keep it waiting.
            return Task.Running;
        }

        public override Task OnTriggerExit(Collider other)
        {
            if (other.tag.Equals(Tag))
            {
                return Task.Success;
            }
            return Task.Running;
        }

    }
}

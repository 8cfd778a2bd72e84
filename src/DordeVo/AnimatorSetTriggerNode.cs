using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Fires a trigger parameter on this object's Animator, then succeeds.
    /// </summary>
    [Node("Actions/Animator/Set Trigger",true)]
    public class AnimatorSetTriggerNode : Node
    {
        public string Parameter;

        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            isRunning = true;
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            // The Animator is looked up on every update. Without one, nothing fires but the node
            // still reports Success.
            Animator anim = self.GetComponent<Animator>();
            if (anim != null)
            {
                anim.SetTrigger(Parameter);
            }

            return Task.Success;
        }
    }
}

using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Sets an int parameter on this object's Animator, then succeeds.
    /// </summary>
    [Node("Actions/Animator/Set Int",true)]
    public class AnimatorSetIntNode : Node
    {
        public string Parameter;
        public int Value;

        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            isRunning = true;
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            // The Animator is looked up on every update. Without one, nothing is set but the node
            // still reports Success.
            Animator anim = self.GetComponent<Animator>();
            if (anim != null)
            {
                anim.SetInteger(Parameter, Value);
            }

            return Task.Success;
        }
    }
}

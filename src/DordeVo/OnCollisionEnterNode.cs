using UnityEngine;



namespace DordeVo
{
    /// <summary>
    /// Succeeds when a collision starts with an object whose tag exactly equals Tag.
    /// </summary>
    [Node("Conditionals/On Collision Enter", true)]
    public class OnCollisionEnterNode : Node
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
            // Only the collision callback can end this node, so updates just keep it waiting.
            return Task.Running;
        }

        public override Task OnCollisionEnter(Collision other)
        {
            if (other.gameObject.tag.Equals(Tag))
            {
                return Task.Success;
            }
            return Task.Running;
        }

    }
}

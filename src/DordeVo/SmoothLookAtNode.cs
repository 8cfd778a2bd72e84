/*
 * Action that turns the agent toward _target a little on each update and keeps returning Running,
 * so it never finishes by itself.
 */
using UnityEngine;

namespace DordeVo
{
    [Node("Conditionals/Smooth Look At", true)]
    public class SmoothLookAtNode : Node
    {
        public GameObject _target;

        public override void OnStart()
        {
            isRunning = true;
        }

        public override Task OnUpdate()
        {
            if (_target != null)
            {
                RotateTowards(_target.transform);
            }

            return Task.Running;
        }

        // Rotation towards a specific transform
        private void RotateTowards(Transform target)
        {
            Vector3 direction = (target.position - self.transform.position).normalized;
            Quaternion lookRotation = Quaternion.LookRotation(direction);
            // Blend factor is deltaTime*5: at 60 fps that is about 0.083, so each frame closes
            // roughly 8% of the remaining angle.
            self.transform.rotation = Quaternion.Slerp(self.transform.rotation, lookRotation, Time.deltaTime * 5f);
        }
    }
}

using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Counts down timer seconds, then succeeds. It restores the starting value so the next run
    /// waits again.
    /// </summary>
    [Node("Conditionals/Timer", true)]
    public class TimerNode : Node
    {
        public float timer;
        float lastTime;

        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            isRunning = true;
            // Keeps the starting value, because timer itself is counted down to zero.
            lastTime = timer;
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                // With timer 2 at 60 fps, this is reached after about 120 frames.
                timer = lastTime;
                return Task.Success;
            }
            return Task.Running;
        }
    }
}

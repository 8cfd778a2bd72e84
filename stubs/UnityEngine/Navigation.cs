// Stands in for the engine's NavMeshAgent (namespace UnityEngine, as src uses it): there is no
// navigation mesh, so each frame the agent walks straight toward its destination at its speed, facing
// where it goes, until it is within stoppingDistance; Stop halts it and Resume lets it go on.
using System;

namespace UnityEngine
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance;
        [NonSerialized] Vector3 destination;
        [NonSerialized] bool hasPath, stopped;

        public bool SetDestination(Vector3 target) { destination = target; hasPath = true; return true; }
        public void Stop() => stopped = true;
        public void Resume() => stopped = false;

        void Update()
        {
            if (!hasPath || stopped) return;
            Vector3 to = destination - transform.position;
            float dist = to.magnitude;
            if (dist <= stoppingDistance) return;
            Vector3 dir = to / dist;
            transform.position += dir * Mathf.Min(speed * Time.deltaTime, dist - stoppingDistance);
            if (dir.x != 0 || dir.z != 0) transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0, dir.z));
        }
    }
}

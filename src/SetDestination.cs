using UnityEngine;
using DordeVo;

/// <summary>
/// Walks the object's NavMeshAgent to target. In goDestination the agent runs at AgentSpeed
/// toward the target's current position until it is within arrivedDistance on the ground plane,
/// then the machine reports ArrivedEvent and the agent stops there; callers send it back to
/// goDestination when the target is out of reach again.
/// </summary>
public class SetDestination : MonoBehaviour
{
    public enum States
    {
        goDestination,
        ArrivedEvent
    }

    public StateMachine<States> fsm;
    public GameObject target;
    public float arrivedDistance = 1.5f;
    public float AgentSpeed = 3.5f;
    NavMeshAgent agent;

    void Awake()
    {
        fsm = StateMachine<States>.Initialize(this);
        agent = GetComponent<NavMeshAgent>();
    }

    void goDestination_Enter()
    {
        agent.Resume();
    }

    void goDestination_Update()
    {
        agent.speed = AgentSpeed;
        if (target)
        {
            agent.SetDestination(target.transform.position);
            Vector3 offset = target.transform.position - transform.position;
            offset.y = 0;
            if (offset.magnitude <= arrivedDistance)
            {
                fsm.ChangeState(States.ArrivedEvent);
            }
        }
    }

    void ArrivedEvent_Enter()
    {
        agent.Stop();
    }
}

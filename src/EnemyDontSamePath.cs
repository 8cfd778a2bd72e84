using UnityEngine;

public class EnemyDontSamePath : MonoBehaviour {

    public Transform target;   
    NavMeshAgent agent;       

    void Awake()
    {
        agent = GetComponent<NavMeshAgent>(); 
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // The destination is refreshed every frame so the agent follows a moving target.
        agent.SetDestination(target.position);
    }
}

using UnityEngine;

public class NavTarget : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame

    private void Update()
    {
        // Looks up the target by name every frame; fails if no object named "NavTarget" exists or
        // no NavMeshAgent is attached.
        var navMeshAgent = GetComponent<NavMeshAgent>();
        navMeshAgent.destination = GameObject.Find("NavTarget").transform.position;
    }
}

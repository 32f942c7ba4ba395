using UnityEngine;

public class PlayOn : MonoBehaviour
{
	// Use this for initialization
	void Start () 
	{
		// Keeps this component across level loads.
		DontDestroyOnLoad(this); 
	}

	// Update is called once per frame
	void Update () 
    {
	}
}

using UnityEngine;

public class AvatarCollisionDetector : MonoBehaviour {
	public SurrealNavAgent sunavi;
	public bool FullCollisionsEnabled = false;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnTriggerEnter(Collider collie)
	{
		// With no navigation agent assigned, contacts are silently ignored.
		if(sunavi != null)
		{
			sunavi.OnTriggerEnter(collie);
		}
	} 

	/// <summary>
	/// Solid collisions are forwarded only when FullCollisionsEnabled is set; triggers are always
	/// forwarded.
	/// </summary>
	void OnCollisionEnter(Collision collie)
	{
		if(FullCollisionsEnabled == true)
		{
			if(sunavi != null)
			{
				sunavi.OnCollisionEnter(collie);
			}
		}
	} 
}

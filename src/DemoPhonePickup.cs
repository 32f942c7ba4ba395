using UnityEngine;

public class DemoPhonePickup : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	/// <summary>
	/// Any collision answers the phone and deactivates this object, so it fires once until
	/// re-enabled.
	/// </summary>
	public void OnCollisionEnter(Collision other)
	{
		Debug.LogWarning("collider with " + other.collider.name);
		this.GetComponent<AnswerThePhone>().PickupPhone();
		this.gameObject.SetActive(false);
	}

	void OnDisable()
	{
		
	}
}

using UnityEngine;

public class TattooSeatHandler : MonoBehaviour
{
	// Cache the interactor component for easy referencing.
	private Interactor ic;

	// Need the animator (avatar) for the sitting point.
	public Animator mySunavisAnimator;

	// Need the mySunavi (avatar) for the sitting point.
	public SurrealNavAgent mySunavi;
	private GetServingPerson getServer;

	void Start()
	{
		ic = GetComponent<Interactor> ();
		if (ic != null) {
			// Replaces any click handler that was set before on this Interactor.
			ic.ClickHandlerCallback = new Interactor.ClickHandler(OnSurrealClick);
		}

		// Get the parent's parent to get the component:
		getServer = transform.parent.parent.GetComponent<GetServingPerson> ();
	}
	
	// Tell the serving persons that the local avatar is heading to this seat.
	public void OnSurrealClick(GameObject goTarget = null)
	{
		// The local avatar is always taken as the customer, whoever's seat was clicked.
		getServer.ProcessCustomerHeadedToSeat(Hotspot.hotSunavi, this.transform);
	}

	//method to get full path of objects
	public string GetPath (Transform current)
	{
		if (current.parent == null) {
			return "/" + current.name;
		}
		return GetPath (current.parent) + "/" + current.name;
	}
}

/*
 * Holds an object's interaction settings: delegates giving an ideal approach location and
 * rotation, an arrival notification, and behavior flags. OnClick forwards a click to
 * ClickHandlerCallback, or logs a warning with the object's name and the current time when none is
 * set.
 */
using UnityEngine;

public class Interactor : MonoBehaviour
{
	public delegate Vector3 IdealInteractionLocation();
	public delegate Quaternion IdealInteractionRotation();
	public delegate void ClickHandler(GameObject goTarget = null);

	public Vector3				hitPoint;
	public IdealInteractionLocation	IdealInteractionLocator;
	public IdealInteractionRotation	IdealInteractionRotator;
	public Transform			TransformIdealInteractionLocation;
	public ClickHandler			ClickHandlerCallback;
	public SurrealNavAgent.ClientArrivalNotification OnInteractorArrival;
	public bool					InteractRegardlessOfDistance = false;
	public bool					InteractWithoutApproaching = false;
	public bool					PassThruSelfieAvatarClicks = false;

	/// <summary>
	/// goTarget is passed through unchanged and defaults to null.
	/// </summary>
	public void OnClick(GameObject goTarget = null)
	{
		if(ClickHandlerCallback != null)
			ClickHandlerCallback(goTarget);
		else
			Debug.LogWarning("for Interactor " + this.name + " ClickHandler is null, attempting fix at " + System.DateTime.Now);
	}
}

/*
 * Sends the local avatar to an interaction point and then through a door, when the interactor is
 * clicked or joystick button 0 is pressed. OnSurrealClick starts the walk once and drops the
 * interactor reference. On arrival, the callback disables the avatar's NavMeshAgent, zeroes the
 * animator's distance and passes the door to the avatar. Update clears the walking flag 30 seconds
 * after the walk starts, which lets a new click through.
 */
using UnityEngine;

public class DemoEscapeTiMall : MonoBehaviour 
{

	public FollowHumanForSmallDinos[] followers;
    public Transform trDoor;
    public Interactor icOurInteractor = null;
    bool bWalkingToDoor = false;
    float fTimeStarted;
    // Use this for initialization
    void Start () 
	{
        if (icOurInteractor != null)
        {
            // The click handler is replaced only when the interactor already has one.
            if (icOurInteractor.ClickHandlerCallback != null)
            {
                icOurInteractor.ClickHandlerCallback = new Interactor.ClickHandler(OnSurrealClick);
            }

        }
    }

    void ArrivedAtReturnToMallLocation(object oUserData)
    {
        // Acts only when the avatar's name equals the stored player name.
        if (Hotspot.hotSunavi != null && Hotspot.SurrealPlayerName == Hotspot.hotSunavi.name)
        {

            Hotspot.hotSunavi.gameObject.GetComponent<NavMeshAgent>().enabled = false;

            Hotspot.hotSunavi.gameObject.GetComponent<Animator>().SetFloat("distance", 0);
            Hotspot.hotSunavi.ProcessDoorRequest(trDoor);
        }

    }


    void OnSurrealClick(GameObject goTarget = null)
    {
        if (!bWalkingToDoor && Hotspot.hotSunavi != null)
        {
            bWalkingToDoor = true;
            fTimeStarted = Time.time;

            if (icOurInteractor != null && icOurInteractor.TransformIdealInteractionLocation != null)
            {
                Hotspot.hotSunavi.Goto(icOurInteractor.TransformIdealInteractionLocation.position, icOurInteractor.TransformIdealInteractionLocation.rotation.eulerAngles, false, ArrivedAtReturnToMallLocation);

            }

            // Clearing the interactor also stops Update's joystick path from firing again, because
            // that path requires a non-null interactor.
            icOurInteractor = null; //button grayed out
        }
    }

    // Update is called once per frame
    void Update () 
	{
        if (Time.time - fTimeStarted > 30 && bWalkingToDoor)
        {
            bWalkingToDoor = false;
        }

        // The joystick press is ignored on any frame where the left mouse button also went down.
        if (Input.GetKeyDown(KeyCode.JoystickButton0) && !Input.GetMouseButtonDown(0) && icOurInteractor != null && Hotspot.hotSunavi != null)
        {
            OnSurrealClick();
        }
    }
}

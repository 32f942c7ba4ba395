/*
 * Draws a back-to-ship icon in the top-left corner while the player is in a room. The first press
 * on the icon asks the hotspot navigation agent to go through trDoor. Update keeps checking until
 * Hotspot.hotSunavi exists and then registers the input callback on it once.
 */
using UnityEngine;

public class BackToTheShip : MonoBehaviour {
	// Use this for initialization
    public Transform trDoor;
    private SliceBuilder sliceBuilder;
    private Slice BackToShipIcon;
    private bool bCallbackSet = false;
    private bool bGoingBack = false;

    void Start()
    {
        sliceBuilder = new SliceBuilder((Texture2D)AssetBundleLoader.Load("bundle0/ui/store/LeftCornerAtlas"));
        this.BackToShipIcon = this.sliceBuilder.MakeSlice(228, 0, 74, 74);
    }
	
	void Update () {
        if (!bCallbackSet)
        {
            if (Hotspot.hotSunavi != null)
            {
                // This replaces any guiCallback already set on the agent.
                Hotspot.hotSunavi.guiCallback = OnInputEvent;
                bCallbackSet = true;
            }
        }
	}
    void OnGUI()
    {
        if ((BackToShipIcon != null) && (Hotspot.hotSunavi != null) && (Hotspot.bInRoom))
        {
            BackToShipIcon.DrawAt(new Vector2(6f, 6f));
        }
    }

    private bool OnInputEvent(PointingInput opi)
    {
        // Events with type -1 are ignored.
        if ((BackToShipIcon != null) && (!(opi.iEventType == -1)))
        {
            if (!bGoingBack)
            {
                if (BackToShipIcon.HandleInput(opi.v2Current))
                {
                    if (Hotspot.hotSunavi != null)
                    {
                        // The flag is set before the door request and never cleared, so later
                        // presses do nothing.
                        bGoingBack = true;
                        Hotspot.hotSunavi.ProcessDoorRequest(trDoor, false);
                    }
                }
            }
        }
        // Every event gets false as its result.
        return false;
    }
}

/*
 * Test behaviour for the Facebook wiring in a stateroom scene. Start assigns three fixed ids to
 * door name tags found under objects tagged stateroom_id. A right click in Update asks the page
 * for the player's friends. The static methods match the router's delegate signatures and only
 * record or log what they receive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class FBTests : MonoBehaviour
{
    public static bool bOurConnection = false;
    public string ouroffer;
    GameObject[] stateroom_ids;
    List<string> Lurls = new List<string>();

    public class FBAvatar
    {
        public string sURL;
        public Material m;
    }

    // Use this for initialization
    void Start()
    {
        stateroom_ids = GameObject.FindGameObjectsWithTag("stateroom_id");

        Lurls.Add("10000001");
        Lurls.Add("10000002");
        Lurls.Add("10000003");
        // Each id goes to the first door_name_tag whose FBImageSetter has an empty FBImageID.
        // bBail ends both inner loops once the id is placed. With fewer free tags than ids, the
        // extra ids are dropped.
        foreach (string a in Lurls)
        {
            bool bBail = false;
            foreach (GameObject l in stateroom_ids)
            {
                foreach (Transform t in l.transform)
                {
                    if (t.name.Contains("door_name_tag"))
                    {
                        FBImageSetter f = t.gameObject.GetComponent<FBImageSetter>();
                        if (f.FBImageID == string.Empty)
                        {
                            f.FBImageID = a;
                            bBail = true;
                            break;
                        }
                    }
                }
                if (bBail)
                {
                    break;
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
                if (Input.GetMouseButtonDown(1))
                {
                    // Right mouse button is button 1. The result is handled outside this class.
                    Application.ExternalCall("getFacebookFriends", string.Empty);
                }
        foreach (GameObject g in stateroom_ids)
        {
            foreach (Transform t in g.transform)
            {
                if (t.name == "door_photo_frame")
                {
                    break;
                }
            }
        }
    }

    static void myfbCallback(bool bConnected, FBRouter.FBAuthResponse fbResp)
    {
        // Keeps the latest connection flag so other code can read it statically.
        bOurConnection = bConnected;
        Debug.LogWarning("got facebook connection callback, status was " + bOurConnection + " and " + fbResp);

    }

    static void myfbEarnCompleted(FBRouter.FBStatusResponse fbStatus, FBRouter.FBErrorResponse fbError)
    {
        Debug.LogWarning("got facebook EARN callback");
    }
    static void myfbBuyCompleted(FBRouter.FBStatusResponse fbStatus, FBRouter.FBErrorResponse fbError)
    {
        Debug.LogWarning("got facebook BUY callback");
    }
    void OnGUI()
    {
    }

}

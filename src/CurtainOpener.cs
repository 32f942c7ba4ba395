/*
 * Toggles a curtain's open or closed animation when its Interactor is clicked, and saves the new
 * state in the current room's curtain list. Each curtain's record is keyed by the object's name
 * plus its parent's scene path. The room is the visited room if there is one, otherwise the
 * player's own room. Only calls that pass a target object send the updated room details to the
 * server; calls without one change only the scene and the in-memory record.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurtainOpener : MonoBehaviour
{
    private HotelServices.Lodging thisRoom;
    private Interactor ic;
    /// <summary>
    /// Starts true, so the first click plays the closing animation and stores false.
    /// </summary>
    public bool bOpen = true;

    // Use this for initialization
    private void Start()
    {
        ic = GetComponent<Interactor>();
        if (ic != null)
        {
            ic.ClickHandlerCallback = OnSurrealClick;
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }



    /// <summary>
    /// Builds a slash path from the scene root down, such as "/A/B" for B under root object A;
    /// together with the name it identifies the curtain's record.
    /// </summary>
    public string GetPath(Transform current)
    {
        if (current.parent == null) return "/" + current.name;
        return GetPath(current.parent) + "/" + current.name;
    }
    public void OnSurrealClick(GameObject goTarget = null)
    {
        Animation anim = GetComponent(typeof(Animation)) as Animation;
        bool bFoundLightData = false;
        if (anim != null)
        {
            if (bOpen)
            {
                anim.Play("curtainsmall_close");
            }

            else
            {
                anim.Play("curtainsmall_open");
            }

            // Flipped only when an Animation component exists, so without one the record gets the
            // unchanged bOpen.
            bOpen = !bOpen;

        }
        if (HotelServices.myVisitingRoom != null)
        {
            thisRoom = HotelServices.myVisitingRoom;

        }
        else
        {
            thisRoom = HotelServices.myRoom;
        }

        if (thisRoom != null)
        {
            if (thisRoom.RoomDetail.curtains == null)
            {
                thisRoom.RoomDetail.curtains = new List<HotelServices.Curtain>();
            }

            // Every record whose name and parent path match is updated; a record with a null
            // parent path compares as empty, like a curtain at the scene root.
            foreach (HotelServices.Curtain l in thisRoom.RoomDetail.curtains)
            {
                if (l == null)
                {
                    continue;
                }


                string sName1 = l.name;
                string sName2 = transform.name;
                string sParentPath1 = l.parentpath == null ? string.Empty : l.parentpath;
                string sParentPath2 = transform.parent == null ? string.Empty : GetPath(transform.parent);
                if (sName1 == sName2 && sParentPath1 == sParentPath2)
                {
                    l.name = transform.name;
                    l.parentpath = transform.parent == null ? string.Empty : GetPath(transform.parent);
                    l.open = bOpen;

                    bFoundLightData = true;
                }
            }

            // No match means this curtain has no record yet, so a new one is appended with the
            // current state.
            if (!bFoundLightData)
            {
                HotelServices.Curtain blah = new HotelServices.Curtain();
                blah.name = transform.name;
                blah.parentpath = transform.parent == null ? string.Empty : GetPath(transform.parent);
                blah.open = bOpen;

                bFoundLightData = true;


                thisRoom.RoomDetail.curtains.Add(blah);
            }


            if (goTarget != null)
            {
                StartCoroutine(HotelServices.UpdateRoomDetails(thisRoom));
            }
        }
    }

}

/*
 * Lets the player drag a scene object across the horizontal plane with the mouse and, on release,
 * writes its new pose into the room record and sends that record to the server. OnMouseDown stores
 * the object's screen depth and its offset from the cursor, and OnMouseDrag reuses both each
 * frame. OnMouseUp compares the pose against the one stored in Start or at the last save, and
 * saves only when they differ. An object with a RoomLightSwitch child is stored as a lamp; any
 * other object is stored as furniture. The goObjectOwner setter passes the owner on to the other
 * UsableObjectHandler on the same GameObject.
 */
using UnityEngine;

// Handler for the look scene
public class MoveableSceneObject : UsableObjectHandler
{

	/// <summary>
	/// The other handler on this GameObject. The setter looks it up lazily, so when none exists the
	/// lookup is retried on each set.
	/// </summary>
	private UsableObjectHandler usi;
	/// <summary>
	/// This is the pose at Start or at the last save. OnMouseUp writes to the room only when the
	/// current pose differs from it.
	/// </summary>
	private Vector3 OriginalPosition;
	private Vector3 OriginalRotation;

	/// <summary>
	/// Its z, the depth from the camera, is reused while dragging so the cursor maps to a world
	/// point at the object's distance.
	/// </summary>
	private Vector3 screenPoint;
	/// <summary>
	/// This is the gap between the object and the cursor's world point at grab time. Adding it back
	/// during the drag stops the object from jumping onto the cursor.
	/// </summary>
	private Vector3 offset;

    private HotelServices.Lodging thisRoom;

    

	/// <summary>
	/// Hides the base property so the owner is also passed to the other UsableObjectHandler
	/// component on this GameObject. That component is fetched once and then cached.
	/// </summary>
	public new GameObject goObjectOwner
	{
		get
		{
			return base.goObjectOwner;
		}
		set
		{
			base.goObjectOwner = value;
			if(usi == null)
			{
				// The predicate skips this component, which is itself a UsableObjectHandler, and
				// takes the first other handler found.
				usi = System.Array.Find(gameObject.GetComponents<UsableObjectHandler>(), handler => handler != this);
			}
		
			if(usi != null)
			{
				usi.goObjectOwner = value;
			}
		}
	}

	
	void OnMouseDown()
	{
		screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);

		offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));

	}
	
	
	void OnMouseDrag()
	{
		Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
		Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) +offset;
		// Only x and z follow the cursor, and y is kept. Example: a cursor point of (2,5,3) plus
		// an offset of (0.5,-5,0) gives x 2.5 and z 3, with the height unchanged.
		transform.position = new Vector3(curPosition.x, transform.position.y, curPosition.z);
	}

	void OnMouseUp()
	{
		// If the manager is missing, the move stays visible but is not saved, and the stored pose
		// is left as it was.
		if(Hotspot.hotSunavi!=null && Hotspot.hotSunavi.monoLocationManager!=null)
		{
			if(this.transform.position!=OriginalPosition || this.transform.rotation.eulerAngles!=OriginalRotation)
			{
				// The stored pose is updated first, so releasing again without moving does not
				// resend.
				OriginalPosition = this.transform.position;
				OriginalRotation = this.transform.rotation.eulerAngles;
                // update server
                //if we are here, we are either checking out our own room, or a room another player owns

                //if a room is being visited, update that..
                
                if (HotelServices.myVisitingRoom != null)
                {
                    // A visited room takes precedence over the player's own room.
                    thisRoom = HotelServices.myVisitingRoom;
                }
                else
                {
                    thisRoom = HotelServices.myRoom;
                }

                if (thisRoom.RoomDetail.lamps==null && thisRoom.RoomDetail.lamps==null)
                {
                    thisRoom.RoomDetail.lamps = new System.Collections.Generic.List<HotelServices.Lamp>();
                }

                if (thisRoom.RoomDetail.pieces == null)
                {
                    // The lists are created on demand so the search and Add below work on rooms
                    // that arrive without them.
                    thisRoom.RoomDetail.pieces = new System.Collections.Generic.List<HotelServices.Furniture>();
                }

                RoomLightSwitch roomlight = this.GetComponentInChildren<RoomLightSwitch>();
                if (roomlight != null)
                {
                    HotelServices.Lamp updateLamp = null;
                    // Lamps are named, as RoomLightSwitch names them, after this transform and its
                    // parent's path.
                    string parentpath = this.transform.parent == null ? string.Empty : Hotspot.hotSunavi.GetPath(this.transform.parent);
                    // A match needs both the name and the parent path, so lamps with the same name
                    // under different parents stay separate.
                    foreach (HotelServices.Lamp aLamp in thisRoom.RoomDetail.lamps)
                    {
                        if (aLamp.lamp.name == this.transform.name && aLamp.lamp.parentpath == parentpath)
                        {
                            updateLamp = aLamp;
                            break;
                        }
                    }
                    if (updateLamp == null)
                    {
                        updateLamp = new HotelServices.Lamp();
                        updateLamp.lamp = new HotelServices.Furniture();
                        // The light state is captured only when the entry is created; an existing
                        // entry keeps its stored LightOn.
                        updateLamp.LightOn = roomlight.myLight.enabled;
                        updateLamp.lamp.name = this.transform.name;


                    }
                    if (updateLamp != null)
                    {
                        updateLamp.lamp.posX = this.transform.position.x;
                        updateLamp.lamp.posY = this.transform.position.y;
                        updateLamp.lamp.posZ = this.transform.position.z;
                        updateLamp.lamp.angleX = this.transform.rotation.eulerAngles.x;
                        updateLamp.lamp.angleY = this.transform.rotation.eulerAngles.y;
                        updateLamp.lamp.angleZ = this.transform.rotation.eulerAngles.z;
                        updateLamp.lamp.parentpath = parentpath;
                        // Entries found in the list are updated in place, and only new ones are
                        // appended.
                        if (!thisRoom.RoomDetail.lamps.Contains(updateLamp))
                            thisRoom.RoomDetail.lamps.Add(updateLamp);
                    }
                }
                else
                {

                    HotelServices.Furniture updateFurniture = null;

                    // Furniture is matched by name alone, and the first match wins.
                    foreach (HotelServices.Furniture aPiece in thisRoom.RoomDetail.pieces)
                    {
                        if (aPiece.name == this.gameObject.name)
                        {
                            updateFurniture = aPiece;
                            break;
                        }
                    }

                    if (updateFurniture == null)
                    {
                        updateFurniture = new HotelServices.Furniture();
                        updateFurniture.name = this.transform.name;
                    }
		            if (updateFurniture != null)
		            {
			            updateFurniture.posX = this.transform.position.x;
			            updateFurniture.posY = this.transform.position.y;
			            updateFurniture.posZ = this.transform.position.z;
			            updateFurniture.angleX = this.transform.rotation.eulerAngles.x;
			            updateFurniture.angleY = this.transform.rotation.eulerAngles.y;
			            updateFurniture.angleZ = this.transform.rotation.eulerAngles.z;
                        // Furniture stores the path of this transform itself, while lamps store
                        // their parent's path.
                        updateFurniture.parentpath = Hotspot.hotSunavi.GetPath(this.transform);
			            if(!thisRoom.RoomDetail.pieces.Contains(updateFurniture))
				            thisRoom.RoomDetail.pieces.Add(updateFurniture);
                    }
                }

                // The coroutine runs on this component and is passed the whole room record.
                StartCoroutine(HotelServices.UpdateRoomDetails(thisRoom));
            }


        }

    }


	// Use this for initialization
	void Start ()
	{
		SurvivesActorDisconnet = true;

		// This sets the baseline for the first comparison in OnMouseUp.
		OriginalPosition = this.transform.position;
		OriginalRotation = this.transform.rotation.eulerAngles;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}

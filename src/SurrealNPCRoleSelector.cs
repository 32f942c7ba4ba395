using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Each NPC waypoint is switched to a sitting or idle state depending on its layer.
/// </summary>
public class SurrealNPCRoleSelector : MonoBehaviour {
	public enum NPCRoles { Player = 1, Maid = 2, Bartender=3, Crew=4, Officer=5, Captain=6, Hairdresser=7, TattooArtist=8, PokerDealer =11, BlackJackDealer =21, RouletteDealer=31, CrapsDealer=711, NPCPlayer=777 };
	public NPCRoles Role;
	public string gender;
	public string NPCName;
	public string PublicPath;
	public string Json;
	public string OverrideDressCode;
	public float Compliant=0;
	
	[System.Serializable]
	public class NPCWayPoint
	{
		public Transform WayPoint;
		public string StateName;
		public float StayThere=0;
	};
	
	public enum InitialStateValueType { Integer=1, Floating=2, Boolean=3 }
	public string InitialStateName;
	public InitialStateValueType ValueType;
	public string InitialValue;
	public float Delay=0;
	protected SurrealLocationManager monoLocationManager;
  
	
	private bool bEmptyWayPointSlot = false;
	Hotspot.ServerRequestCompleted AvatarJsonCallback = null;
	
	
	
	
	
	
	
	public float fLastAction = 0;
	public float fNextActionCheck = 0;
	public bool LoopWayPoints = false;
	public Transform SpawnCollider = null;
	public string PrefabName;
	public bool IsVehicle = false;
	public bool CanNavigate = true;

	public SurrealNavAgent sunavi = null;

	public List<SurrealNPCRoleSelector> RelatedNPCs;  //These are the NPCs in the crew, or related to this NPC.
	public List<NPCWayPoint> NPCWayPoints = null;
	public int iWayPointPointer = -1;
	public Transform NextWayPoint = null;

	public int iCurrentWayPointStep = -1;
	
	
	SurrealNPCRoleSelector nextTourLocation = null;

	public string GetPath(Transform current){
		if(current.parent==null){
			return "/"+current.name;
		}
		return GetPath(current.parent)+"/"+current.name;
	}

	public void Start()
	{
		if (NPCWayPoints == null)
		{
			NPCWayPoints = new List<NPCWayPoint>(1);
		}
		StartMe();
	}//End start

	public void StartMe()
	{
		MeshFilter MF = this.GetComponent<MeshFilter>();
		MeshRenderer MR = this.GetComponent<MeshRenderer>();
		
		PublicPath=GetPath(transform);
		if(MR!=null){
	        MR.enabled = false;
		}
		// Renderer and mesh filter are destroyed unless the object name contains "plane"; a plane
		// keeps its mesh filter, and NamedNPCJson then uses that mesh to pick a random spawn
		// point.
		if(gameObject.name.ToLower().Contains("plane")==false){
	        DestroyImmediate(MR);
			DestroyImmediate(MF);
		}
        // The seed mixes the name hash with the clock ticks so NPCs started in the same frame get
        // different sequences.
        Random.seed=Animator.StringToHash(this.name)+(int)System.DateTime.Now.Ticks;

		monoLocationManager = GameObject.Find("LocationManager").GetComponent<SurrealLocationManager>();
		fLastAction = Time.time;
		fNextActionCheck = Random.RandomRange(5, 30);
		
		int n=0;
		foreach(NPCWayPoint np in NPCWayPoints){
			if(np.WayPoint!=null){
				n++;
				if(np.WayPoint.transform!=null){
					// Layer 11 waypoints get the sitting idle state.
					if(np.WayPoint.transform.gameObject.layer==11){
						np.StateName="sit_idle";
					}else{
						np.StateName = "Idle";
					}
				}
			}//End do not start if no waypoint
		}//End move all the waypoints
	}//End function
	
	void NamedNPCJson(string AvatarJson,string args){
		this.Json = AvatarJson;
		Actor actor = Surreal.OnNewActor(Json);
		if(actor!=null){
			if(actor.Gender.ToLower()=="female"){
				Debug.LogWarning("doing a female");
			}
			if(OverrideDressCode!=string.Empty&&OverrideDressCode!=null){
				actor.DressAvatar(actor.go, OverrideDressCode, false);
			}


			SurrealNavAgent SNA = actor.go.GetComponent<SurrealNavAgent>();
			NavMeshAgent NMA = actor.go.GetComponent<NavMeshAgent>();
			

	        MeshFilter MF = this.GetComponent<MeshFilter>();
			
			// On layers 11 and 21 the actor is placed at the seat-adjusted position instead of on
			// a plane or at this transform.
			if (gameObject.layer == 11 || gameObject.layer == 21)
			{
				actor.go.transform.position = SNA.SeatAdjustedDestinationPosition(gameObject.transform, new Vector3(0.0f, 0.0f, 0.0f));
			}
			else if (MF != null)
			{
				Vector3 newLocation = SNA.GetRandomPointOnPlane(transform);
				Debug.LogWarning("new location is "+newLocation);
				
				// The NavMeshAgent is turned off while the transform is moved directly, then
				// turned back on.
				if(NMA!=null){
					NMA.enabled=false;
				}
				actor.go.transform.position = newLocation;
				actor.go.transform.rotation = transform.rotation;
				if (NMA != null)
				{
					NMA.enabled = true;
				}
			}
			else
			{
				if(NMA!=null){
					NMA.enabled=false;
				}
				actor.go.transform.position = transform.position;
				actor.go.transform.rotation = transform.rotation;
				if (NMA != null)
				{
					NMA.enabled = true;
				}
			}

			if (NPCWayPoints.Count > 0)
			{
				iWayPointPointer = 0;
				NextWayPoint = NPCWayPoints[iWayPointPointer].WayPoint;
				iCurrentWayPointStep++;
			}//End check for named npc first in scene
			else if ((monoLocationManager.NPCPlayerTour != null && monoLocationManager.NPCPlayerTour.Count > 0))
			{
				Random.seed = (int)System.DateTime.Now.Ticks;
				// Random.Range with ints excludes its upper bound, so this call never picks the
				// last tour stop.
				int iRand = Random.Range(0, monoLocationManager.NPCPlayerTour.Count - 1);
				iWayPointPointer = iRand;
				nextTourLocation = monoLocationManager.NPCPlayerTour[iRand];
				NextWayPoint = nextTourLocation.gameObject.transform;
				iCurrentWayPointStep++;
			}
			
			//Ok we have two potential ways to send an NPC around.
			//One with the use of waypoints.
			//One with the use of randomized NavMesh.
			//The deciding factor is the SurrealNavAgent.bIsStar.
			//If this is an   "isStar"  then we want the NavMesh to send them hoofing around the scene.
			//Otherwise we give the NPC the waypoint it needs. 
			
			if(!SNA.bIsStar){
				///This is the part where the Avatar is set free into scene, on the way to the next waypoint.
				NavMeshAgent NA = actor.go.GetComponent<NavMeshAgent>();
				if(NA!=null && NextWayPoint!=null){
					// NextWayPoint is set only when waypoints or tour stops exist; with neither it
					// stays null here.
					NA.destination = NextWayPoint.position;
				}
			}
		}//End check for a valid actor+go and the Surreal Nav Agent component
	}//End function back from loading the avatar.
	
	
	
	void Update(){
		
	}//End main update
}//End class

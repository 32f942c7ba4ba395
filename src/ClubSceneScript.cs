/*
 * Animates a club scene on a timer first due 3 seconds after Start. Each time, it picks one of six
 * named dancers. If that dancer is found, it waves, claps or dances and then returns to
 * Dance_idle, HugoB plays holding, and the angles of Oscar and JaneDoe around a bar point are
 * logged. It then cross-fades the bartender into a random idle clip and re-arms the timer for 5 to
 * 14 seconds. A separate pair of methods clones the bartender's beer bottle and moves the copy in
 * a circle around the bar.
 */
using UnityEngine;

public class ClubSceneScript : MonoBehaviour 
{
	private GameObject goBartender;
	private string[] astrDancers;
	
	private float fCurrentRotationAngle;
	private Vector3 v3Bar;
	private Vector3 v3BarForward;
	private GameObject cube;
	
	private	float fTimeToDoSomething = 1;
	private int iThingToDo = 3;
	void Start()
	{
		goBartender = GameObject.Find("Avatars/Oscar");
		fTimeToDoSomething = Time.time + 3;

		astrDancers = new string[6];
		astrDancers[0] = "AvaR";
		astrDancers[1] = "BellaT";
		astrDancers[2] = "CoraM";
		astrDancers[3] = "DinaV";
		astrDancers[4] = "EllaW";
		astrDancers[5] = "FionaZ";
	}
	
	bool FoundTheBottle()
	{
		if (cube == null)
		{
			GameObject beerBottle = goBartender.transform.FindChild("cc_beer_global/beerBottle").gameObject;
			cube = GameObject.Instantiate(beerBottle);
			
			float minY = cube.GetComponent<Renderer>().bounds.min.y;
			
			// Bounds are read before the clone is rescaled below; v3BarForward lies 4 units toward
			// -z, so the angle logs in Update measure against the +z direction (0, 0, 4).
			v3Bar = new Vector3(0, 1.117201f - minY/10, -20.34905f);
			v3BarForward = new Vector3(v3Bar.x, v3Bar.y, v3Bar.z - 4);
			cube.transform.position = new Vector3(0, v3Bar.y, -17.68762f);
			cube.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		}
		
		return cube != null;
	}
	
	void SpinCubeAroundTheBar()
	{
		// Advances 2 degrees per call, so a full lap takes 180 calls; the bottle sits 2.66143
		// units from v3Bar opposite the rotated forward vector, e.g. at 0 degrees it is at v3Bar
		// minus (0, 0, 2.66143).
		fCurrentRotationAngle += 2;
		
		Quaternion quat = Quaternion.Euler(0, fCurrentRotationAngle, 0);
		cube.transform.position = v3Bar;
		cube.transform.position -= quat * Vector3.forward * 2.66143f;	
	}
	
	void Update()
	{
		if (Time.time > fTimeToDoSomething)
		{
			if (goBartender == null)
				goBartender = GameObject.Find("Avatars/Oscar");			
						
			// Integer Range excludes its maximum: 0..5 covers all six dancers, and the clip
			// numbers below come out as 1 or 2 for dances and 2 or 3 for bar idles.
			int index = Random.Range(0, 6);
			
			string sWho = "Avatars/" + astrDancers[index];
			
			GameObject goPickedDancer = GameObject.Find(sWho);
			
			Debug.Log("Looking for " + index + ", " + astrDancers[index]);
			if (goPickedDancer != null)
			{
				Debug.Log("Found " + index + ", " + astrDancers[index]);
				
				int what = Random.Range(0, 3);
				
				if (what == 0)
					goPickedDancer.GetComponent<Animation>().CrossFade("hello");
				else if (what == 1)
					goPickedDancer.GetComponent<Animation>().CrossFade("clapping");
				else
				{
					goPickedDancer.GetComponent<Animation>().CrossFade("Dance_Move_" + Random.Range(1,3));
					goPickedDancer.GetComponent<Animation>().CrossFadeQueued("Dance_Move_" + Random.Range(1,3));
				}
				goPickedDancer.GetComponent<Animation>().CrossFadeQueued("Dance_idle");

				GameObject go = GameObject.Find("HugoB");
				if (go != null)
					go.GetComponent<Animation>().Play("holding");

				go = GameObject.Find("Oscar");
				// Find returns null when the object is absent, so the angle is only measured when present.
				if (go != null)
				{
					float fAngleToPhil = Vector3.Angle(go.transform.position - v3Bar, v3Bar - v3BarForward);
					Debug.Log("Angle to Oscar: " + fAngleToPhil);
				}
				
				go = GameObject.Find("JaneDoe");
				if (go != null)
				{
					float fAngleToJane = Vector3.Angle(go.transform.position - v3Bar, v3Bar - v3BarForward);
					Debug.Log("Angle to JaneDoe: " + fAngleToJane);
					Debug.DrawRay(v3Bar, go.transform.position - v3Bar, Color.green, 5);
				}
			}
			
			// The timer is re-armed only when a bartender exists, so while none is found this
			// whole block runs again on every frame.
			if (goBartender == null)
			{
				Debug.Log ("null Bartender");
			}
			else
			{
				iThingToDo++;
				if (iThingToDo > 3)
					iThingToDo = 1;
				
				string sIdle = "bar_idle" + Random.Range(2, 4);
				
				goBartender.GetComponent<Animation>().CrossFade(sIdle);
				goBartender.GetComponent<Animation>().CrossFadeQueued("bar_idle1");
				
				fTimeToDoSomething = Time.time + 4 + Random.Range(1, 11);
			}
		}
	}
}

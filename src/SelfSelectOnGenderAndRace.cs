/*
 * Each frame, once Hotspot.hotSunavi exists and FBRouter.FacebokIdentity has a non-empty gender,
 * sets bImTheOne when that gender matches this object's name. Names containing "female" match
 * "female", and all others match "male". Once the flag is true, the check stops running.
 */
using UnityEngine;


public class SelfSelectOnGenderAndRace : MonoBehaviour 
{
	bool bImTheOne = false;
	
	// Use this for initialization
	void Start () {
	
	}	
	
	// Update is called once per frame
	void Update () {
		if(Hotspot.hotSunavi != null && (bImTheOne == false) && (FBRouter.FacebokIdentity != null) && (FBRouter.FacebokIdentity.gender != string.Empty))
		{
			if(this.name.Contains("female"))
			{
				if(FBRouter.FacebokIdentity.gender == "female")
				{
					bImTheOne = true;
				}
				else
					bImTheOne = false;
			}
			else
			{
				if(FBRouter.FacebokIdentity.gender == "male")
				{
					bImTheOne = true;
				}
				else
					bImTheOne = false;
			}
		}
	}
}

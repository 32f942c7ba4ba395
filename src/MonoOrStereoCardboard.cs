/*
 * Acts as a clickable choice object. A left click whose raycast hits a collider with this object's
 * name records mono (0) or stereo (1) in a static field, then loads the logo_anim scene.
 */
using UnityEngine;
using System;

public class MonoOrStereoCardboard : MonoBehaviour
{
	// Use this for initialization
	void Start () 
	{
		Debug.LogWarning("DorriRo choosing Stereo or Mono in " + name + " at " + DateTime.Now);
	}
	
	// Update is called once per frame
	void Update () 
	{
		bool bChosenCardboard = false;
		if (Input.GetMouseButtonDown(0))
		{
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
				if(hit.collider.name == name)
				{
					bChosenCardboard = true;
					if(name == "mono")
					{
						iCardboardModeChosen = 0;
					}
					else if(name == "stereo")
					{
						iCardboardModeChosen = 1;
					}
				}
            }
		}


		if(bChosenCardboard)
		{
			Debug.LogWarning("DorriRo chose " + name + " at " + DateTime.Now);
			Application.LoadLevel ("logo_anim");
		}
	}
			
	/// <summary>
	/// -1 means nothing has been chosen yet. As a static, the value outlives the scene load, and
	/// only 1 counts as cardboard.
	/// </summary>
	public static int iCardboardModeChosen = -1;
	public static bool UserChoseCardboard()
	{
		return iCardboardModeChosen == 1;
	}
	
}

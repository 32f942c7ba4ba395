/*
 * When a root object named LocationManager exists, or the loaded scene name contains "selection",
 * "capture" or "ui_test" (case-sensitive), Awake hides every skinned mesh under this object by
 * disabling its renderer; otherwise nothing changes.
 */
using UnityEngine;

public class IKMessageReceiver : MonoBehaviour
{
	void Awake()
	{
		if(GameObject.Find("/LocationManager") != null || 
		   Application.loadedLevelName.Contains("selection") ||
			Application.loadedLevelName.Contains("capture") ||
			Application.loadedLevelName.Contains("ui_test"))
		{
			SkinnedMeshRenderer[] smrs = this.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer smr in smrs)
			{
				smr.enabled = false;
			}
			return;
		}
	}

	// Use this for initialization
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
	}

    private void OnOffBipedIK(int iEffect)
    {
    }

}

using UnityEngine;


public class LevelPreloader: MonoBehaviour
{
	public string NameOfLevelToPreload;
	// Use this for initialization
	void Start () 
	{
		// A null or empty name skips preloading; the bundle loader is only started with a real
		// level name.
		if((NameOfLevelToPreload != null) && (NameOfLevelToPreload != string.Empty))
		{
				
			StartCoroutine(AssetBundleLoader.LoadLevel(NameOfLevelToPreload, true));
		}
	}

	// Update is called once per frame
	void Update () 
    {


		
	}
}

/*
 * Waits frame by frame until the local avatar exists, has initialized and the room flag is set.
 * Then the master client creates the networked scene object "target" unless one already exists at
 * the root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PoolBallGameStarter : MonoBehaviour
{

	// Use this for initialization
	void Start () 
	{
		StartCoroutine(StartPoolBallGameIfNeeded());
	}
	
	private IEnumerator StartPoolBallGameIfNeeded()
	{
		while(Hotspot.hotSunavi == null)
		{
			yield return 0;
		}
		while(!Hotspot.hotSunavi.bInitialized)
		{
			yield return 0;
		}
		while(!Hotspot.bInRoom)
		{
			yield return 0;
		}
		
		if(PhotonNetwork.isMasterClient)
		{
			GameObject goDoubleCheck = GameObject.Find("/target");
			if(goDoubleCheck == null)
			{
				PhotonNetwork.InstantiateSceneObject("target", Vector3.zero, Quaternion.identity, 0, null);
			}
		}
	}

	// Update is called once per frame
	void Update () 
    {
	}
}

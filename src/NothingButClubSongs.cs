/*
 * Plays a random song from SongList on every client of a Photon room at once. On the master
 * client, or when there is no master, Update picks an index once the scene transition is gone, and
 * ChooseASongClip sends it to all clients through the StringMaster RPC. Each client's StringMaster
 * waits for the transition to clear before FullSongPlayer plays the clip and blocks new picks for
 * the clip's length.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NothingButClubSongs : MonoBehaviour 
{
	public List<AudioClip> SongList;

	public AudioSource auSource = null;
	public int iLastRand = -1;
	/// <summary>
	/// This is cleared only when FullSongPlayer starts, so Update may pick again each frame until a
	/// broadcast song is playing here.
	/// </summary>
	bool bReadyForNewClip = true;

	private void Awake()
	{
		auSource = GetComponent<AudioSource>();
	}

	void ChooseASongClip(int iTimeSamples)
	{
		// Rerolls once on a repeat, then steps forward, wrapping to the first song.
		int iRand = Random.Range(0,SongList.Count);
		if (iRand == iLastRand)
		{
			iRand = Random.Range(0,SongList.Count);
			if (iRand == iLastRand)
			{
				// With three songs and iLastRand 2, two rolls of 2 step to 3, which wraps to 0.
				iRand++;
				if (iRand >= SongList.Count)
				{
					iRand = 0;
				}
			}
		}
		iLastRand = iRand;

		if (SongList.Count > 0 && iRand < SongList.Count && SongList[iRand] != null)
		{
			ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
			hash[0] = iRand;
			hash[1] = 0;
			// DontPlayTillPlayerSeesScene reads only keys 0 and 1; key 2 names the scene and this
			// object.
			hash[2] = Application.loadedLevelName + "/" + name;

			// Offline nothing plays, because playback starts only from this RPC.
			if (PhotonNetwork.connected && null != PhotonNetwork.room)
			{
				Hotspot.Router.RPC("StringMaster", PhotonTargets.All,hash);
			}
		}
	}

	IEnumerator FullSongPlayer(AudioClip ac,int iTimeSamples)
	{
		bReadyForNewClip = false;
		GetComponent<AudioSource>().GetComponent<AudioSource>().clip = ac;
		if (iTimeSamples != 0)
		{
			GetComponent<AudioSource>().GetComponent<AudioSource>().timeSamples = iTimeSamples;
		}
		GetComponent<AudioSource>().GetComponent<AudioSource>().Play();
				
		yield return new WaitForSeconds(ac.length);
		bReadyForNewClip = true;
	}

	void Start () 
	{
	}

	IEnumerator DontPlayTillPlayerSeesScene(ExitGames.Client.Photon.Hashtable hashSound)
	{
		while (Surreal.t2dTransitionBackground !=null)
		{
			yield return new WaitForEndOfFrame();
		}

		if (SongList.Count > 0 && null != hashSound && hashSound.Count > 0)
		{
			int iRand = (int)hashSound[0];
			iLastRand = iRand;
			int iTime = 0;
			if (hashSound.Count > 1)
			{
				iTime = (int)hashSound[1];
			}
			if (iRand < 0)
			{
				iRand = 0;
			}
			if (SongList[iRand] != null)
			{
				StartCoroutine(FullSongPlayer(SongList[iRand],iTime));
			}
		}
	}

	public void StringMaster(ExitGames.Client.Photon.Hashtable hashSound)
	{
		StartCoroutine(DontPlayTillPlayerSeesScene(hashSound));
	}

	void Update () 
	{
		if (PhotonNetwork.isMasterClient || null == PhotonNetwork.masterClient)
		{
			if (bReadyForNewClip && null == Surreal.t2dTransitionBackground)
			{
				ChooseASongClip(0);
			}
		}
	}
}

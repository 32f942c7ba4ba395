/*
 * Shows an avatar's talking state on its echo object. The talk box turns to face the local avatar,
 * its texture switches between talking, silent and muted, and talk clips play on animator layer 6.
 * For the local avatar, talking follows the recorder's transmitting state; for other avatars, it
 * follows how recently the speaker received voice. The echo finds its avatar by name: the name is
 * set on instantiation to the sender name plus -echo, and Update splits it back on '-' when no
 * avatar is linked.
 */
using Photon;
using UnityEngine;

public class PhotonVoiceEchoManager : Photon.MonoBehaviour
{
	public PhotonVoiceSpeaker phvs;
	public PhotonVoiceRecorder phvr;
	public SurrealNavAgent sunavi;
	public Transform talkBox;
	public Texture2D TalkingTexture;
	public Texture2D MutedTexture ;
	public Texture2D SilentTalkture;
	public Renderer talkBoxRenderer;

	float fTimeStoppedTalking;
	public bool bShouldBeUnmuted = true;
	// Use this for initialization
	void Start()
	{
		phvs = GetComponent<PhotonVoiceSpeaker>();
		phvr = GetComponent<PhotonVoiceRecorder>();
	}

	[PunRPC]
	void MuteUnmuteMe(bool bUnmuted, PhotonMessageInfo phInfo)
	{
		if(phInfo != null && phInfo.sender != null)
		{
			string sSenderName = phInfo.sender.name;
			if(name.Contains(sSenderName))
			{
				if(talkBox != null && Hotspot.hotSunavi != null)
				{
					talkBox.rotation = 
						Quaternion.LookRotation(- Hotspot.hotSunavi.transform.forward);
				}
			
				if(bUnmuted)
				{
	   				 if(talkBoxRenderer != null && talkBoxRenderer.material.mainTexture != this.SilentTalkture)
	   				 {	
						talkBoxRenderer.material.mainTexture = SilentTalkture;
	   				 }
				}
				else
				{
	   				 if(talkBoxRenderer != null && talkBoxRenderer.material.mainTexture != this.MutedTexture)
	   				 {	
						talkBoxRenderer.material.mainTexture = MutedTexture;
	   				 }
				}
				
				bShouldBeUnmuted = bUnmuted;
			}
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if(Hotspot.hotSunavi != null)
		{
			talkBox.rotation = 
				Quaternion.LookRotation(- Hotspot.hotSunavi.transform.forward);
		}

		if(sunavi == null)
		{
						char[] delimterChars = {'-'};
			if(name.Contains("-echo"))	
			{
				GameObject goAvatar = 
					GameObject.Find("/Avatars/" + name.Split(delimterChars)[0]);
				if(goAvatar != null)
				{
	    			sunavi = goAvatar.GetComponent<SurrealNavAgent>();
				}
			}
		}

		if(sunavi == null || 
			phvs == null ||
			phvr == null)
		{
			return;
		}
		
		if(sunavi.animator == null)
		{
			return;
		}
		
		AnimatorStateInfo asi = sunavi.animator.GetCurrentAnimatorStateInfo(6);

		if(sunavi == Hotspot.hotSunavi)
		{
			if(phvr.IsTransmitting)
			{
				// A new random talk clip starts when the layer is in a donttalk state or 5 seconds
				// have passed. The timer resets only in the 5-second case, so clips cycle every 5
				// seconds while transmitting.
				if(asi.IsTag("donttalk") || Time.time - fTimeStoppedTalking > 5)
				{
					if(Time.time - fTimeStoppedTalking > 5)
					{
						fTimeStoppedTalking = Time.time;
					}
					// Int Range(1, 4) yields 1 to 3, selecting talk1, talk2 or talk3.
					int iTalkAnim = UnityEngine.Random.Range(1, 4);
					string sAnimStateName = "talk" + iTalkAnim;
					sunavi.animator.Play(sAnimStateName, 6);
					talkBoxRenderer.material.mainTexture = TalkingTexture;
				}
			}
			else
			{
				// Holding this at the current time while silent means the first transmitting frame
				// fails the 5-second test, so a clip starts only from a donttalk state.
				fTimeStoppedTalking = Time.time;
				if(asi.IsTag("talk"))
				{
					sunavi.animator.Play("talk0", 6);
					if(talkBoxRenderer.material.mainTexture != MutedTexture)
	   				 {
						talkBoxRenderer.material.mainTexture = SilentTalkture;
	   				 }
				}
			}
		}
		else
		{
			if(phvs.LastRecvTime > 0)
			{
				// Voice received less than a second ago counts as talking and starts a clip from a
				// donttalk state. After that, the layer returns to talk0 once the speaker stops
				// playing.
				if(Time.time - phvs.LastRecvTime < 1f)
				{
					if(asi.IsTag("donttalk"))
					{
						int iTalkAnim = UnityEngine.Random.Range(1, 4);
						string sAnimStateName = "talk" + iTalkAnim;
						sunavi.animator.Play(sAnimStateName, 6);

						
						if(talkBoxRenderer.material.mainTexture != TalkingTexture)
						{	
							talkBoxRenderer.material.mainTexture = TalkingTexture;
						}
					}
				}
				else
				{
					if(!phvs.IsPlaying)
					{
						if(asi.IsTag("talk"))
						{
							sunavi.animator.Play("talk0", 6);
							talkBoxRenderer.material.mainTexture = SilentTalkture;
						}
					}
				}
			}
		}
	}

	void OnPhotonInstantiate(PhotonMessageInfo phinfo)
	{
		if(phinfo != null)
		{
			name = phinfo.sender.name + "-echo";

			GameObject goAvatar = GameObject.Find("/Avatars/" + phinfo.sender.name);
			if(goAvatar != null)
			{
				sunavi = goAvatar.GetComponent<SurrealNavAgent>();
				if(sunavi != Hotspot.hotSunavi)
				{
					Renderer talkBoxRenderer = transform.Find("talkbox").GetComponent<Renderer>();
					talkBoxRenderer.enabled = true;
				}
			}
		}
	}
}

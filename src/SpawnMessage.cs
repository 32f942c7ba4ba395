/*
 * Posts one gender-specific opening line to a new ChatManager once Hotspot.hotSunavi exists. It
 * uses InitialFemaleMessage when hotSunavi.bIsFemale is true and InitialMaleMessage otherwise, and
 * sends nothing if the chosen text is empty. Start copies a non-empty male message into an empty
 * female one, so one configured message serves both.
 */
using UnityEngine;

public class SpawnMessage : MonoBehaviour {

	public string InitialMaleMessage;
	public string InitialFemaleMessage;
	private ChatManager chatManager;
	private bool bMessageSent = false;
	// Use this for initialization
	void Start () 
	{
		chatManager = new ChatManager();
		if(((InitialFemaleMessage == null) || (InitialFemaleMessage == string.Empty)) && 
		   ((InitialMaleMessage != null) && (InitialMaleMessage != string.Empty)))
			InitialFemaleMessage = InitialMaleMessage;
	}
	
	// Update is called once per frame
	void Update () {
		if(bMessageSent == false)
		{
			if((chatManager != null) && (Hotspot.hotSunavi != null))
			{
				// The flag is set before the choice, so only one attempt is made even when nothing
				// is sent.
				bMessageSent = true;
				if((Hotspot.hotSunavi.bIsFemale == true)
				   && (InitialFemaleMessage != null) && (InitialFemaleMessage != string.Empty))
				{
					chatManager.AddLine(InitialFemaleMessage);
				}
				else if((Hotspot.hotSunavi.bIsFemale == false)
				   && (InitialMaleMessage != null) && (InitialMaleMessage != string.Empty))
				{
					chatManager.AddLine(InitialMaleMessage);
				}
			}
		}
	}
}

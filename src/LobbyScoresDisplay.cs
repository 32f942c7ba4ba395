/*
 * Polls a session-activity service once a minute for ScoresCategory and turns the reply into a
 * lobby board with one counter text per activity type and a column of player/opponent name pairs.
 * Update starts the request, and GotActivity rebuilds the counters, the pair stack and the stored
 * list. OnSurrealClick later reuses that stored list and the counter texts to offer a challenge
 * listbox, and SelectedOpponent handles the listbox closing.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class LobbyScoresDisplay : MonoBehaviour {
	/// <summary>
	/// GotActivity pushes pairs in reply order and the display loop pops them, so the last activity
	/// in a reply lands in the first Players row.
	/// </summary>
	private Stack<Playerpair> displayedplayers = new Stack<Playerpair>();
	public string ScoresCategory;
	public string DisplayPrefix;
    public Transform secondaryInteractor;

    public TextMesh TitleTextMesh;
	public TextMesh[] ScoreCounterTextMeshes;
	public TextMesh[] Players;
	public TextMesh[] Opponents;

	private int	iPlaying3Ball = 0;
	private int iPlaying8Ball = 0;
	private int iHangingOut = 0;
	private float fTimeToGetPlayers;
	private List<int> ScoreCounters;

    /// <summary>
    /// Each deserialized reply replaces this list; OnSurrealClick reads it for the avatar options
    /// and checks its inner list for null first.
    /// </summary>
    private Hotspot.SessionActivityMonitorList samlist = new Hotspot.SessionActivityMonitorList();

    // Use this for initialization
    void Start() {
		// Counters get one zero per counter TextMesh, so index i in both lists refers to the same
		// activity type.
		displayedplayers = new Stack<Playerpair>(Players.Length);
		ScoreCounters = new List<int>();
		for (int i = 0; i < ScoreCounterTextMeshes.Length; i++) {
            ScoreCounters.Add(0);
        }
    }

	// Update is called once per frame
	void Update () {
		// The deadline starts at zero, so the first request goes out almost at once; each request
		// then sets the next one 60 seconds later, whether or not the previous reply has arrived.
		if (Time.time	>	fTimeToGetPlayers) {
			fTimeToGetPlayers = Time.time + 60;
			StartCoroutine(HotelServices.GetSessionActivity(ScoresCategory, string.Empty, GotActivity));
		}
		
	}

    void SelectedOpponent(string strKey, int iItemCount, int [] aiChoices)
    {
        // aiChoices will be null if no choices were made
        if (aiChoices != null)
            Debug.LogWarning("got " + iItemCount + " and " + aiChoices.Length);

        // Closes the listbox through the same callback it was opened with; the chosen entries are
        // only logged, not acted on.
        Surreal.CloseListbox(SelectedOpponent);

        // A door request is sent, with false as its second argument, only when the secondary
        // interactor sits on layer 13.
        if (secondaryInteractor != null && secondaryInteractor.gameObject.layer == 13
            && Hotspot.hotSunavi != null)
        {
            Hotspot.hotSunavi.ProcessDoorRequest(secondaryInteractor, false);
        }
    }

    private void GotActivity(string sResponse, string sArgs)
    {
        // An empty or null reply leaves the board, the counters and the stored list as they were.
        if (sResponse != string.Empty && sResponse != null)
        {
            iPlaying3Ball = 0;
            iPlaying8Ball = 0;
            iHangingOut = 0;

            // we should get some json back. Let's process.
            JsonFx.Json.JsonReader jsonReader = new JsonFx.Json.JsonReader(sResponse);
            samlist = jsonReader.Deserialize<Hotspot.SessionActivityMonitorList>();
		
			displayedplayers.Clear();
			for (int i = 0; i < ScoreCounters.Count; i++) {
				ScoreCounters[i] = 0;
			}
			foreach (Hotspot.SessionActivityMonitor sam in samlist.sessionActivityMonitorList) {
				if (sam.ActivityType == null || sam.ActivityType == string.Empty) {
					continue;
				}
				// Only the text after the last dot counts, so "Games.EightBall" becomes
				// "EightBall" and, once lowercased, matches a counter TextMesh named "eightball";
				// the TextMesh name is not lowercased, so it must be all lowercase to match.
				string[] splitString = sam.ActivityType.Split(new char[]{'.'});
				string ActivityTypeLastName = splitString[splitString.Length - 1];
				if (ScoreCounterTextMeshes.Length != ScoreCounters.Count) {
					Debug.LogWarning("why are they different?");
				}
				for (int i = 0; i < ScoreCounterTextMeshes.Length; i++) {
					if (ScoreCounterTextMeshes[i].name == ActivityTypeLastName.ToLower()) {
						ScoreCounters[i]++;
					}
				}
				// Every activity with a type produces a pair, whether or not it matched a counter.
				Playerpair pp = new Playerpair(sam.Avatar, sam.ParticipatingPlayers);
				if (displayedplayers != null) {
					displayedplayers.Push(pp);
				}
			}
			
			for (int i = 0; i < ScoreCounterTextMeshes.Length; i++) {
				// Counters whose TextMesh name contains "inhall" in any case get the hanging-out
				// wording; for example, a count of 4 gives "4 are just hanging out".
				if (ScoreCounterTextMeshes[i].name.ToLower().Contains("inhall")) {
					ScoreCounterTextMeshes[i].text = ScoreCounters[i].ToString() + " are just hanging out";	
					continue;
				}
				// For example, count 3, prefix "playing" and name "eightball" give "3 playing
				// eightball right now".
				ScoreCounterTextMeshes[i].text = ScoreCounters[i].ToString() + " " + DisplayPrefix + " " + ScoreCounterTextMeshes[i].name + " right now";
            }
			try {
				int iLength = Players.Length;
				for (int i = 0; i < iLength; ++i) {
					Players[i].gameObject.SetActive(true);
					Opponents[i].gameObject.SetActive(true);
					// Rows beyond the number of pairs are blanked rather than left showing the
					// previous minute's names; any exception in this loop ends it and is
					// discarded.
					if (displayedplayers.Count > 0) {
						Playerpair pp = displayedplayers.Pop();
						if (pp != null) {
							Players[i].text = pp.player;
							Opponents[i].text = pp.opponent;	
						}
						continue;
					}
					Players[i].text = string.Empty;
					Opponents[i].text = string.Empty;
				}
			}
			catch {
			}
		}
    }

    private void OnSurrealClick() {
        Texture2D texturePicture = null;
        string[] astrOptions = new string[0];

        // With no stored list the options stay empty, and the listbox below is not shown.
        if (samlist != null && samlist.sessionActivityMonitorList != null)
            Array.Resize(ref astrOptions, samlist.sessionActivityMonitorList.Count);
        if (samlist != null && samlist.sessionActivityMonitorList != null)
            for (int i = 0; i < samlist.sessionActivityMonitorList.Count; i++)
            {
                astrOptions[i] = samlist.sessionActivityMonitorList[i].Avatar;
            }

        string title = TitleTextMesh.text;
		string description = string.Empty;
		// Loops over ScoreCounters.Count but indexes the TextMesh array, which relies on both
		// being sized together in Start.
		for (int i = 0; i < ScoreCounters.Count; i++) {
			description+= ScoreCounterTextMeshes[i].text + "\n";
		}
		description += "Challenge one of these players, or hit Cancel and just walk in to start your own game.";
		
		if (astrOptions.Length > 0)
        {
            Surreal.ShowListbox(SelectedOpponent, title, description, Hotspot.SurrealPlayerName,
                texturePicture, astrOptions, false, SurrealListbox.ListBoxInit.First);
        }
    }

	/// <summary>
	/// Pairs an avatar with the ParticipatingPlayers string from one activity entry.
	/// </summary>
	public class Playerpair {
		public Playerpair (string pl1, string op1) {
			player = pl1;
			opponent = op1;
		}
		public string player { get; set; }
		public string opponent { get; set; }
	}
}

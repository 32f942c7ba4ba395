/*
 * Runs one bowling lane's pin setter and keeps its game in step across Photon clients. An Animator
 * drives the setter cycle, and its animation events call OnHandlePins with a mode from 1 to 4.
 * That method acts on every pin under PinGroup, records rolls in laneScoreCard, hands the turn
 * between players and publishes the card. The card is shared through one room custom property
 * whose key is the room name, a dot and this object's name. UpdateScoreCardForNetwork writes it,
 * and OnRoomPropertiesChanged passes matching values to the EmulateGame coroutine, which decides
 * whether to adopt them and then lays out pins and ball. FixedUpdate switches pin physics on the
 * animator's "ball" bool and pushes fallen pins during a sweep.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

public class BowlingPinsSetter : MonoBehaviour
{
	/// <summary>
	/// The numeric values must stay as they are, because OnHandlePins casts the animation event's
	/// integer mode straight to this enum.
	/// </summary>
	public enum PinSetterCommand
	{
		NoSetterAction = 0,
		LiftStandingPins = 1,
		StartSweepFallenPins = 2,
		EndSweepFallenPins = 3,
		SetStandingPins = 4,
	};

	/// <summary>
	/// Holds the last valid mode received by OnHandlePins; FixedUpdate reads it every physics step
	/// to keep pushing pins during StartSweepFallenPins.
	/// </summary>
	public PinSetterCommand currentPinSetterCommand;
	/// <summary>
	/// Every child is treated as a pin with a BowlingPinController and a Renderer, named with an
	/// underscore followed by an integer index, for example Pin_7 gives 7; names are split on '_'
	/// and converted, which throws on any other form.
	/// </summary>
	public Transform PinGroup;
	public Transform MySweeper;
	public Transform MyBall;
	public Transform MyActionDisplay;
	public Transform MyScoreDisplay;
	public Transform MyLane;
	public BowlingScoreCard laneScoreCard;
	/// <summary>
	/// Counts pins removed in the current roll's EndSweepFallenPins pass; SetStandingPins sets it
	/// back to 0.
	/// </summary>
	public int iDroppedPinsDuringRoll;
	/// <summary>
	/// Adds up pins removed over the frame; it is cleared after the second ball or when it reaches
	/// 10, so 10 here means the whole rack fell in this frame.
	/// </summary>
	public int iDroppedPinsDuringFrame;
	private Animator      animator;
	/// <summary>
	/// Mirrors the animator's "ball" bool so that FixedUpdate changes pin physics only when that
	/// bool flips, not on every step.
	/// </summary>
	private bool          bPinsSet;
	/// <summary>
	/// Set at LiftStandingPins when "ball" was true; EndSweepFallenPins records a Roll only while
	/// it is set, so a cycle without a thrown ball scores nothing.
	/// </summary>
	private bool          bBallWasRolled;
	/// <summary>
	/// Gates all scoring, pin counting and network publishing in OnHandlePins and
	/// ProcessPinsInPinGroup.
	/// </summary>
	private bool          bGameInProgress;
	private BowlingScoreDisplay bsd;
	/// <summary>
	/// Both stay -1 until StartGame, RestartGame or EndGame sets them to 0; OnHandlePins then
	/// reloads them from the card.
	/// </summary>
	public int iCurrentFramePosition = -1;
	public int iCurrentFrame = -1;
	private GameObject goBallPlayer;


	/// <summary>
	/// Sends the new player the layer-0 state hash and normalized time, addressed by this setter's
	/// full hierarchy path, so that client can put its animator into the same state.
	/// </summary>
	private void OnNewPlayerConnected (PhotonPlayer player) {
		Debug.LogWarning("got notified of " + player.name + " connection in " + transform.name);
		if (animator == null) {
			animator = GetComponent<Animator>();
		}
		AnimatorStateInfo asi = animator.GetCurrentAnimatorStateInfo(0);
		Hotspot.Router.RPC("BowlingPinSetterBroadcast",player,GetPath(transform),asi.nameHash,asi.normalizedTime);
	}
	
	/// <summary>
	/// This method will be called on remote players by the master
	/// The purpose is to get updates from the master since we ask the avatar query
	/// before we enter the world, so we might be missing some updates
	/// the state of the pinsetter is controlled by the animator so we have to use networked parameters
	/// to update it.
	/// </summary>
	public void SetPinSetterFromNetwork(int iState, float fTime, double fTimeStamp)
	{
		// The animator is fetched lazily here because this call can arrive before Start has run.
		if (animator == null) {
			animator = GetComponent<Animator>();
		}
		// add the time elapsed since the state was sent
		fTime = fTime + (float)(PhotonNetwork.time -  fTimeStamp);
		// Jumps layer 0 straight into the sent state; for example a sent time of 0.4 with 0.25
		// elapsed on PhotonNetwork.time plays from 0.65.
		animator.Play(iState,0,fTime);
	}
	
	
	/// <summary>
	/// Subscribing to room notifications here is what lets network scorecard changes reach
	/// EmulateGame; bsd is cached for the final score display.
	/// </summary>
	void Start() {
		if (animator == null) {
			animator = gameObject.GetComponent<Animator>();
		}
		if (MyScoreDisplay != null) {
			bsd = MyScoreDisplay.gameObject.GetComponent<BowlingScoreDisplay>();
		}
		Hotspot.AddOnRoomStatusNotification(OnRoomPropertiesChanged);
	}
	
	// Update is called once per frame
	void Update () {
		if (animator == null) {
			animator = gameObject.GetComponent<Animator> ();
		}
		if (animator != null && animator.GetBool ("networked") && !bGameInProgress && laneScoreCard != null) {
			bGameInProgress = true;
		}
	}

	/// <summary>
	/// Builds the absolute hierarchy path by recursion, for example "/Alley/Lane1/Setter" for a
	/// setter two levels deep; RPC calls use it as the address of this setter.
	/// </summary>
	public string GetPath(Transform current)
	{
		if (current.parent == null)
			return "/" +  current.name;
		return GetPath(current.parent) + "/" + current.name;
	}

	/// <summary>
	/// Unlike EndGame, this keeps laneScoreCard and the frame counters and sends nothing; it only
	/// clears the networked flag and resets the pins.
	/// </summary>
	public void EndRemoteGame()
	{
		animator.SetBool ("networked", false);
		bGameInProgress = false;
		foreach (Transform pinT in PinGroup) {
			pinT.gameObject.GetComponent<BowlingPinController>().ResetPin();
		}
	}

    /// <summary>
    /// Clears all local game state, tells every client to run the "setpins" trigger, and writes
    /// null into this lane's room property.
    /// </summary>
    public void EndGame()
    {
		goBallPlayer = null;
		// destroy network game data
		laneScoreCard = null;
		bGameInProgress = false;
		iCurrentFramePosition = 0;
		iCurrentFrame = 0;
		iDroppedPinsDuringRoll = 0;
		iDroppedPinsDuringFrame = 0;
		foreach (Transform pinT in PinGroup) {
			pinT.gameObject.GetComponent<BowlingPinController>().ResetPin();
		}
		Hotspot.Router.RPC ("SetTrigger", 
                            PhotonTargets.All,
		                    GetPath(this.transform),"setpins");
		if (PhotonNetwork.room != null) {
			ExitGames.Client.Photon.Hashtable ht = PhotonNetwork.room.customProperties;
			// This key format must match UpdateScoreCardForNetwork and the prefix and suffix test
			// in OnRoomPropertiesChanged.
			string skey = PhotonNetwork.room.name + "." + transform.name;
			ht [skey] = null;
			Hotspot.SetCustomRoomProperties (ht);
		}
    }

	public void ActivatePinGroup(string FullyQualifiedName, bool bActivate)
	{
		// The match is a case-insensitive substring test, so a name such as "Lane2/PinGroup"
		// matches a group called "PinGroup".
		if (PinGroup != null && FullyQualifiedName.ToLower().Contains(PinGroup.name.ToLower()))
			PinGroup.gameObject.SetActive(bActivate);			
	}

	/// <summary>
	/// Returns true when the pin's index appears in the knocked list of the current player's last
	/// roll; with no rolls it returns false.
	/// </summary>
	private bool IsNetworkPinDropped(Transform trPin)
	{
		bool bDropped = false;
		string[] pinname = trPin.name.Split ('_');
		int iIndex = System.Convert.ToInt32 (pinname[1]);
		int iRolls = laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count - 1;
		if (iRolls >= 0) {
			foreach (int pinNumber in laneScoreCard.bowlingScores[laneScoreCard.CurrentPlayer].rolls[iRolls].iKnockedPins) {
				if (pinNumber == iIndex) {
					bDropped = true;
					break;
				}
			}
		}
		return bDropped;
	}

	/// <summary>
	/// Applies an adopted network card. It can first broadcast the ball parameters so an avatar has
	/// the ball in hand. It then shows every pin that the current player's last roll does not list
	/// and deactivates every pin it does list.
	/// </summary>
	private void PositionPinsAndBallFromNetwork(bool bMayHaveToInitiateAvatarBallState)
	{
		if (bGameInProgress) {
			BowlingBallController bbcMine = MyBall.gameObject.GetComponent<BowlingBallController> ();
			BowlingAlleyActivator baaMine = MyLane.gameObject.GetComponent<BowlingAlleyActivator> ();
			if (bbcMine != null && baaMine != null && bMayHaveToInitiateAvatarBallState) {
				// only in multiplayer games, make sure that the avatar has an object in his hand
				// until we make it else wise, it will throw his animator off and mess with his playability
				if (laneScoreCard.bowlingScores.Count > 1) {
					if (baaMine.CurrentPlayerSunavi () != null && baaMine.OtherPlayerSunavi () != null &&
					   !baaMine.CurrentPlayerSunavi ().UsableObjectInHand (HumanBodyBones.RightHand) &&
					   !baaMine.OtherPlayerSunavi ().UsableObjectInHand (HumanBodyBones.RightHand)) {
						ExitGames.Client.Photon.Hashtable ht = bbcMine.GetBallParameters ();
						int iType = 2;
						string sPath = GetPath (MyBall);
						Hotspot.Router.RPC ("BowlingMoveBroadcast", 
		                                    PhotonTargets.All,
		                                    Hotspot.SurrealPlayerName,
		                                    iType,
		                                    sPath,
		                                    ht);
					}
				} else if (laneScoreCard.bowlingScores.Count > 0 && laneScoreCard.CurrentPlayer == Hotspot.SurrealPlayerName &&
				          baaMine.CurrentPlayerSunavi () != null && !baaMine.CurrentPlayerSunavi ().UsableObjectInHand (HumanBodyBones.RightHand)) {
					ExitGames.Client.Photon.Hashtable ht = bbcMine.GetBallParameters ();
					int iType = 2;
					string sPath = GetPath (MyBall);
					Hotspot.Router.RPC ("BowlingMoveBroadcast", 
	                                    PhotonTargets.All,
	                                    Hotspot.SurrealPlayerName,
	                                    iType,
	                                    sPath,
	                                    ht);
				}
			}
			if (PinGroup != null) {
				foreach (Transform trPin in PinGroup) {
					string[] pinname = trPin.name.Split ('_');
					int iPinIndex = System.Convert.ToInt32 (pinname[1]);
					bool bDropped = false;
					// it's dropped when present in the last roll for that frame of our current player
					int iRolls = laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count - 1;
					if (iRolls >= 0) {
						foreach (int pinNumber in laneScoreCard.bowlingScores[laneScoreCard.CurrentPlayer].rolls[iRolls].iKnockedPins) {
							if (pinNumber == iPinIndex) {
								bDropped = true;
								break;
							}
						}
					}
					// A pin not knocked in the last roll is reset and made visible; with no rolls
					// at all, every pin ends up standing.
					if (!bDropped) {
						Debug.LogWarning("Turning ON " + trPin.name + " from network at " + System.DateTime.Now);
						trPin.gameObject.GetComponent<BowlingPinController>().ResetPin();
						if (!trPin.gameObject.GetComponent<Renderer>().enabled) {
							trPin.gameObject.GetComponent<Renderer>().enabled = true;
						}
					} else {
						Debug.LogWarning("Turning off " + trPin.name + " from network at " + System.DateTime.Now);
						trPin.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Coroutine that takes one serialized card from the room properties and decides whether it
	/// replaces laneScoreCard; only an adopted card triggers PositionPinsAndBallFromNetwork.
	/// </summary>
	private IEnumerator EmulateGame(string sGameData)
	{
		// wait for sunavi to bind, otherwise we will have nulls, since aaActivator
		// will scan for this pinsetter to initialize it
		while (Hotspot.hotSunavi == null) {
			yield return new WaitForEndOfFrame();
		}
		while (!Hotspot.hotSunavi.bInitialized) {
			yield return new WaitForEndOfFrame();
		}
		BowlingAlleyActivator baa = MyLane.gameObject.GetComponent<BowlingAlleyActivator>();
		JsonReader jr = new JsonReader(sGameData);
		// A null result skips all processing; the branch below it only chooses a log message.
		BowlingScoreCard newScoreCard = jr.Deserialize<BowlingScoreCard>();
		if (newScoreCard != null) {
			if (newScoreCard.bowlingScores.Count == 2 &&
			    newScoreCard.bowlingScores [newScoreCard.CurrentPlayer].rolls.Count == 0) {
				Debug.LogWarning("just got empty game at " + System.DateTime.Now);
			} else {
				Debug.LogWarning("Got NON EMPTY GAME at " + System.DateTime.Now);
			}
			string sLocalUpdate;
			if (laneScoreCard != null) {
				sLocalUpdate = JsonWriter.Serialize(laneScoreCard);
			} else {
				sLocalUpdate = string.Empty;
			}
			bool bPositionFromNetwork = false;
			bool bMayHaveToInitiateAvatarBallState = false;
			// skip superfluous updates (local)
			if (sLocalUpdate != sGameData) {
				// no local record
				if (laneScoreCard == null) {
					// the goofus that came on too late to the room will try to
					// set the pins too!
					bMayHaveToInitiateAvatarBallState = true;
					// With no local card the incoming one is taken without checks. The lane is
					// activated only if the local player is named in it, and the networked flag
					// and pin layout change only if the animator was not yet networked.
					laneScoreCard = newScoreCard;
					// if we are net, we must acknowledge the game
					if (laneScoreCard.FirstPlayer == Hotspot.SurrealPlayerName ||
					    laneScoreCard.SecondPlayer == Hotspot.SurrealPlayerName) {
						if (baa != null) {
							baa.SetPlayersFromScoreCard (laneScoreCard);
						}
						if (baa != null) {
							baa.ActivateLane (laneScoreCard.BumpersChoice, true);
						}
					}
					Debug.LogWarning ("Initialized local lane info with " + sGameData + " local info was " + sLocalUpdate + " at " + System.DateTime.Now);
					// the post-game record
					if (animator != null && animator.GetBool ("networked") == false) {
						animator.SetBool ("networked", true);
						bGameInProgress = true;
						bPositionFromNetwork = true;
					}
				} else {
					// promote or downgrade network gamename
					if (newScoreCard.Lane == laneScoreCard.Lane) {
						if (laneScoreCard.bowlingScores.Count == newScoreCard.bowlingScores.Count) {
							if (newScoreCard.UpdatedBy != Hotspot.SurrealPlayerName) {
								Debug.LogWarning("Attempting to update local lane info with " + sGameData + " local info was " + sLocalUpdate);
								// Acceptance rules: a higher RematchCounter always wins. Otherwise
								// the card needs a higher sequence number, a TimeUpdated that is
								// not older, and real progress. For example, local sequence 5 with
								// 3 rolls and incoming sequence 6 with 4 rolls for the same player
								// is accepted; 6 with 3 rolls is rejected.
								bool bProceedWithUpdate = (newScoreCard.RematchCounter > laneScoreCard.RematchCounter);
								if (!bProceedWithUpdate) {
									bProceedWithUpdate = (newScoreCard.UpdateSequenceNumber > laneScoreCard.UpdateSequenceNumber) && 
										(newScoreCard.TimeUpdated >= laneScoreCard.TimeUpdated);
									if (bProceedWithUpdate) {
										int iOldCurrentFrame = laneScoreCard.bowlingScores[laneScoreCard.CurrentPlayer].iCurrentFrame;
										int iOldRollCount = laneScoreCard.bowlingScores[laneScoreCard.CurrentPlayer].rolls.Count;
										int iNewCurrentFrame = newScoreCard.bowlingScores[newScoreCard.CurrentPlayer].iCurrentFrame;
										int iNewRollCount = newScoreCard.bowlingScores[newScoreCard.CurrentPlayer].rolls.Count;
										// if a ball is coming off the machine, there may be discrepancy between the
										// current players, ignore that case for now to make this more exact
										if (laneScoreCard.CurrentPlayer == newScoreCard.CurrentPlayer) {
											bProceedWithUpdate = iNewRollCount > iOldRollCount;
										} else {
											// When the current player differs, progress is judged
											// by frame number instead of roll count.
											bProceedWithUpdate = iNewCurrentFrame > iOldCurrentFrame;
										}
									}
								}
								if (bProceedWithUpdate) {
									// Clearing bBallWasRolled stops a later EndSweepFallenPins
									// from adding a local roll on top of the adopted card.
									bBallWasRolled = false;
									laneScoreCard = newScoreCard;
									Debug.LogWarning("Updated local lane info with " + sGameData + " local info was " + sLocalUpdate);
									bPositionFromNetwork = true;
								}
							} else {
								Debug.LogWarning(Hotspot.SurrealPlayerName + " is ignoring his own update of " + sGameData + " at " + System.DateTime.Now);
							}
						} else {
							// A different number of players, such as a one-player card met by a
							// two-player one, replaces the local card without the sequence checks.
							Debug.LogWarning("we got unusual update, maybe switch to multiplayer at " + System.DateTime.Now);
							bBallWasRolled = false;
							laneScoreCard = newScoreCard;
							bPositionFromNetwork = true;
						}
					}
				}
				if (bPositionFromNetwork) {
					PositionPinsAndBallFromNetwork (bMayHaveToInitiateAvatarBallState);
				}
			} else {
				Debug.LogWarning("Discarded superfluous update ! " + sGameData);
			}
		}
	}

	/// <summary>
	/// Requires laneScoreCard to be set. It stamps the author, bumps UpdateSequenceNumber and sets
	/// TimeUpdated; these are the values EmulateGame compares on the receiving clients. The JSON is
	/// written under this lane's key only.
	/// </summary>
	public void UpdateScoreCardForNetwork()
	{
		Debug.LogWarning ("should be saving record for " + Hotspot.SurrealPlayerName + " at " + System.DateTime.Now);
		laneScoreCard.UpdatedBy = Hotspot.SurrealPlayerName;
		laneScoreCard.UpdateSequenceNumber++;
		laneScoreCard.ballState = MyBall.GetComponent<BowlingBallController> ().ballState;
		// Aiming states are stored as InHands, so receivers never load a ball caught mid-aim.
		if (laneScoreCard.ballState == BowlingBallController.BowlingBallState.BeingAimed ||
		    laneScoreCard.ballState == BowlingBallController.BowlingBallState.StartAiming) {
			laneScoreCard.ballState = BowlingBallController.BowlingBallState.InHands;
		}
		laneScoreCard.TimeUpdated = PhotonNetwork.time;
		string sJson = JsonWriter.Serialize (laneScoreCard);
		ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable ();
		if (PhotonNetwork.room != null) {
			string skey = PhotonNetwork.room.name + "." + this.name;
			ht [skey] = sJson;
			Debug.LogWarning ("At " + System.DateTime.Now + " saving state to network " + sJson);
			Hotspot.SetCustomRoomProperties (ht);
		} else {
			Debug.LogWarning ("Did not write record to network, no room!");
		}
	}

	/// <summary>
	/// Needs both players non-null, since goSecondPlayer.name is read. The new card keeps the old
	/// RematchCounter plus one, so other clients accept it whatever its sequence number is.
	/// </summary>
	public void RestartGame(GameObject goFirstPlayer, GameObject goSecondPlayer)
    {
        iCurrentFramePosition = 0;
        iCurrentFrame = 0;
        iDroppedPinsDuringRoll = 0;
		iDroppedPinsDuringFrame = 0;
        bBallWasRolled = false;
		int iRematchCounter = 0;
		if (laneScoreCard != null) {
			iRematchCounter = laneScoreCard.RematchCounter;
		}
        // The lane name stored in the card is the name of MyLane's parent.
        laneScoreCard = new BowlingScoreCard(this.MyLane.parent.name,goFirstPlayer.name,goSecondPlayer.name);
		// the restart button starts a new game, a unique set of frames and scores
		laneScoreCard.RematchCounter = iRematchCounter+1;
        BowlingAlleyActivator baa = MyLane.gameObject.GetComponent<BowlingAlleyActivator>();
        baa.goCurrentPlayer = goFirstPlayer;
        baa.goFirstPlayer = goFirstPlayer;
        baa.goSecondPlayer = goSecondPlayer;
        if (!baa.bLaneActivated) {
            baa.ActivateLane(laneScoreCard.BumpersChoice,true);
        }
		foreach (Transform pinT in PinGroup) {
			pinT.gameObject.GetComponent<BowlingPinController>().ResetPin();
		}
		baa.NotifyPlayerGameIsMultiplayer(goSecondPlayer.name);
		Debug.LogWarning(Hotspot.SurrealPlayerName + " about to update network game state in RESTART at " + System.DateTime.Now);
        // Publishing comes after the new card is built and the pins are reset; the "setpins"
        // trigger then restarts the animation on all clients.
        UpdateScoreCardForNetwork();
        Hotspot.Router.RPC("SetTrigger", 
                           PhotonTargets.All,
                           GetPath(transform),"setpins");
    }

    /// <summary>
    /// Allows a null second player, which gives an empty second name. The local client sets
    /// bGameInProgress directly, while the other clients get the "networked" bool and set it in
    /// Update.
    /// </summary>
    public void StartGame(GameObject goFirstPlayer, GameObject goSecondPlayer)
    {
		goBallPlayer = goFirstPlayer;
		bGameInProgress = true;
		string sFirstPlayer = goFirstPlayer.name;
		string sSecondPlayer = string.Empty;
		if (goSecondPlayer != null) {
			sSecondPlayer = goSecondPlayer.name;
		}
		BowlingAlleyActivator baa = MyLane.gameObject.GetComponent<BowlingAlleyActivator>();
        baa.goCurrentPlayer = goFirstPlayer;
        baa.goFirstPlayer = goFirstPlayer;
        baa.goSecondPlayer = goSecondPlayer;
		laneScoreCard = new BowlingScoreCard(this.MyLane.parent.name,sFirstPlayer,sSecondPlayer);
		iCurrentFramePosition = 0;
		iCurrentFrame = 0;
		iDroppedPinsDuringRoll = 0;
		iDroppedPinsDuringFrame = 0;
		Debug.LogWarning(Hotspot.SurrealPlayerName + " about to update network game state in START at " + System.DateTime.Now);
		UpdateScoreCardForNetwork();
		Hotspot.Router.RPC("SetBoolean",PhotonTargets.Others,GetPath(transform), "networked",true);
		Hotspot.Router.RPC("SetTrigger",PhotonTargets.All,GetPath(transform),"setpins");
    }

	/// <summary>
	/// When the alley has no current player avatar, or a game is starting, the avatar is looked up
	/// by name under "/Avatars/" and assigned before BowlingAlleyActivator positions it.
	/// </summary>
	public void PositionForBallMachine(string PlayerName,
	                                  bool bPickup,
	                                  bool bTurnSwitch, 
	                                  bool bStartingGame,
	                                  bool bEndingGame)
	{
		if (MyLane != null) {
			BowlingAlleyActivator baa = MyLane.gameObject.GetComponent<BowlingAlleyActivator>();
			if (baa.CurrentPlayerSunavi () == null || bStartingGame) {
				goBallPlayer = GameObject.Find("/Avatars/"+PlayerName);
				if (goBallPlayer != null) {
					// current player is supposed to be set remotely! But we have to do a workaround
					baa.goCurrentPlayer = goBallPlayer;
					Debug.LogWarning("Current player in alley was null??? had to retrieve it, was "+ baa.goCurrentPlayer.name);
				} else {
					Debug.LogWarning("couldn't get current player to position???");
				}
			}
			baa.PositionForBallMachine(bPickup,bTurnSwitch,bStartingGame,bEndingGame);
		}		
	}
	
	/// <summary>
	/// Acts on changes of the "ball" bool: when it turns true the pins become physical once, and
	/// when it turns false they become kinematic once. On steady false steps during
	/// StartSweepFallenPins, active pins at or behind the sweeper's z move forward by 0.1 each
	/// step. For example, a pin at 1.95 with the sweeper at 2.0 goes to 2.05.
	/// </summary>
	void FixedUpdate() {
		if (animator) {
			if (animator.GetBool("ball")) {
				if (!bPinsSet) {
					bPinsSet = true;
					if (PinGroup != null) {
						Debug.LogWarning("setting pins to Physical at " + System.DateTime.Now);
						foreach (Transform trPin in PinGroup) {
							trPin.gameObject.GetComponent<BowlingPinController>().SetKinematic(false);
						}
					}
				}
			} else {
				if (bPinsSet) {
					bPinsSet=false;
					if (PinGroup != null) {
						Debug.LogWarning("setting pins to NON-physical at " + System.DateTime.Now);
						foreach (Transform trPin in PinGroup) {
							trPin.gameObject.GetComponent<BowlingPinController>().SetKinematic(true);
						}
					}
				}
				else {
					switch (currentPinSetterCommand) {
					case PinSetterCommand.StartSweepFallenPins:
						foreach (Transform trPin in PinGroup) {
							if (trPin.gameObject.activeSelf == true) {
								if (trPin.position.z <= MySweeper.position.z) {
									trPin.position = new Vector3(trPin.position.x,
									                             trPin.position.y,
									                             trPin.position.z + 0.1f);
								}
							}
						}
                        break;
					default:
						break;
					}
				}
			}			
		}
	}

	/// <summary>
	/// Every key starting with the room name and ending with this object's name starts its own
	/// EmulateGame coroutine, so several lanes can share one room.
	/// </summary>
	private void OnRoomPropertiesChanged()
	{
		ExitGames.Client.Photon.Hashtable oldProps = PhotonNetwork.room.customProperties;
		foreach (string key in oldProps.Keys)
		{
			// account for multiple lanes
			if (key.StartsWith(PhotonNetwork.room.name) && key.EndsWith(transform.name)) {
				string json = (string) oldProps[key];
				Debug.LogWarning("processing LANE " + key + " with json " + json + " at " + System.DateTime.Now);
				StartCoroutine(EmulateGame(json));
			}
		}
	}

	/// <summary>
	/// Processes the pins in pin group by executing the action they were told
	/// </summary>
	/// <returns>list of pins we dropped</returns>
	private List<int> ProcessPinsInPinGroup(PinSetterCommand pinSetterCommand)
	{
		List<int> slKnockedPins = new List<int>();
		foreach (Transform trPin in PinGroup) {
			float fAngle = Vector3.Angle(new Vector3(0,0,-1),trPin.forward); // 0 degrees when standing
			bool bPinDropped = trPin.gameObject.GetComponent<BowlingPinController>().PinDropped();
			switch (pinSetterCommand) {
			case PinSetterCommand.LiftStandingPins:
				if (!bPinDropped || !bGameInProgress) {
					trPin.gameObject.SetActive(false);
				}
				break;
			case PinSetterCommand.SetStandingPins:
				iDroppedPinsDuringRoll = 0;
				if (bGameInProgress && laneScoreCard != null) {
					if (!laneScoreCard.IsGameComplete()) {
						if (!bPinDropped) {
							Debug.LogWarning(laneScoreCard.Lane + " Resetting pin " + trPin.name + " because it is NOT DROPPED " + System.DateTime.Now);
							trPin.gameObject.GetComponent<BowlingPinController>().ResetPin();
							if (!trPin.gameObject.GetComponent<Renderer>().enabled) {
								trPin.gameObject.GetComponent<Renderer>().enabled = true;
							}
							trPin.gameObject.SetActive(true);
						} else {
							if (laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].IsFrameComplete () || 
							    laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count == 0 ||
							    iDroppedPinsDuringFrame == 10 ||
							    laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].IsFrameSpecial ()) {
								Debug.LogWarning (laneScoreCard.Lane + " Resetting pin " + trPin.name + " because FRAME POSITION and DROPPED PINS " + 
							    	iCurrentFramePosition + 
							    	"," + iDroppedPinsDuringFrame + 
						    		" for " +
									laneScoreCard.CurrentPlayer + " DEMAND IT " + System.DateTime.Now);
								trPin.gameObject.GetComponent<BowlingPinController>().ResetPin();
								if (!trPin.gameObject.GetComponent<Renderer>().enabled) {
									trPin.gameObject.GetComponent<Renderer>().enabled = true;
								}
								trPin.gameObject.SetActive(true);
							}
						}
					}
				}
				break;
			case PinSetterCommand.EndSweepFallenPins:
				if (bGameInProgress && bPinDropped && trPin.gameObject.activeSelf) {
					trPin.gameObject.SetActive(false);
					iDroppedPinsDuringRoll++;
					iDroppedPinsDuringFrame++;
					string[] pinname = trPin.name.Split('_');
					// The index is taken from the last underscore-separated part of the name, so
					// "Pin_7" yields 7.
					int iPinIndex = System.Convert.ToInt32(pinname[pinname.Length - 1]);
					slKnockedPins.Add(iPinIndex);
				}
				break;
			default:
				break;
			}
		}
		return slKnockedPins;
	}
	
	/// <summary>
	/// Ons the handle pins, called by the animation clip itself! (OnEvent Message). First we gotta
	/// create the scorecard and then as the pins lift we update the first player to bowl with the number of knocked pins
	/// </summary>
	/// <param name="iMode">I mode.</param>
	private void OnHandlePins(int iMode) {
		List<int> slKnockedPins = new List<int>();
		// During a game with no card yet, such as before a network card arrives, the event is
		// ignored.
		if (laneScoreCard == null && bGameInProgress) {
			return;
		}
		BowlingAlleyActivator baa = MyLane.gameObject.GetComponent<BowlingAlleyActivator>();
		if (bGameInProgress) {
			// Frame and position are reloaded from the card on every event, so local counters
			// follow any adopted network card.
			iCurrentFrame = laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].iCurrentFrame;
			if (laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count == 0) {
				iCurrentFramePosition = 0;
			} else {
				iCurrentFramePosition = laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls [laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count - 1].iFramePosition;
			}
		}
		PinSetterCommand pinSetterCommand = PinSetterCommand.NoSetterAction;
		// Modes outside 1 to 4 leave the command as NoSetterAction and keep
		// currentPinSetterCommand unchanged.
		if (iMode > 0 && iMode <= 4) {
			pinSetterCommand = (PinSetterCommand)iMode;
			currentPinSetterCommand = (PinSetterCommand)iMode;
		}
		if (PinGroup != null && pinSetterCommand != PinSetterCommand.NoSetterAction) {
			slKnockedPins = ProcessPinsInPinGroup(pinSetterCommand);
			// ------------------------- LiftStandingPins -----------------------------------------
			if (pinSetterCommand == PinSetterCommand.LiftStandingPins) {
				// A true "ball" at lift time means a ball was thrown; clearing it makes
				// FixedUpdate return the pins to kinematic.
				if (animator != null && animator.GetBool ("ball")) {
					bBallWasRolled = true;
					animator.SetBool ("ball", false);
				}
				if (MyBall != null && bGameInProgress) {
					BowlingBallController.BowlingBallState ballState = MyBall.GetComponent<BowlingBallController>().ballState;
					// A ball that is not held or aimed is marked ComingBack, so the
					// SetStandingPins branch below will accept it.
					if (ballState != BowlingBallController.BowlingBallState.InHands &&
					   ballState != BowlingBallController.BowlingBallState.BeingAimed &&
					   ballState != BowlingBallController.BowlingBallState.StartAiming) {
						MyBall.GetComponent<BowlingBallController>().ballState = BowlingBallController.BowlingBallState.ComingBack;
					}
				}
			}
			// ------------------------- SetStandingPins -----------------------------------------
			if (bGameInProgress && laneScoreCard != null && !laneScoreCard.IsGameComplete() &&
			    pinSetterCommand == PinSetterCommand.SetStandingPins) {
				if (MyBall != null) {
					BowlingBallController bcState = MyBall.GetComponent<BowlingBallController>();
					// Only a ball that is Rolling or ComingBack is taken in, so a repeated
					// SetStandingPins event does not re-run the turn logic.
					if (bcState.ballState == BowlingBallController.BowlingBallState.Rolling || (bcState.ballState == BowlingBallController.BowlingBallState.ComingBack)) {
						MyBall.gameObject.GetComponent<Renderer>().enabled = false;
						MyBall.GetComponent<Rigidbody>().isKinematic = true;
						bcState.ballState = BowlingBallController.BowlingBallState.InMachine;						
						bBallWasRolled = false;
						if (bGameInProgress) {
							bool bGameIsFinished = true;
							// The game counts as finished only when every player's score reports
							// complete.
							foreach (BowlingScoreCard.BowlingScore bowlingScore in laneScoreCard.bowlingScores.Values) {
								if (!bowlingScore.IsGameComplete()) {
									bGameIsFinished = false;
									break;
								}
							}
							bool bTurnSwitch = false;
							if (!bGameIsFinished) {
								string sPrevious = laneScoreCard.CurrentPlayer;
								string sNext = laneScoreCard.CurrentPlayer;
								// The current player's avatar is picked by name; without a known
								// first avatar, both avatars are taken from the card.
								if (baa.goFirstPlayer != null)  {
									if (baa.goFirstPlayer.name == sNext) {
										baa.goCurrentPlayer = baa.goFirstPlayer;
									} else {
										baa.goCurrentPlayer = baa.goSecondPlayer;
									}
								} else {
									baa.SetPlayersFromScoreCard(laneScoreCard);
								}
								// show this, means that the frame/game is not over
								if (!laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].IsFrameComplete ()) {
									baa.bFinalScoreShown = false;
								}
								// The turn passes only at a completed frame in a two-player game.
								// The first player hands over once not behind the second. The
								// second hands back once the frames are equal. Frames are counted
								// by replaying the rolls: iCurrentFrame moves on at a strike but
								// only at the next ball after an open frame or a spare.
								if (laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].IsFrameComplete () && laneScoreCard.bowlingScores.Count > 1) {
									if (laneScoreCard.CurrentPlayer == laneScoreCard.FirstPlayer &&
									   laneScoreCard.bowlingScores[laneScoreCard.CurrentPlayer].PlayingFrame(BowlingScoreCard.MAX_FRAMES * BowlingScoreCard.MAX_ROLLS + 1) >= 
									   laneScoreCard.bowlingScores[laneScoreCard.SecondPlayer].PlayingFrame(BowlingScoreCard.MAX_FRAMES * BowlingScoreCard.MAX_ROLLS + 1)) {
										bTurnSwitch = true;
										sNext = laneScoreCard.SecondPlayer;
										baa.goCurrentPlayer = baa.goSecondPlayer;
										sPrevious = laneScoreCard.FirstPlayer;;
									} else if (laneScoreCard.CurrentPlayer == laneScoreCard.SecondPlayer &&
									           laneScoreCard.bowlingScores[laneScoreCard.CurrentPlayer].PlayingFrame(BowlingScoreCard.MAX_FRAMES * BowlingScoreCard.MAX_ROLLS + 1) ==
									           laneScoreCard.bowlingScores[laneScoreCard.FirstPlayer].PlayingFrame(BowlingScoreCard.MAX_FRAMES * BowlingScoreCard.MAX_ROLLS + 1)) {
										bTurnSwitch = true;
										sNext = laneScoreCard.FirstPlayer;
										baa.goCurrentPlayer = baa.goFirstPlayer;
										sPrevious = laneScoreCard.SecondPlayer;
									}
									Debug.LogWarning("end of frame "+ iCurrentFrame + " for " + laneScoreCard.CurrentPlayer + " at " + System.DateTime.Now);
									if (Hotspot.SurrealPlayerName == sPrevious) {
										baa.WalkWaitingPlayerToSeat(sPrevious,sNext);
									}
								}
								Debug.LogWarning("Updated player was " + laneScoreCard.CurrentPlayer + " Positioning current player " + sNext + " at " + System.DateTime.Now);
								// Read before CurrentPlayer changes, so it reflects the player who
								// just bowled having no rolls.
								bool bStartingGameOrFrame = laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count == 0;
								laneScoreCard.CurrentPlayer = sNext;
								PositionForBallMachine(sNext,true,bTurnSwitch,bStartingGameOrFrame,false);
								laneScoreCard.CurrentPlayer = sNext;
							}
							bool bMuhTurn = false;
							// After a turn switch the client of the player who just finished
							// publishes; otherwise the client of the current player does. The
							// write thus comes from the client whose player threw the last ball.
							if (bTurnSwitch) { 
								bMuhTurn = Hotspot.SurrealPlayerName != laneScoreCard.CurrentPlayer;
							} else {
								bMuhTurn = Hotspot.SurrealPlayerName == laneScoreCard.CurrentPlayer;
							}
							if (bMuhTurn && baa.bLaneActivated && !baa.bFinalScoreShown ) {
								UpdateScoreCardForNetwork();
							} else {
								Debug.LogWarning(Hotspot.SurrealPlayerName + " is not saving scorecard at " + System.DateTime.Now);
							}
						}
						// The frame's pin count resets after the second ball or a full rack. For
						// example, position 1 gives (1+1)%2 = 0, so it resets, while position 0
						// keeps its count unless all ten fell.
						if ((iCurrentFramePosition+1) % 2 == 0 || iDroppedPinsDuringFrame == 10) {
							iDroppedPinsDuringFrame = 0;
						}
					}
				}
			}
			// ------------------------- EndSweepFallenPins -----------------------------------------
			if (bGameInProgress) {
				if (pinSetterCommand == PinSetterCommand.EndSweepFallenPins) {
					BowlingBallController bcState = MyBall.GetComponent<BowlingBallController> ();
					if (bBallWasRolled) {
						// A roll is recorded only for a thrown ball, using the frame position
						// loaded at the start of this event and the indices swept in this pass.
						BowlingScoreCard.Roll newRoll = new BowlingScoreCard.Roll (iCurrentFramePosition);
						newRoll.iKnockedPins = slKnockedPins;
						if (iDroppedPinsDuringRoll == 10) {
							Debug.LogWarning ("got them");
						}
						laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].AddRoll (newRoll);
						if (iDroppedPinsDuringFrame == 10) {
							// Frames are counted from 0, so only frames 0 to 8 advance after a
							// full rack; for example a strike in frame index 2 moves iCurrentFrame
							// to 3, while the last frame keeps its index for bonus balls.
							if (iCurrentFrame < 9) {
								iCurrentFramePosition = laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls [laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count - 1].iFramePosition;
								iCurrentFrame++;
							} else {
								// this is a calculated position granted!
								iCurrentFramePosition = laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls [laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count - 1].iFramePosition;
							}
						} else if (iDroppedPinsDuringRoll < 10) {
							iCurrentFramePosition = laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls [laneScoreCard.bowlingScores [laneScoreCard.CurrentPlayer].rolls.Count - 1].iFramePosition;
						}
					}
					// bFinalScoreShown makes the final score appear only once per game, even
					// though EndSweepFallenPins comes on every cycle.
					if (laneScoreCard.IsGameComplete() && baa.bLaneActivated && !baa.bFinalScoreShown) {
						baa.bFinalScoreShown = true;
						bBallWasRolled = false;
						Debug.LogWarning("our " + laneScoreCard.GameName + "  game is over at " + System.DateTime.Now);
						if (bsd != null) {
							bsd.ShowFinalScore (laneScoreCard, string.Empty);
						}
					}
					Debug.LogWarning("Frame:" + (iCurrentFrame+1) + " Total:" + iDroppedPinsDuringFrame + " Roll:" + iCurrentFramePosition + " Dropped Pins:" + iDroppedPinsDuringRoll);
				}
				// hide the action display when the pins are set at the start of a frame
				if (pinSetterCommand == PinSetterCommand.SetStandingPins &&
				    iCurrentFramePosition == 0 && 
				    MyActionDisplay != null && 
				    MyActionDisplay.gameObject.activeSelf == true) {
					MyActionDisplay.gameObject.SetActive(false);
				}
			}		
		}
	}
}

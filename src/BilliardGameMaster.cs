/*
 * Keeps the authoritative state of every billiard table on the master client and publishes each
 * change to the Photon room's custom properties. LoadRoomData starts all tables fresh, while
 * OnThisClientHasBecomeMaster rebuilds them from the JSON already stored in the room. Either call
 * must come before client operations, game creation or Update, because all of them read
 * tableGameStates. Client requests go through OnBilliardClientOp, which dispatches to the table's
 * state and saves that table only when the operation reports success. Shot and white-ball messages
 * carry a step number, and a message whose step differs from the table's current step is rejected.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BilliardGameMaster : BilliardHallCleanUpHelper.CleanupActions {

	/// <summary>
	/// Matches GetGameStates, which hands the live table array to the clean-up helper.
	/// </summary>
	public delegate BilliardGameState[] GetGameStatesDelegate();

	/// <summary>
	/// Matches OnGameOver; ApplyShot and the state's timeout and resignation paths receive it so
	/// they can report finished games.
	/// </summary>
	public delegate void OnGameOverDelegate(BilliardsGameResults results);

	// ================================[FIELDS]======================================

	private BilliardGameState[] tableGameStates;
	/// <summary>
	/// Created together with the table states in LoadRoomData or OnThisClientHasBecomeMaster. It
	/// stays null before then, so Update does nothing until one of those has run.
	/// </summary>
	private BilliardHallCleanUpHelper billiardHallCleaner;
	private GameBoss gameBoss;

	/// <summary>
	/// Rises by one on each published save and is sent under "billiardcount". Starting at -1 makes
	/// the first published value 0.
	/// </summary>
	public int iCurrentUpdateCounter = -1;

	// ================================[EVENTS]======================================

	public event System.Action<int, BilliardGameState> onGameStateWasUpdated;

	// ===========================[PUBLIC METHODS]===================================
	public BilliardGameMaster(GameBoss gameBoss) {
		// Only stores the boss. tableGameStates stays null until LoadRoomData or
		// OnThisClientHasBecomeMaster fills it.
		this.gameBoss = gameBoss;
	}

	// ===============[BilliardCleanUpHelper.CleanupActions implementation]==========
	void BilliardHallCleanUpHelper.CleanupActions.ResetTable(int tableIndex) {
		// Resets and always publishes the table, whatever state it was in before.
		this.tableGameStates[tableIndex].Reset();
		this.SaveGameStateToRoomProperties(tableIndex, true);
	}

	void BilliardHallCleanUpHelper.CleanupActions.TimeoutPlayer(int tableIndex, string nickname) {
		// Goes through the normal client-operation path, so the table is saved only if the timeout
		// is accepted by the game state.
		OnBilliardClientOp(nickname, tableIndex, BilliardClientOperation.endTurnForTimeout, null);
	}
	void BilliardHallCleanUpHelper.CleanupActions.RejectRematch(int tableIndex, string nickname) {
		// Also routed through OnBilliardClientOp, which saves the table only when the rejection
		// succeeds.
		this.OnBilliardClientOp(nickname, tableIndex, BilliardClientOperation.rejectRematch, null);
	}


	public void LoadRoomData() {
		// One fresh state per table, indexed by table number from 0 to NUM_BILLIARD_TABLES - 1.
		BilliardGameState[] gameStates = new BilliardGameState[BilliardHallConstants.NUM_BILLIARD_TABLES];
		for (int i = 0; i < gameStates.Length; i++) {
			gameStates[i] = new BilliardGameState();
		}

		// The helper gets a delegate rather than the array. Each call therefore reads whatever
		// tableGameStates holds at that moment, even though the field is assigned on the next
		// lines.
		billiardHallCleaner = new BilliardHallCleanUpHelper(gameBoss, GetGameStates, this);

		this.tableGameStates = gameStates;
		for (int i = 0; i < this.tableGameStates.Length; i++) {
			// Publishes every table without the persistent flag, so the room starts with one key
			// per table.
			this.SaveGameStateToRoomProperties(i, false);
		}
	}

	private BilliardGameState[] GetGameStates() {
		return tableGameStates;
	}

	private void OnRoomDataDownloadError(string errorMessage) {
		GuiAlert.Show("OnRoomDataDownloadError.error=" + errorMessage);
	}

	public void OnThisClientHasBecomeMaster() {
		L.i("OnThisClientHasBecomeMaster. Booting up billiardGameMaster here.");
		// Replaces any local table states with what the previous master left in the room
		// properties.
		tableGameStates = LoadGameStatesFromProperties();
		billiardHallCleaner = new BilliardHallCleanUpHelper(gameBoss, GetGameStates, this);
	}

	private BilliardGameState[] LoadGameStatesFromProperties() {
		int numTables = BilliardHallConstants.NUM_BILLIARD_TABLES;

		BilliardGameState[] gameStates = new BilliardGameState[numTables];
		ExitGames.Client.Photon.Hashtable prop = PhotonNetwork.room.customProperties;
		for (int i = 0; i < numTables; i++) {
			string tableKey = BilliardHallConstants.GetKeyForBilliardTable(i);
			// A missing key, or a value that is not a string, reaches FromJson as null through the
			// "as" cast.
			BilliardGameState gameState = BilliardGameState.FromJson(prop[tableKey] as string);
			if (gameState != null) {
				// Only parsed states are stored. A table whose JSON yields null stays null, and
				// OnBilliardClientOp then ignores requests for it.
				gameStates[i] = new BilliardGameState(gameState);
			}
		}
		return gameStates;
	}

	public void OnBilliardClientOp(string nicknameOfSender, int tableIndex, BilliardClientOperation operation, string stringParameter = null) {

		// Stays false for unknown operations, which leaves the table unsaved.
		bool response = false;
		L.i("BGM: OnBilliardClientOp: sender=@ , tableIndex=@ , op=@, stringParameter=@", nicknameOfSender, tableIndex, operation, stringParameter);

		// An index outside the array throws IndexOutOfRangeException before any check runs.
		var gameState = tableGameStates[tableIndex];
		// This game state must exist, or else the client should not have been in the billiards
		// hall.
		if (gameState == null) {
			return;
		}
		switch (operation) {

		case BilliardClientOperation.tryToJoinGame:
			response = gameState.TryToJoinGame(nicknameOfSender);
			break;

		case BilliardClientOperation.cancelJoinRequest:
			response = gameState.CancelJoinRequest(nicknameOfSender);
			break;

		case BilliardClientOperation.requestRematch:
			response = gameState.RequestRematch(nicknameOfSender);
			break;

		case BilliardClientOperation.rejectRematch:
			response = gameState.RejectRematch(nicknameOfSender);
			break;

		case BilliardClientOperation.acceptOpponent:
			response = gameState.AcceptOpponent(nicknameOfSender, stringParameter);
			break;

		case BilliardClientOperation.rejectOpponent:
			response = gameState.RejectOpponent(nicknameOfSender, stringParameter);
			break;

		case BilliardClientOperation.endSinglePlayerGame:
			response = gameState.EndSinglePlayerGame(nicknameOfSender);
			break;

		case BilliardClientOperation.endTurnForTimeout:
			// OnGameOver is passed in so that a timeout which ends the game also uploads results.
			response = gameState.EndTurnBecauseOfTimeout(nicknameOfSender, OnGameOver);
			break;

		case BilliardClientOperation.whiteballPlacement:
			// Fails without changing anything when the placement was made for an older step.
			response = PlaceWhiteball(gameState, stringParameter);
			break;

		case BilliardClientOperation.resign:
			response = gameState.EndGameBecauseOfResignation(nicknameOfSender, OnGameOver);
			break;

		case BilliardClientOperation.applyShot:
			// Returns false for an undecodable shot or a stale step, and the table is then not
			// republished.
			response = ApplyShot(gameState, stringParameter, OnGameOver);
			break;

		default:
			L.i("Nothing done for op=[@]", operation);
			break;
		}

		L.i("BGM: op=@ success=@", operation, response);
		if (operation == BilliardClientOperation.applyShot) {
			L.i("sending APPLYSHOT to clients");
		}
		if (response) {
			// Only successful operations write the table back, so rejected requests cause no room
			// update.
			SaveGameStateToRoomProperties(tableIndex, true);
		}
	}


	private bool PlaceWhiteball(BilliardGameState gameState, string stringParameter) {
		var whiteballPlacement = BilliardsWhiteballPlacement.Decode(stringParameter);

		// Rejects stale placements. For example, a message built at step 5 is refused once the
		// table is at step 6.
		if (whiteballPlacement.fromStep != gameState.step) {
			L.i("Invalid step count place whiteball: message has #@, gameState has #@", whiteballPlacement.fromStep, gameState.step);
			return false;
		}

		gameState.RepositionWhiteball(whiteballPlacement.localPosition);
		return true;
	}


	/// <summary>
	/// Called when a game is over: finishes a three-ball challenge or uploads the players' scores.
	/// </summary>
	/// <param name="results">Results details.</param>
	public void OnGameOver(BilliardsGameResults results) {
		L.i("================[OnGameOver]========================");
		// The challenge branch takes priority. If a challenge is present but a shot count is
		// missing, nothing is uploaded and playerScores is not consulted.
		if (results.threeballChallenge != null) {
			var challenge = results.threeballChallenge;
			if (challenge.challengerShotCount.HasValue && challenge.inviteeShotCount.HasValue) {
				ThreeballFacebookChallenges.FinishChallenge(challenge.challengerId, challenge.inviteeId, challenge.challengerShotCount.Value, challenge.inviteeShotCount.Value);


				List<Scores.Score> scores = new List<Scores.Score>();
				// The helper fills scores as a side effect, so it must run before the upload
				// below.
				var message = BuildThreeballChallengeChatMessage(challenge, scores);

				L.i("Before hotspot.");
				// The result text goes to the challenger's id only.
				Hotspot.SendChatMessage(challenge.challengerId, message);
				L.i("Master.OnGameOver " + JsonWriter.Serialize(scores));
				Scores.UploadScore(Scores.Game.billiards, Scores.Category.threeball, scores);
				L.i("Done");
			}
		} else if (results.playerScores != null) {
			Scores.Category category = GetScoresCategoryFromBilliardsGameType(results);
			// Non-challenge games upload the score list supplied by the game state, under the
			// category chosen by game type.
			Scores.UploadScore(Scores.Game.billiards, category, results.playerScores);
		}
	}

	// Shot counts may be null : default to draw.
	private string BuildThreeballChallengeChatMessage(ThreeballChallenge challenge, List<Scores.Score> scores) {
		string message = "";
		// Fewer shots wins. For challenger 4 and invitee 6, the challenger gets Wins, the invitee
		// gets Losses, and the text reads "(4:6) => You won!".
		if (challenge.challengerShotCount != null && challenge.inviteeShotCount != null && challenge.challengerShotCount < challenge.inviteeShotCount) {
			scores.Add(new Scores.Score(challenge.challengerId, Scores.ScoreType.Wins));
			scores.Add(new Scores.Score(challenge.inviteeId, Scores.ScoreType.Losses));
			message = SuiteExtensions.F("Challenge Results: YOU : {0} >> ({1}:{2}) => You won!", challenge.inviteeId, challenge.challengerShotCount, challenge.inviteeShotCount);
		} else if (challenge.challengerShotCount != null && challenge.inviteeShotCount != null && challenge.challengerShotCount > challenge.inviteeShotCount) {
			scores.Add(new Scores.Score(challenge.challengerId, Scores.ScoreType.Losses));
			scores.Add(new Scores.Score(challenge.inviteeId, Scores.ScoreType.Wins));
			message = SuiteExtensions.F("Challenge Results: YOU : {0} >> ({1}:{2}) => You lost!", challenge.inviteeId, challenge.challengerShotCount, challenge.inviteeShotCount);
		} else {
			// Equal counts, or either count null, record a draw for both players.
			scores.Add(new Scores.Score(challenge.challengerId, Scores.ScoreType.Draws));
			scores.Add(new Scores.Score(challenge.inviteeId, Scores.ScoreType.Draws));
			message = SuiteExtensions.F("Challenge Results:\n\n YOU : {0} >> ({1}:{2}) => Game tied!", challenge.inviteeId, challenge.challengerShotCount, challenge.inviteeShotCount);
		}

		return message;
	}

	private static Scores.Category GetScoresCategoryFromBilliardsGameType(BilliardsGameResults results) {
		// Every game type other than eightball is filed under threeball.
		return results.gameType == BilliardGameState.GameType.eightball ? Scores.Category.eightball : Scores.Category.threeball;
	}

	/// <summary>
	/// Applies the shot.
	/// </summary>
	/// <returns><c>true</c>, if shot was applied, <c>false</c> otherwise.</returns>
	/// <param name="gameState">Game state of the table.</param>
	/// <param name="stringParameter">String parameter.</param>
	/// <param name="onGameOver">Called when the game is over.</param>
	private bool ApplyShot(BilliardGameState gameState, string stringParameter, OnGameOverDelegate onGameOver) {
		// Take message from client
		var shot = BilliardsShot.Decode(stringParameter);

		if (shot == null || gameState == null) {
			return false;
		}

		// Same stale-message guard as PlaceWhiteball: fromStep must equal the table's current
		// step.
		if (shot.fromStep != gameState.step) {
			L.i("Invalid step count to apply game state change: message has #@, gameState has #@", shot.fromStep, gameState.step);
			return false;
		}

		// Create turn event manager
		var recorder = new TurnEventsRecorder(gameState, null);
		// The recorder is driven by the events the shooting client reported, not by a local
		// simulation.
		recorder.turnEvents = shot.turnEvents;
		// Assign the suit from the turn events to the players
		if (shot.turnEvents.suitToAssign != null) {
			BilliardGameState.Player playerAtTurn = gameState.GetPlayerAtTurn();
			var assignedSuit = shot.turnEvents.suitToAssign;
			// The shooter gets the reported suit and the opponent, if any, gets its inverse. For
			// example, if the shooter takes one suit, the opponent takes the other.
			playerAtTurn.suit = assignedSuit;
			var otherPlayer = gameState.GetOpponent(playerAtTurn);
			if (otherPlayer != null) {
				otherPlayer.suit = assignedSuit.Invert();
			}
		}

		// Set table state balls to the body states in the message.
		for (int i = 0; i < gameState.balls.Length; i++) {
			// Indexes shot.balls by the table's ball count, so the message must carry at least as
			// many balls as the table has.
			gameState.balls[i].SetData(shot.balls[i]);
		}
		TurnEventsRecorder.TurnRating result;
		// Runs after the suit and ball updates, so it receives the state with both already
		// applied. The rating written to result is not used here, and the method reports success
		// whatever it is.
		recorder.ApplyToGameState(gameState, out result, onGameOver);
		return true;
	}

	/// <summary>
	/// Starts the game.
	/// </summary>
	/// <param name="tableIndex">Table index on which the play will start:</param>
	/// <param name="nicknameOfSender">Nickname of the inviting party.</param>
	private bool StartGame(string nicknameOfSender, int tableIndex, BilliardGameState.GameType gameType, ThreeballChallenge challenge) {
		// Passes straight to the table's state; the caller is responsible for saving.
		return tableGameStates[tableIndex].StartGame(nicknameOfSender, gameType, challenge);
	}

	/// <summary>
	/// Saves the game state to room properties.
	/// </summary>
	/// <param name="tableIndex">Table index.</param>
	/// <param name="writeToPersitentStorage">If set to <c>true</c> write to persitent storage.</param>
	private void SaveGameStateToRoomProperties(int tableIndex, bool writeToPersitentStorage) {
		// Nothing is published and the counter does not advance while disconnected.
		if (PhotonNetwork.connected) {
			iCurrentUpdateCounter++;
			var propKey = BilliardHallConstants.GetKeyForBilliardTable(tableIndex);
			// Serializes a separate state built from the table's current one, not the live object.
			BilliardGameState gameState = new BilliardGameState(tableGameStates[tableIndex]);

			ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
			// Each table has its own key, so one save sends only this table plus the counter.
			prop[propKey] = gameState.ToJsonString();

			if (tableIndex == 0) {
				Debug.Log("test table");
			}

			// The counter goes in the same hashtable as the table JSON, so both arrive in one
			// property update.
			prop["billiardcount"] = iCurrentUpdateCounter;
			PhotonNetwork.room.SetCustomProperties(prop);
		}
	}

	internal void DrawDebugButtons() {
		// Positions are fractions of the screen. GUI.Button only works while Unity is processing
		// OnGUI, so this method must be called from there.
		Rect rect = GuiTools.GetRelativeRect(0.85f, 0.4f, 0.15f, 0.1f);
		if (GUI.Button(rect, "Dump gameStates")) {
			PrintGameStates();
		}

		// The ball-setting button is shown only on the master client, the one that owns the table
		// states.
		if (PhotonNetwork.player.isMasterClient) {
			Rect rect2 = GuiTools.GetRelativeRect(0.85f, 0.5f, 0.15f, 0.1f);
			if (GUI.Button(rect2, "Set eightball balls")) {
				SetEightballEndBalls();
			}
		}
	}

	private void SetEightballEndBalls() {
		string s = @"[ {''            'ball': '(0) [inGame] p=(-0.5356,0.7805,0.3252) r=(306.6495,172.3918,206.3821) sunk=(-1)'''        },''        {''            'ball': '(1) [inGame] p=(0.3818,0.7805,0.1538) r=(0,0,0) sunk=(-1)'''        },''        {''            'ball': '(2) [inGame] p=(0.7817,0.7805,0.1118) r=(0,0,0) sunk=(-1)'''        },''        {''            'ball': '(3) [inGame] p=(-0.2887,0.7805,0.0976) r=(35.7573,49.4596,225.3767) sunk=(-1)'''        },''        {''            'ball': '(4) [inGame] p=(-0.9806,0.7805,-0.2736) r=(14.6459,321.6367,218.3373) sunk=(-1)'''        },''        {''            'ball': '(5) [inGame] p=(-0.7242,0.7805,-0.0061) r=(326.0986,308.9865,116.4658) sunk=(-1)'''        },''        {''            'ball': '(6) [inGame] p=(-0.2001,0.7805,0.3275) r=(347.8525,134.3821,109.7556) sunk=(-1)'''        },''        {''            'ball': '(7) [inGame] p=(-0.4043,0.7805,-0.2016) r=(0,0,0) sunk=(-1)'''        },''        {''            'ball': '(8) [inGame] p=(-0.5078,0.7805,-0.3848) r=(353.3714,157.8491,223.0059) sunk=(-1)'''        },''        {''            'ball': '(9) [inGame] p=(-1.0107,0.7805,0.4115) r=(43.6261,98.0534,318.5813) sunk=(-1)'''        },''        {''            'ball': '(10) [inGame] p=(-0.6849,0.7805,0.5131) r=(20.8407,20.7798,80.8187) sunk=(-1)'''        },''        {''            'ball': '(11) [inGame] p=(-0.2371,0.7805,-0.2301) r=(294.3345,62.1761,273.8829) sunk=(-1)'''        },''        {''            'ball': '(12) [inGame] p=(-0.8834,0.7805,-0.1574) r=(0,0,0) sunk=(-1)'''        },''        {''            'ball': '(13) [inGame] p=(-0.8091,0.7805,-0.0516) r=(337.4695,349.4541,49.7198) sunk=(-1)'''        },''        {''            'ball': '(14) [inGame] p=(-0.9989,0.7805,0.269) r=(327.6412,62.4398,231.1606) sunk=(-1)'''        },''        {''            'ball': '(15) [inGame] p=(-1.054,0.7805,-0.3308) r=(314.3212,10.5129,23.0756) sunk=(-1)'''        }]".Replace("'", "\"");
		BilliardGameState tableState = tableGameStates[0];
		// Advancing the step and saving makes clients pick up table 0's state and invalidates any
		// message still carrying the old step.
		tableState.step += 1;
        SaveGameStateToRoomProperties(0, true);
	}

	private void SetThreeballBalls() {
		string s = @"[{'ball':'(0) [inGame] p=(-0.9918,0.7805,0.3006) r=(35.3313,237.0854,143.1232) sunk=(-1)'},{'ball':'(1) [inGame] p=(-1.0527,0.7805,-0.5066) r=(53.2913,98.5537,63.9068) sunk=(-1)'},{'ball':'(2) [inGame] p=(-1.0571,0.7805,0.4527) r=(344.8302,282.0499,94.4879) sunk=(-1)'},{'ball':'(3) [inGame] p=(-0.9886,0.7805,0.4865) r=(39.0274,323.5082,116.785) sunk=(-1)'},{'ball':'(4) [inGame] p=(-0.6874,0.7805,-0.0644) r=(0,0,0) sunk=(-1)'},{'ball':'(5) [inGame] p=(-0.6874,0.7805,0.0014) r=(0,0,0) sunk=(-1)'},{'ball':'(6) [inGame] p=(-0.6874,0.7805,0.0671) r=(0,0,0) sunk=(-1)'},{'ball':'(7) [inGame] p=(-0.7444,0.7805,-0.0972) r=(0,0,0) sunk=(-1)'},{'ball':'(8) [inGame] p=(-0.7444,0.7805,-0.0315) r=(0,0,0) sunk=(-1)'},{'ball':'(9) [inGame] p=(-0.7444,0.7805,0.0342) r=(0,0,0) sunk=(-1)'},{'ball':'(10) [inGame] p=(-0.7444,0.7805,0.0999) r=(0,0,0) sunk=(-1)'},{'ball':'(11) [inGame] p=(-0.8013,0.7805,-0.1301) r=(0,0,0) sunk=(-1)'},{'ball':'(12) [inGame] p=(-0.8013,0.7805,-0.0644) r=(0,0,0) sunk=(-1)'},{'ball':'(13) [inGame] p=(-0.8013,0.7805,0.0014) r=(0,0,0) sunk=(-1)'},{'ball':'(14) [inGame] p=(-0.8013,0.7805,0.0671) r=(0,0,0) sunk=(-1)'},{'ball':'(15) [inGame] p=(-0.8013,0.7805,0.1328) r=(0,0,0) sunk=(-1)'}]".Replace("'", "\"");
		BilliardGameState tableState = tableGameStates[0];
		// Replaces table 0's balls with the array parsed from the JSON above.
		tableState.balls = JsonReader.Deserialize<RollingBall[]>(s);
		// The step increase makes earlier shot and placement messages stale, then the table is
		// published.
		tableState.step += 1;
        SaveGameStateToRoomProperties(0, true);
	}

	private void PrintGameStates() {
		L.i("==========[PROPERTIES]===================");
		if (!PhotonNetwork.connected) {
			L.i("Could not print properties: NOT CONNECTED");
			return;
		}
		L.i("==========[PROPERTIES]===================");
		// Shows which client holds master so the two listings below can be compared.
		L.i("@ is master. @", PhotonNetwork.masterClient.name, PhotonNetwork.isMasterClient ? "I am master" : "I am slave.");
		var customProperties = PhotonNetwork.room.customProperties;
		for (int i = 0; i < BilliardHallConstants.NUM_BILLIARD_TABLES; i++) {
			var key = BilliardHallConstants.GetKeyForBilliardTable(i);
            if (customProperties.ContainsKey(key)) {
                var gameState = customProperties[key].ToString();
                // The string's hash code prefixes each entry, making identical room and master
                // states easy to spot by matching numbers.
                L.i("[" + gameState.GetHashCode() + "]" + gameState);
			}
		}
		L.i("\n");
		L.i("=========[MASTER GAMESTATES]===========");
		if (tableGameStates != null) {
			for (int i = 0; i < tableGameStates.Length; i++) {
				var masterGameState = tableGameStates[i].ToString();
				// States whose text contains "emptyTable" are reduced to one short line.
				if (masterGameState.Contains("emptyTable")) {
					L.i("[" + masterGameState.GetHashCode() + "]empty gamestate");
				} else {
					// Line breaks after "}," and "\"," split the JSON for readability.
					L.i("[" + masterGameState.GetHashCode() + "]" + masterGameState.Replace("},", "},\n").Replace("\",", "\",\n"));
				}
			}
		} else {
			L.i("No master gamestates found.");
		}
		L.i("====================\n");
	}

	/// <summary>
	/// Must be called regularly by the owner to drive the clean-up helper. It does nothing until
	/// the helper exists.
	/// </summary>
	internal void Update() {
		if (billiardHallCleaner != null) {
			billiardHallCleaner.OnUpdate();
		}
	}

	/// <summary>
	/// Creates the challenge response game. The challenger has sent a challenge previously (CreateChallengeRequestGame), and
	/// now the invitee has responded with an invitation game.
	/// </summary>
	/// <param name="nicknameOfSender">Nickname of the invitee.</param>
	/// <param name="threeballChallenge">The challenge to play.</param>
	internal void CreateChallengeResponseGame(string nicknameOfSender, ThreeballChallenge threeballChallenge) {
		// Seek out respondent's table
		bool isAlreadyPlaying = false;
		int indexOfEmptyTable = -1;
		// A single pass records the first open table and whether the invitee is in any non-open
		// table. For example, if table 0 is busy with other players and tables 1 and 2 are open,
		// table 1 is chosen.
		for (int i = 0; i < tableGameStates.Length; i++) {
			var state = tableGameStates[i];
			if (state.mode == BilliardGameState.Mode.open) {
				if (indexOfEmptyTable == -1) {
					indexOfEmptyTable = i;
				}
			} else if (state.IsParticipant(nicknameOfSender)) {
				isAlreadyPlaying = true;
			}
		}
		// An invitee already seated at an active table gets no second game, even if open tables
		// exist.
		if (isAlreadyPlaying) {
			L.i(SuiteExtensions.F("Warning: found active game for invitee : nickname=@,  challenger=@", nicknameOfSender, threeballChallenge.challengerId));
			return;
		}
        // All tables are in use, so the challenge game is dropped.
        if (indexOfEmptyTable == -1) {
			L.i(SuiteExtensions.F("Warning: no open table found to start challenge game for invitee : nickname=@,  challenger=@", nicknameOfSender, threeballChallenge.challengerId));
			return;
		}
		BilliardGameState gameState = tableGameStates[indexOfEmptyTable];
        // The invitee starts a threeball game carrying the challenge, which OnGameOver later uses
        // to settle results.
        bool success = gameState.StartGame(nicknameOfSender,  BilliardGameState.GameType.threeball, threeballChallenge);
        if (success) {
			L.i(SuiteExtensions.F("SUCCESSfully created challenge 3 ball game at table #@", indexOfEmptyTable));
			SaveGameStateToRoomProperties(indexOfEmptyTable, true);
		} else {
			L.i(SuiteExtensions.F("Warning: could start challenge response game: nickname=@,  challenger=@", nicknameOfSender, threeballChallenge.challengerId));
		}
	}

	internal void CreateSinglePlayerGame(int tableIndex, string nicknameOfSender, BilliardGameState.GameType gameType, ThreeballChallenge challenge) {
		BilliardGameState gameState = tableGameStates[tableIndex];
		// A table whose state is null is skipped with no message.
		if (gameState != null) {
			bool success = gameState.StartGame(nicknameOfSender, gameType, challenge);
			if (success) {
				// Published only when StartGame succeeds; a failed start leaves the room
				// properties unchanged.
				SaveGameStateToRoomProperties(tableIndex, true);
			} else {
				L.i(SuiteExtensions.F("Warning: could start single player game: nickname=@", nicknameOfSender));
			}
		}
	}

}

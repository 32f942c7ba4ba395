/*
 * Holds the full shared state of a pool game, including mode, game type, players, turn status,
 * ball positions, join requesters and bans, and moves it through its lifecycle. A host starts a
 * single-player game, can accept a requester to switch to two-player mode, and play runs through
 * turns to game over, then to a rematch or a dead game. Most actions that advance play end in
 * FinishTurn, which bumps step and stamps lastUpdatedTime with Photon network time, so peers can
 * tell which copy is newer. The state travels as JsonFx JSON in UTF-8 bytes, with step and
 * lastUpdatedTime carried through string properties. Ball data moves both ways between this object
 * and the scene, and game-over paths build score results and pass them to a caller-supplied
 * delegate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ExitGames.Client.Photon;
using JsonFx.Json;


public class BilliardGameState {

	/// <summary>
	/// open means no game is set up. singlePlayer is a host playing alone, which is also when
	/// others may ask to join. multiPlayer starts once the host accepts a requester.
	/// </summary>
	public enum Mode {open, singlePlayer, multiPlayer}
	public Mode mode {get; private set; }
	// single Player stuff:
	public enum GameType {threeball, eightball}
	/// <summary>
	/// Null until StartGame sets it. CompileGameResults reads gameType.Value, so every game-over
	/// path that compiles results needs it set.
	/// </summary>
	public GameType? gameType {get; private set; }

	/// <summary>
	/// Index 0 is always the Slot._1 player (the host or rematch breaker) and index 1 the Slot._2
	/// player. Many methods index the list directly, so the order must be kept.
	/// </summary>
	public List<Player> players;
	/// <summary>
	/// _1breakshot and _1turn mean players[0] shoots and _2turn means players[1] shoots.
	/// GetPlayerAtTurn returns null for every other status.
	/// </summary>
	public enum Status {emptyTable, _1breakshot, _1turn, _2turn, gameOver, deadGame}
	public Status status { get; private set; }

	/// <summary>
	/// When true, UpdateSceneBallPositions deactivates the white ball object after placing all
	/// balls.
	/// </summary>
	public bool isBallInHand;
	/// <summary>
	/// FinishTurn overwrites this with its argument on every step.
	/// </summary>
	public bool needsToShootFromKitchen; // always start behind kitchen line

	/// <summary>
	/// Array index equals ball number: 0 is the white ball, 8 the black, 1 to 7 the solids and 9 to
	/// 15 the stripes, as GetBallsInSuit reads them. Scene object arrays passed in must use the
	/// same order.
	/// </summary>
	public RollingBall[] balls;
	public List<String> bannedPlayers;  // if host does not accept a player then he is added to this list.
	/// <summary>
	/// Names waiting for the host's decision. TryToJoinGame adds to it, CancelJoinRequest and
	/// RejectOpponent remove single names, and AcceptOpponent clears it.
	/// </summary>
	public List<String> requesters;

	/// <summary>
	/// The serializer skips the double; it travels as lastUpdatedTimeString. Invariant culture
	/// keeps a value like 1234.5 as "1234.5" on every locale, so peers with a comma decimal
	/// separator parse it back correctly.
	/// </summary>
	[JsonIgnore]
	public double lastUpdatedTime;  // the sender applies current time before sending.
	public String lastUpdatedTimeString
	{
		get
		{
			return Convert.ToString (lastUpdatedTime, System.Globalization.CultureInfo.InvariantCulture);
		}
		set
		{
			lastUpdatedTime = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
	public enum WinReason{regular, resignation, timeout}
	/// <summary>
	/// Null while no game has ended. StartGame and AcceptOpponent clear it.
	/// </summary>
	public WinReason? winReason;

    /// <summary>
    /// May be null. Only the single-player threeball finish reads or writes it, through
    /// MaybeHandleThreeballChallenge.
    /// </summary>
    public ThreeballChallenge threeballChallenge;

	/// <summary>
	/// Skipped by the serializer and carried instead through stepString, which converts to and from
	/// a decimal string.
	/// </summary>
	[JsonIgnore]
	public int step { get; set; } // number of current turn

	public string stepString
	{
		get
		{
			return Convert.ToString (step);
		}
		set
		{
			step = Convert.ToInt32 (value);
		}
	}

	/// <summary>
	/// Starts as an empty table in open mode.
	/// </summary>
	public BilliardGameState() {
		SetInitialValues();
	}

	/// <summary>
	/// Players are rebuilt through Player.CopyOf and each ball through the RollingBall copy
	/// constructor, so edits to the player list or array of one state do not touch the other. The
	/// name lists are copied into new lists, and other's lists must not be null.
	/// </summary>
	public BilliardGameState(BilliardGameState other) {
		mode = other.mode;
		gameType = other.gameType;
		this.threeballChallenge = ThreeballChallenge.CopyOf (other.threeballChallenge);

		players = DeepCopy (other.players);
		status = other.status;
		step = other.step;
		balls = CopyBalls (other.balls);
		isBallInHand = other.isBallInHand;
		needsToShootFromKitchen = other.needsToShootFromKitchen;
		bannedPlayers = new List<string> (other.bannedPlayers);
		requesters    = new List<string> (other.requesters);
		lastUpdatedTime = other.lastUpdatedTime;
		winReason = other.winReason;
	}

	void SetInitialValues()
	{
		mode = Mode.open;
		status = Status.emptyTable;
		gameType = null;
		players = new List<Player>();
        threeballChallenge = null;
		step = 0;
		balls = GetInitialBalls();
		isBallInHand = false;
		needsToShootFromKitchen = true;
		bannedPlayers = new List<string>();
		lastUpdatedTime = 0;
		winReason = null;

		requesters = new List<String>();
		bannedPlayers = new List<String>();
	}

	/// <summary>
	/// Builds a new list of new Player objects, one per entry, in the same order so slot-to-index
	/// mapping is kept.
	/// </summary>
	List<Player> DeepCopy(List<Player> old)
	{
		List<Player> new_ = new List<Player> ();
		for (int i = 0; i<old.Count; i++)
		{
			new_.Add (Player.CopyOf( old[i]));
		}
		return new_;
	}

	RollingBall[] CopyBalls(RollingBall[] oldBalls)
	{
		RollingBall[] new_ = new RollingBall[oldBalls.Length];
		for (int i = 0; i < oldBalls.Length; i++)
		{
			new_ [i] = new RollingBall (oldBalls [i]);
		}
		return new_;
	}

	/// <summary>
	/// Builds a fresh rack each call, with the white ball on the far side of the origin at -13.
	/// Rows sit at 8.0, 9.2, 10.4, 11.6 and 12.8 in the first coordinate; ballSpacingX is the step
	/// between rows and ballSpacingZ the distance to the apex.
	/// </summary>
	RollingBall[] GetInitialBalls()
	{     
		// in local coordinates of the pool table
		float ballSpacingX = 1.2f;
		float ballSpacingZ = 8.0f;

		// use multipliers for balls not on top, start
		//  at position [2]
		float row2 = ballSpacingZ + ballSpacingX;
		float row3 = ballSpacingZ + 2*ballSpacingX;
		float row4 = ballSpacingZ + 3*ballSpacingX;
		float row5 = ballSpacingZ + 4*ballSpacingX;

		// Between rows of balls offset multiplier.
		//  start at position [3]
		float offsetRow1 = 1.4f;
		float offsetRow2 = 0.7f;            

		RollingBall[] result = new RollingBall[16];
		result[0] = new RollingBall(0, -13, 0, 0);				// white-ball
		result[1] = new RollingBall(1, row3, 0, -1 * offsetRow1);
		result[2] = new RollingBall(2, row5, 0, 2*offsetRow1);
		result[3] = new RollingBall(3, row4, 0, offsetRow2);
		result[4] = new RollingBall(4, row5, 0, -2 * offsetRow1);
		result[5] = new RollingBall(5, row5, 0, 0);
		result[6] = new RollingBall(6, row4, 0, -1*(offsetRow2 + offsetRow1));
		result[7] = new RollingBall(7, row2, 0, -1*offsetRow2);
		// Centre of the three-ball row, so the black ball sits in the middle of the rack.
		result[8] = new RollingBall(8, row3, 0, 0);                 // black-ball
		// Ball 9 is the apex, the single ball of the first row.
		result[9] = new RollingBall(9, ballSpacingZ, 0, 0);
		result[10] = new RollingBall(10, row4, 0, -1*offsetRow2);
		result[11] = new RollingBall(11, row5, 0, -1*offsetRow1);
		result[12] = new RollingBall(12, row2, 0, 1*offsetRow2);
		result[13] = new RollingBall(13, row5, 0, offsetRow1);
		result[14] = new RollingBall(14, row4, 0, offsetRow2 + offsetRow1);
		result[15] = new RollingBall(15, row3, 0, offsetRow1);


		return result;
	}
		
	public void Reset() 
	{
		SetInitialValues();
	}

	/// <summary>
	/// Passes the turn after a miss. From a player-1 status, single player stays on _1turn because
	/// there is no opponent, while multiplayer goes to _2turn; _2turn goes back to _1turn. Any
	/// other status only logs, and FinishTurn still bumps step.
	/// </summary>
	public void MissedInEightball(bool isBallInHandForNextPlayer)
	{
		// Cleared before the status changes, so it is the shooter who just missed whose timeout
		// streak resets.
		GetPlayerAtTurn ().didThePreviousShotTimeOut = false;

		if ((status == Status._1turn) || (status == Status._1breakshot)) { // singleplayer / multiplayer
			status = (mode == Mode.singlePlayer) ? Status._1turn : Status._2turn;
			this.isBallInHand = isBallInHandForNextPlayer;
		}
		else if (status == Status._2turn)
		{
			status = Status._1turn;
			this.isBallInHand = isBallInHandForNextPlayer;
		}
		else
		{
			Debug.LogError ("bad state for missing a turn: state=" + status);
		}

		FinishTurn (false);
	}

	/// <summary>
	/// Photon's synchronized network time, the same clock SetLastUpdatedTime stamps.
	/// </summary>
	double GetCurrentTime()
	{
		return PhotonNetwork.time;
	}

	/// <summary>
	/// Keeps the shooter after a legal shot. A break becomes _1turn, and _1turn or _2turn stays as
	/// it is. A bad status is only logged and step is still bumped.
	/// </summary>
	public void NextTurnWithTheSamePlayerShooting()
	{
		if ((status != Status._1breakshot) && (status != Status._1turn) && (status != Status._2turn)) {
			Debug.LogError ("bad state for continuing a turn: state=" + status);
		}

		GetPlayerAtTurn ().didThePreviousShotTimeOut = false;

		if (status == Status._1breakshot) {
			status = Status._1turn;
		}
			
		FinishTurn (false);
	}

	/// <summary>
	/// Linear search by name. It returns the first match or null, and several callers dereference
	/// the result without a check.
	/// </summary>
	public Player GetPlayer(string playerName)
	{
		for (int i = 0; i < players.Count; i++) {
			Player current = players [i];
			if (current.name == playerName) {
				return current;
			}
		}

		return null;
	}
		
	/// <summary>
	/// Player names joined by colons, then the step and the full JSON of this state.
	/// </summary>
	public override string ToString()
	{
		List<String> names = new List<string> ();
		foreach (Player player in players) {
			names.Add (player.name);
		}
		string playersString = String.Join (":", names.ToArray ());
		return SuiteExtensions.F ("[@] @. >>> @", playersString, step, this.ToJsonString());
	}

	/// <summary>
	/// Writes the public fields and properties; members marked JsonIgnore are left out and carried
	/// by their string twins.
	/// </summary>
	public String ToJsonString()
	{
		return JsonWriter.Serialize (this); 
	}

	/// <summary>
	/// Takes an object and casts it, so anything but a BilliardGameState throws
	/// InvalidCastException. The bytes are UTF-8 JSON that Deserialize turns back into a state.
	/// </summary>
	public static byte[] Serialize(System.Object o)
	{
		BilliardGameState game = (BilliardGameState) o;

		string json = JsonWriter.Serialize (game);
		return System.Text.Encoding.UTF8.GetBytes(json);
	}


	/// <summary>
	/// Reverses Serialize: decodes UTF-8 and parses the JSON.
	/// </summary>
	public static BilliardGameState Deserialize(byte[] bytes)
	{
		string gameAsString = System.Text.Encoding.UTF8.GetString (bytes);
		return BilliardGameState.FromJson (gameAsString);
	}

	public static BilliardGameState FromJson(string jsonString)
	{
		JsonReader reader = new JsonReader (jsonString);
		BilliardGameState gameState = reader.Deserialize <BilliardGameState>();
		return gameState;
	}

	/// <summary>
	/// Returns a copy of the room property value, so edits to the result leave the stored object
	/// alone. A missing value or one of another type is logged and gives null.
	/// </summary>
	public static BilliardGameState FromRoomProps(string key)
	{
		ExitGames.Client.Photon.Hashtable roomProps = PhotonNetwork.room.customProperties;
		object rawGamestate = roomProps [key];
		if ( rawGamestate != null && rawGamestate is BilliardGameState) 
		{
			return new BilliardGameState ((BilliardGameState)rawGamestate);
		} 
		else 
		{
			Debug.LogError ("could not load a valid gamestate from room props. Gamestate: " + rawGamestate);
			return null;
		}
	}

	public string GetNickNameAtTurn()
	{
		Player nickNameAtTurn = GetPlayerAtTurn ();
		if (nickNameAtTurn == null) 
		{
			return null;
		} else 
		{
			return nickNameAtTurn.name;
		}
	}

	/// <summary>
	/// Break and _1turn map to players[0] and _2turn to players[1], which needs two players. Every
	/// other status returns null, so callers that dereference the result need a turn status.
	/// </summary>
	public BilliardGameState.Player GetPlayerAtTurn()
	{
		switch (status) 
		{
		case Status._1breakshot:
		case Status._1turn:
			return players [0];
		case Status._2turn:
			return players [1];
		}
		return null;
	}

	/// <summary>
	/// In single player every nickname counts as at turn; otherwise the name must match the
	/// shooter's.
	/// </summary>
	public bool IsPlayersTurn(string nickname)
	{
		return mode == Mode.singlePlayer || nickname == GetNickNameAtTurn ();
	}

	/// <summary>
	/// Needs a started, live game plus a name in the player list, so no one counts as a participant
	/// on an empty table or in a dead game.
	/// </summary>
	public bool IsParticipant(string nickname)
	{
		return mode != Mode.open && status != Status.deadGame && status != Status.emptyTable && IsNicknameInPlayersList(nickname);
	}

	public bool IsNicknameInPlayersList(string nickname)
	{
		for (int i = 0; i < players.Count; i++) {
			if (players [i].name == nickname) {
				return true;
			}
		}
		return false;
	}

	public void SetWhiteBallToScratched()
	{
		// Records the shooter on the white ball when it scratches.
		balls [0].SetScratched (GetPlayerAtTurn ());
	}

	/// <summary>
	/// Ends a ball-in-hand placement. The height is forced to 0 so the ball lands on the table
	/// plane whatever the caller passed, and FinishTurn(true) sets needsToShootFromKitchen and
	/// counts the placement as a step.
	/// </summary>
	public void RepositionWhiteball(Vector3 newPosition)
	{	
		GetPlayerAtTurn ().didThePreviousShotTimeOut = false;
		RollingBall whiteBall = balls [0];
		whiteBall.status = RollingBall.Status.inGame;
		whiteBall.localPosition = newPosition;
		whiteBall.localPosition.y = 0;
		isBallInHand = false;
		FinishTurn (true);
	}

	/// <summary>
	/// Pushes stored state onto scene objects, whose array must be indexed like balls and be at
	/// least as long. Velocities are zeroed before the teleport so physics does not carry the old
	/// motion into the new position.
	/// </summary>
	public void UpdateSceneBallPositions(GameObject[] ballGameObjects)
	{
		for (int i = 0; i < balls.Length; i++) 
		{
			// set actual balls to their position in gamestate

			GameObject ballObject = ballGameObjects [i];
			if (ballObject.GetComponent<Rigidbody> () != null) { // whiteball
				ballObject.GetComponent<Rigidbody> ().angularVelocity = Vector3.zero;
				ballObject.GetComponent<Rigidbody> ().velocity = Vector3.zero;
			}

			RollingBall gsRollingBall = balls [i];
			Transform ballTransform = ballObject.transform;
			ballTransform.localPosition = gsRollingBall.localPosition;
			ballTransform.localRotation = gsRollingBall.rotation;
			// Sunk balls get their velocities cleared again; balls on the table are made visible
			// and, if they have a Rigidbody, get mass 0.2.
			if (gsRollingBall.IsSunk ()) {
				if (ballObject.GetComponent<Rigidbody> () != null) { // whiteball
					ballObject.GetComponent<Rigidbody> ().angularVelocity = Vector3.zero;
					ballObject.GetComponent<Rigidbody> ().velocity = Vector3.zero;
				}
			} else { // not sunk
				ballObject.GetComponent<Renderer> ().enabled = true;
				if (ballObject.GetComponent<Rigidbody> () != null) { // whiteball
					ballObject.GetComponent<Rigidbody> ().mass = 0.2f;
				}
			}

			// set all balls except unreturned whiteball active
			ballObject.SetActive(gsRollingBall.status == RollingBall.Status.inGame);
		}

		// Runs after the loop so it overrides the active state the loop gave the white ball.
		if (isBallInHand) {
			ballGameObjects [0].SetActive (false);// whiteball is not needed for ball-in-hand mode
		}
	}

	/// <summary>
	/// Pulls positions back from the scene, zeroing Rigidbody velocities as it goes. The loop runs
	/// over the scene array, so balls must have at least that many entries. World positions are
	/// turned into table-local ones with InverseTransformPoint.
	/// </summary>
	public void ReadPositionAndRotationFromScene(GameObject[] gameObjectBalls, Transform tableOriginTransform)
	{
		for (int i = 0; i < gameObjectBalls.Length; i++) 
		{	
			GameObject gameObjectBall = gameObjectBalls [i];
			if (gameObjectBall.GetComponent<Rigidbody> () != null) { // whiteball
				gameObjectBall.GetComponent<Rigidbody> ().angularVelocity = Vector3.zero;
				gameObjectBall.GetComponent<Rigidbody> ().velocity = Vector3.zero;
			}


			Transform ballTransform = gameObjectBall.transform;
			RollingBall gamestateRollingBall = balls [i];
			
			Vector3 inLocalCoordinates = tableOriginTransform.InverseTransformPoint( ballTransform.position	);
			gamestateRollingBall.localPosition = inLocalCoordinates;
			gamestateRollingBall.rotation = ballTransform.rotation;
		}
	}

	/// <summary>
	/// False while the shooter has no suit. Otherwise it is true once none of the seven suit balls
	/// has status inGame, so any other ball status counts as off the table.
	/// </summary>
	public bool HasPlayerSunkHerCompleteSuit()
	{
		Suit? suitAtTurn = GetPlayerAtTurn ().suit;
		if (suitAtTurn == null) {
			return false;
		}
			
		RollingBall[] ballsInSuit = GetBallsInSuit((Suit)suitAtTurn);

		foreach (RollingBall rollingBall in ballsInSuit) {
			if(rollingBall.status == RollingBall.Status.inGame)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Fixed ball numbers per suit: 1 to 7 solid and 9 to 15 striped. Any other value logs and
	/// gives null.
	/// </summary>
	RollingBall[] GetBallsInSuit(Suit suit)
	{
		if (suit == Suit.solid) {
			return new RollingBall[]{ balls[1], balls[2], balls[3], balls[4], balls[5], balls[6], balls[7]};
		} else if (suit == Suit.striped) {
			return new RollingBall[]{ balls[9], balls[10], balls[11], balls[12], balls[13], balls[14], balls[15]};			
		} else {
			Debug.LogError ("Invalid suit to get balls for: " + suit);
			return null;
		}
	}

	/// <summary>
	/// Re-racks every ball and gives the break to players[0] again. The shooter's timeout flag is
	/// cleared first, while GetPlayerAtTurn still resolves under the old status.
	/// </summary>
	internal void RepeatBreak()
	{
		GetPlayerAtTurn ().didThePreviousShotTimeOut = false;
		status = Status._1breakshot;
		balls = GetInitialBalls();
		FinishTurn (true);
	}

	// Call this when the GameState should switch to the next turn.
	void FinishTurn(bool needsToShootFromKitchen = false)
	{
		this.needsToShootFromKitchen = needsToShootFromKitchen;
		step++;
		SetLastUpdatedTime ();
	}

	/// <summary>
	/// Shooter loses and opponent wins; in single player there is no opponent, so only the shooter
	/// gets a result. Results are compiled and the delegate runs before FinishTurn, so the callback
	/// sees gameOver with the step not yet bumped.
	/// </summary>
	public void SunkEightballLost(BilliardGameMaster.OnGameOverDelegate onGameOver)
	{
		GetPlayerAtTurn ().didThePreviousShotTimeOut = false;
		Player atTurn = GetPlayerAtTurn ();
		Player opponent = GetOpponent (atTurn);
		winReason = WinReason.regular;
		status = Status.gameOver;
		if (atTurn != null) {
			atTurn.gameResult = Player.GameResult.loss;
		}
		if (opponent != null) {
			opponent.gameResult = Player.GameResult.win;
		}

		BilliardsGameResults gameResults = CompileGameResults ();
		if (onGameOver != null) {
			onGameOver(gameResults);
		}
		FinishTurn (false);
	}


	/// <summary>
	/// Unlike the losing path, nothing here checks for null, so this needs multiPlayer mode
	/// (GetOpponent returns null otherwise) and a non-null delegate.
	/// </summary>
	public void SunkEightballWon(BilliardGameMaster.OnGameOverDelegate onGameOver)
	{
		GetPlayerAtTurn ().didThePreviousShotTimeOut = false;
		Player atTurn = GetPlayerAtTurn ();
		Player opponent = GetOpponent (atTurn);
		opponent.gameResult = Player.GameResult.loss;

		atTurn.gameResult = Player.GameResult.win;
		winReason = WinReason.regular;
		status = Status.gameOver;
		BilliardsGameResults gameResults = CompileGameResults ();
		onGameOver(gameResults);
		FinishTurn (false);
	}


	/// <summary>
	/// Creates a single player game.
	/// To start a multiplayer game use TryToJoinGame.
	/// </summary>
	public bool StartGame(string playerName, GameType gameType, ThreeballChallenge challenge)
	{
		// need a fresh table or a "dead" (singleplayer) table to start a new game
		if (status == Status.deadGame || 
			status == Status.emptyTable ||
			(status == Status.gameOver && mode == Mode.singlePlayer)) 
		{
			// Resets the whole table for one host in Slot._1, even from a finished single-player
			// game.
			mode = Mode.singlePlayer;
            this.threeballChallenge = challenge;
			this.gameType = gameType;
			players.Clear ();

			Player player = new Player (playerName, Slot._1);
			// A count of 1 marks the first shot, which makes ShouldRackForThreeball true for the
			// host.
			player.threeballShotCount = 1;
			players.Add (player);
			// The host breaks with ball in hand from the kitchen.
			status = Status._1breakshot;
			balls = GetInitialBalls(); 
			step = 0;
			isBallInHand = true;
			needsToShootFromKitchen = true;
			winReason = null;
			bannedPlayers = new List<string> ();
			requesters = new List<string>();
			SetLastUpdatedTime ();
			return true;
		} else {
			L.i("Invalid status to start game: '" + status + "'. Status needs to be '" +
			Status.emptyTable + "' or '" + Status.deadGame + "'.");
			return false;
		}
	}

	/// <summary>
	/// Enqueues a join request for this game.
	/// </summary>
	public bool TryToJoinGame(string playerName)
	{
		// Joining only queues a request, and only while a single-player host is still on a
		// player-1 status. A name already queued or banned is refused.
		if (mode == Mode.singlePlayer) {
			if (status == Status._1breakshot || status == Status._1turn)
			{
				if (!IsBannedFromGame(playerName) && !requesters.Contains(playerName)) {
					requesters.Add (playerName);
					// Bumps step so the request reaches the host through the synced state; the
					// host's kitchen rule is kept.
					FinishTurn (needsToShootFromKitchen);
					return true;
				} else 
				{
					Debug.LogError ("Player is banned from this game:" + playerName);
				}
			} else 
			{
				Debug.LogError ("Game is not waiting for opponent: status=" + status);
			}
		} else {
			Debug.LogError ("Invalid mode to join game: '" + mode + "'. Mode needs to be 'singlePlayer'.");
		}
		return false;
	}

	void SetLastUpdatedTime()
	{
		lastUpdatedTime = PhotonNetwork.time;
	}

	/// <summary>
	/// Withdraws a join request that was made previously for this game.
	/// The game must be in "singlePlayer" mode.
	/// </summary>
	public bool CancelJoinRequest(string playerName)
	{
		// Outside a turn status this returns false without logging.
		if (mode == Mode.singlePlayer) {
			if (status == Status._1breakshot || status == Status._1turn || status == Status._2turn)
			{
				if (requesters.Contains (playerName)) {
					requesters.Remove (playerName);
					FinishTurn (needsToShootFromKitchen);
					return true;
				} else 
				{
					Debug.LogError ("Player is not currently trying to join:" + playerName);
				}
			} else 
			{
				return false;
			}
		} else 
		{
			Debug.LogError ("Invalid mode for host to review a join request: '" + mode + "'. Mode needs to be 'single Player'.");
		}
		return false;
	}

	/// <summary>
	/// Null in single player. Otherwise the nickname must belong to a player and two players must
	/// exist.
	/// </summary>
	public string GetOpponentsNickname(string nickname)
	{
		if (mode == Mode.singlePlayer) {
			return null;
		} else if (GetPlayer (nickname).slot == Slot._1) {
			return players [1].name;
		} else {
			return players [0].name;
		}
	}

	public bool IsBannedFromGame(string nickname)
	{
		return bannedPlayers.Contains (nickname);
	}

	/// <summary>
	/// Host accepts a join request for the game they are currently hosting.
	/// The game transitions from mode singlePlayer to multiPlayer
	/// </summary>
	public bool AcceptOpponent(string nickname, string opponentToAccept)
	{
		// Only players[0], the host, may accept.
		if (players [0].name != nickname) {
			L.i ("This player is not hosting the game: @. Can not invite '@'", nickname, opponentToAccept);
			return false;
		}

		// Accepting restarts from a fresh break. Every other pending requester is dropped, but
		// bans are kept.
		if (CanAcceptOrReject (opponentToAccept)) {
			step = 0;
			SetLastUpdatedTime ();
			balls = GetInitialBalls(); 
			isBallInHand = true;
			winReason = null;
			requesters.Clear ();
			status = Status._1breakshot;
			needsToShootFromKitchen = true;
			Player hostingPlayer = players [0];
			// Host starts at 1 and the new player at 0, so only the host's first threeball shot
			// racks. Player 2's count is set to 1 later when its half begins.
			hostingPlayer.threeballShotCount = 1;
			Player player = new Player (opponentToAccept, Slot._2);
			player.threeballShotCount = 0;
			players.Add (player);
			L.i ("number of players: @", players.Count);
			if (mode == Mode.singlePlayer) {
				mode = Mode.multiPlayer;
			}
			return true;
		} else {
			L.i("Invalid game status to accept an opponent: status=" + status);
			return false;
		}
	}

	/// <summary>
	/// Needs a single-player game in a turn status and a pending request from that name.
	/// </summary>
	bool CanAcceptOrReject(string nickname)
	{
		return mode == Mode.singlePlayer && ((status == Status._1breakshot ||status == Status._1turn ||status == Status._2turn)) && requesters.Contains (nickname);
	}

	/// <summary>
	/// A rejected name is also banned, so TryToJoinGame and CanPlayerJoinThisGame refuse it from
	/// then on.
	/// </summary>
	public bool RejectOpponent(string nickname, string opponentToReject)
	{
		if (players.Count < 1 || players [0].name != nickname) {
			L.i("Invalid game status to reject an opponent: status=" + status);
			return false;
		} else if (CanAcceptOrReject (opponentToReject)) {
			requesters.Remove (opponentToReject);
			bannedPlayers.Add (opponentToReject);
			FinishTurn (needsToShootFromKitchen);
			return true;
		} else {
			Debug.LogError ("Invalid game status to reject an opponent: status=" + status);
		}
		return false;
	}

	/// <summary>
	/// Returns the nickname of the player that started the game, who is hosting the game internally.
	/// </summary>
	public string GetNameOfHostingPlayer()
	{
		if (players.Count < 1) {
			return null;
		} else {
			return players [0].name;
		}
	}
		
	/// <summary>
	/// Needs two players, since both entries are read. The request is stored only at game over.
	/// When both have requested, the sides swap and a new game starts; otherwise the game may
	/// become dead once both have answered, and step is bumped. It always returns true.
	/// </summary>
	public bool RequestRematch(string nickname)
	{
		Player player = GetPlayer (nickname);
		if (player == null) {
			Debug.LogError ("could not get player: nickname="+nickname);
		}
		if( status == Status.gameOver) {
			player.rematchRequest = RematchRequest.rematchRequested;
		}
		if (players [0].rematchRequest == RematchRequest.rematchRequested && 
			players [1].rematchRequest == RematchRequest.rematchRequested) {
			ApplyRematchState ();
		} else {
			ChangeToDeadGameIfBothPlayersReacted ();
			FinishTurn (false);
		}
		return true;
	}

	/// <summary>
	/// Allowed only in multiplayer at game over for a player who has not answered yet. A denial
	/// alone can end the game, for example denied plus requested, or denied plus denied.
	/// </summary>
	public bool RejectRematch(string nickname)
	{
		if( CanRequestOrRejectRematch (nickname)) {
			Player player = GetPlayer (nickname);
			if (player == null) {
				Debug.LogError ("unknown nickname:" + nickname);
			}
			if( status == Status.gameOver) {
				player.rematchRequest = RematchRequest.rematchDenied;
				ChangeToDeadGameIfBothPlayersReacted ();
				FinishTurn (false);
				return true;
			} 
			return false;
		} 
		return false;
	}

	/// <summary>
	/// Fires once both players have answered in any way. Both requesting is handled by
	/// RequestRematch before this is reached.
	/// </summary>
	void ChangeToDeadGameIfBothPlayersReacted()
	{
		if (players [0].rematchRequest != RematchRequest.undefined &&
			players [1].rematchRequest != RematchRequest.undefined) {
			status = Status.deadGame;
		} 
	}

	/// <summary>
	/// The sides swap: the former slot-2 player becomes players[0] and breaks. New Player objects
	/// wipe results, suits, rematch answers and timeout flags.
	/// </summary>
	void ApplyRematchState()
	{
		Player players0 = players [0]; 
		Player players1 = players [1];
		status = Status._1breakshot;
		needsToShootFromKitchen = true;

		Player player0 = new Player(players1.name, Slot._1);
		Player player1 = new Player(players0.name, Slot._2);
		// Only the threeball breaker starts at 1; in eightball both counts stay 0.
		if (gameType == GameType.threeball) {
			player0.threeballShotCount = 1;
		}

		players = new List<Player> ();

		players.Add(player0);
		players.Add(player1);

		step = 0;
		SetLastUpdatedTime ();
		balls = GetInitialBalls();

		isBallInHand = true;
		bannedPlayers = new List<string> ();
	}

	public bool CanRestartSinglePlayerGame(string nickname)
	{
		// Only the host of a finished single-player game may restart it.
		return mode == Mode.singlePlayer && status == Status.gameOver && nickname == players [0].name;
	}

	public bool CanRequestOrRejectRematch(string nickname)
	{
		if (mode != Mode.multiPlayer) {
			return false;
		}
		Player player = GetPlayer (nickname);
		if (player == null) {
			return false;
		}
		// Each player may answer once: an answer already given makes this false.
		bool result = status == Status.gameOver && player.rematchRequest == RematchRequest.undefined;
		return result; 
	}

	public bool IsGameDead()
	{
		return status == Status.deadGame;
	}

	/// <summary>
	/// Slot 1 acts in its own turn statuses and slot 2 in _2turn; both regain control at game over.
	/// A single-player host is slot 1 and so follows the first rule.
	/// </summary>
	internal bool CanPlayerAct(string nickname)
	{
		Player player = GetPlayer (nickname);
		if (player == null) {
			return false;
		}
		if (player.slot == Slot._1) {
			switch (status) {
			case Status._1breakshot:
			case Status._1turn:
			case Status.gameOver: // after game over the player should see stuff again
				return true;
			}
			return false;
		} else if (player.slot == Slot._2) {
			switch (status) {
			case Status._2turn:
			case Status.gameOver: // after game over the player should see stuff again
				return true;
			}
			return false;
		}
		return false;
	}

	public double GetLastUpdatedTime()
	{
		return lastUpdatedTime;
	}

	/// <summary>
	/// Multiplayer only: true when the given name is the player not at turn.
	/// </summary>
	internal bool IsWaitingForOpponentToMakeHisTurn(string nickname)
	{
		if (mode != Mode.multiPlayer) {
			return false;
		} else {
			// for multi player just the status suffices for singlePlayer other factors must be included.
			if (status == Status._1breakshot ||status == Status._1turn) {
				if (players [1].name == nickname) {
					return true;
				}
			}
			if (status == Status._2turn) {
				if (players [0].name == nickname) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// In single player there is no opponent, and the resigning player's forfeit alone is scored.
	/// </summary>
	public bool EndGameBecauseOfResignation(string nickname, BilliardGameMaster.OnGameOverDelegate onGameOverDelegate)
	{
		// Resigner gets forfeit and the opponent, if any, a win. The delegate is called without a
		// null check, so it must be provided.
		if (CanResign ()) {
			Player resigningPlayer = GetPlayer (nickname);
			if (resigningPlayer == null) {
				L.i ("could not get player for nickname:" + nickname);
				return false;
			}

			Player opponent = GetOpponent(resigningPlayer);

			resigningPlayer.gameResult = BilliardGameState.Player.GameResult.forfeit;
			if (opponent != null) {
				opponent.gameResult = BilliardGameState.Player.GameResult.win;
			}
			winReason = WinReason.resignation;
			status = Status.gameOver;

			BilliardsGameResults gameResults = CompileGameResults ();

			onGameOverDelegate(gameResults);
			FinishTurn (false);
			return true;
		} else {
			L.i ("Bad status to resign:" + status);
		} 
		return false;
	}

	/// <summary>
	/// Can resign singlePlayer at any time, or can resign
	/// multiPlayer any time the game is in progress (mode is multiPlayer and status breakshot, 1turn, 2turn)
	/// </summary>
	public bool CanResign()
	{
		// Single player may resign in any status; multiplayer only while a game is in progress.
		bool b = mode == Mode.singlePlayer;

		if (!b) {
			b = status == Status._1breakshot || status == Status._1turn || status == Status._2turn;
		}
		return b;
	}

	public double GetSecondsSinceLastChange(double photonTime)
	{
		// Same clock as lastUpdatedTime; for example, photonTime 105.5 and lastUpdatedTime 100
		// give 5.5.
		double secondsSinceLastMovement = photonTime - lastUpdatedTime;
		return secondsSinceLastMovement;
	}

	/// <summary>
	/// End singlePlayer game.
	// This allows the player to be able to change games connecting with somebody else.
	/// </summary>
	public bool EndSinglePlayerGame(string nickname)
	{
		// Only players[0] may end it, and only in single player. The game becomes dead rather than
		// reset.
		if (players.Count < 1 || players [0].name != nickname) {
			L.i("Invalid nickname to end singleplayer game: '@'. Hosting player='@'", nickname, GetNameOfHostingPlayer ());
			return false;
		} else if (mode == Mode.singlePlayer) {
			status = Status.deadGame;
			FinishTurn (false);
			return true;
		} else {
			L.i("Invalid mode to end singleplayer game: '@'", mode);
			return false;
		}
	}

	/// <summary>
	/// sets the ball at the indexed possition "in the pocket"...
	/// </summary>
	public RollingBall SinkBall(int pocketedBallIndex)
	{
		// The sink order passed on is the number of non-white balls already down; with two balls
		// already down, the next ball records 2. A ball that is already sunk is left untouched, so
		// its first record stays.
		int pocketedSoFar = GetSunkenBallsCount ();
		RollingBall ball = balls [pocketedBallIndex];
		if (!ball.IsSunk ()) {
			ball.SinkBall (GetPlayerAtTurn (), pocketedSoFar);
		}
		return ball;
	}

	/// <summary>
	/// Counts sunk balls, leaving the white ball out.
	/// </summary>
	int GetSunkenBallsCount()
	{
		int count = 0;
		foreach(RollingBall rollingBall in balls)
		{
			if (!rollingBall.IsWhiteball ()) {
				if (rollingBall.IsSunk ()) {
					count++;
				}
			}
		}
		return count;
	}

	public bool CanPlayerJoinThisGame(string nickname)
	{
		// Reads players[0], so a host must exist. The host, banned names and already-queued names
		// cannot join.
		return mode == Mode.singlePlayer && 
			players[0].name != nickname &&
			!(bannedPlayers.Contains(nickname)) &&
			!requesters.Contains (nickname);
	}

	/// <summary>
	/// Returns the live list, so changes by a caller alter this state.
	/// </summary>
	public List<String> GetRequesters()
	{
		return requesters;
	}

	public bool IsGameInProgress()
	{
		return status == Status._1breakshot ||
			status == Status._1turn ||
			status == Status._2turn;
	}

	/// <summary>
	/// In multiplayer only the player at turn can be timed out; Player.Equals compares slots. A
	/// second timeout in a row ends an eightball game as a loss, while in threeball it returns true
	/// with no change. A first timeout sets the flag and applies the game-type penalty.
	/// </summary>
	public bool EndTurnBecauseOfTimeout(string nickname, BilliardGameMaster.OnGameOverDelegate onGameOver)
	{
		Player timedOutPlayer = GetPlayer (nickname);
		Player playerAtTurn = GetPlayerAtTurn ();

		L.i (string.Empty);
		L.i ("==================EndTurnBecauseOfTimeout()===========");

		if (mode == Mode.multiPlayer) {
			if (timedOutPlayer == null) {
				L.i ("no player found in gamestate for nickname:@", nickname);
				return false;
			} else if (playerAtTurn == null) {
				L.i ("Player at turn was null");
				return false;
			} else if (!playerAtTurn.Equals(timedOutPlayer)) {
				L.i ("it's not the turn of the player who should be timed out: player:@, atTurn:@",timedOutPlayer.name, playerAtTurn.name);
				return false;
			} else {
				L.i ("same players and not null");
				L.i ("   didThePreviousShotTimeOut= "+ playerAtTurn.didThePreviousShotTimeOut );
				if (playerAtTurn.didThePreviousShotTimeOut) {
					if (gameType == GameType.eightball) {
						L.i ("is eightball");
						Player loser = playerAtTurn;
						Player winner = GetOpponent (playerAtTurn);
						loser.gameResult = Player.GameResult.loss;
						winner.gameResult = Player.GameResult.win;
						winReason = WinReason.timeout;
						BilliardsGameResults results = CompileGameResults ();
						status = Status.gameOver;
						isBallInHand = true;
						if (onGameOver != null) {
							onGameOver (results);
						}

						FinishTurn (false);
					} else {
						L.i ("not eightball");
					}
					return true;
				}
			}

			// Marks the first timeout, so a second one on the same turn counts as repeated.
			playerAtTurn.didThePreviousShotTimeOut = true;

			if (gameType == GameType.threeball) {
				L.i ("It's threeball");
				// A timeout adds 20 to the shot count and ends this player's half. For example, a
				// count of 4 becomes 24.
				timedOutPlayer.threeballShotCount += 20;
				return FinishThreeballHalfgame (onGameOver, WinReason.timeout);
			} else if (gameType == GameType.eightball) {
				L.i ("It's eightball but no timeout has happend yet");
				// Passes the turn with ball in hand; a break timeout also goes to _2turn.
				status = status == Status._2turn ? Status._1turn : Status._2turn;
				FinishTurn (false);
				isBallInHand = true;
				return true;
			} else {
				UnityEngine.Debug.LogError ("bad gametype:" + gameType);
				return false;
			}
		} else {
			// singleplayer mode tries to end a multiplayer game:
			if (mode == Mode.singlePlayer) {
				// A single-player timeout kills the game instead of scoring it.
				status = Status.deadGame;
				FinishTurn (false);
				return true;
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// In multiplayer threeball each player plays a whole rack in turn. Ending player 1's half
	/// hands over to _2turn with the three balls re-racked, and ending player 2's half scores the
	/// game.
	/// </summary>
	bool FinishThreeballHalfgame(BilliardGameMaster.OnGameOverDelegate onGameOver, WinReason winReason)
	{
		if (status == Status._1turn || status == Status._1breakshot) {
			status = Status._2turn;
			isBallInHand = true;
			needsToShootFromKitchen = false; // not till rerack
			// Setting 1 makes ShouldRackForThreeball true for player 2's first shot.
			players [1].threeballShotCount = 1; // with next hit player 2s gametime starts
			RerackThreeballBalls ();
			FinishTurn (false);
			return true;
		} else if (status == Status._2turn) {
			L.i ("2nd player timed out. => Game is over.");
			status = Status.gameOver;
			SendThreeballScoresAndFinishGame (onGameOver, winReason);
			FinishTurn (false);
			return true;
		} else {
			L.i("bad game status to time out:"+ status);
		}
		return false;
	}

	/// <summary>
	/// A shot finishes the sequence when balls 1, 2 and 3 are all sunk. Otherwise the count rises
	/// for the next shot, so it equals shots taken: starting at 1, a rack cleared on the third shot
	/// leaves 3.
	/// </summary>
	internal void threeball_NextShot(bool didWhiteballScratch, out bool didFinishTurnSequence, BilliardGameMaster.OnGameOverDelegate onGameOver)
	{
		didFinishTurnSequence = false;
		if (status == Status._1turn || 
			status == Status._1breakshot ||
			status == Status._2turn) {
			Player playerAtTurn = GetPlayerAtTurn ();
			if (playerAtTurn != null) {
				playerAtTurn.didThePreviousShotTimeOut = false;
				didFinishTurnSequence = balls[1].IsSunk() && balls[2].IsSunk() && balls[3].IsSunk();
				if (didFinishTurnSequence) {
					FinishThreeballGame (onGameOver);
				} else {
					if (status == Status._1breakshot) {
						status = Status._1turn;
					}
					// shotcount for next round
					if (status != BilliardGameState.Status.gameOver) {
						GetPlayerAtTurn ().threeballShotCount++;
					}
					// A scratch gives the next shot ball in hand.
					this.isBallInHand = didWhiteballScratch;
					FinishTurn ();
				}
			} else {
				Debug.LogWarning ("error: who's turn is it?");
			}
		} else {
			Debug.LogWarning ("bad state for missing a turn: state=" + status);
		}
	}

	/// <summary>
	/// Single player scores only the challenge, since the result carries no player scores;
	/// multiplayer ends the current half instead.
	/// </summary>
	void FinishThreeballGame(BilliardGameMaster.OnGameOverDelegate onGameOver)
	{
		if (mode == Mode.singlePlayer) {
			winReason = WinReason.regular;
			status = Status.gameOver;
			BilliardsGameResults gameResults = new BilliardsGameResults(GameType.threeball);
			gameResults.threeballChallenge = MaybeHandleThreeballChallenge (winReason);
			if (onGameOver != null) {
				onGameOver (gameResults);
			}
		} else if ( mode == Mode.multiPlayer){
			WinReason winReason_ = WinReason.regular;
			FinishThreeballHalfgame (onGameOver, winReason_);
		}
	}

	/// <summary>
	/// Winners are set before results are compiled, so every player has a gameResult. The balls are
	/// re-racked after the callback.
	/// </summary>
	void SendThreeballScoresAndFinishGame(BilliardGameMaster.OnGameOverDelegate onGameOver, WinReason winReason)
	{
		Threeball_SetWinnersByLookingAtScores();
		status = Status.gameOver;
		this.winReason = winReason;

		BilliardsGameResults gameResults = CompileGameResults ();

		if (onGameOver != null) {
			onGameOver (gameResults);
		}

		RerackThreeballBalls ();
	}

	/// <summary>
	/// Players without a result are logged and left out of the list.
	/// </summary>
	BilliardsGameResults CompileGameResults()
	{
		BilliardsGameResults result = new BilliardsGameResults (gameType.Value);
		List<Scores.Score> playerScores = new List<global::Scores.Score> ();
		foreach (BilliardGameState.Player player in players) {
			if (player.gameResult == null) {
				Debug.LogError ("gameResult is null for player even tho game is over!");
				continue;
			}

			Scores.ScoreType playerResult = ToScoreType(player.gameResult.Value);
			playerScores.Add (new Scores.Score (player.name, playerResult));
		}
		result.playerScores = playerScores;
		return result;
	}

	/// <summary>
	/// Maps each result to its score type one to one.
	/// </summary>
	static Scores.ScoreType ToScoreType(BilliardGameState.Player.GameResult gameResult)
	{
		switch (gameResult) {
		case Player.GameResult.win:
			return global::Scores.ScoreType.Wins;
		case Player.GameResult.loss:
			return global::Scores.ScoreType.Losses;
		case Player.GameResult.draw:
			return global::Scores.ScoreType.Draws;
		case Player.GameResult.forfeit:
			return global::Scores.ScoreType.Forfeits;
		}
		Debug.LogError ("can't happen");
		return Scores.ScoreType.Forfeits;
	}

	/// <summary>
	/// Works only from players[0], so it fits a single-player game. That player's shot count goes
	/// on whichever side of the challenge matches their name; the win reason is stored only for the
	/// invitee. The same object, or null, is returned.
	/// </summary>
	ThreeballChallenge MaybeHandleThreeballChallenge(WinReason? winReason)
	{
		if (this.threeballChallenge != null) {
			Player player = players [0]; // since  single player game this should be right.
			string playersNickname = player.name;
			if (playersNickname == this.threeballChallenge.challengerId) {
				this.threeballChallenge.challengerShotCount = player.threeballShotCount;
			} else if (playersNickname == this.threeballChallenge.inviteeId) {
				this.threeballChallenge.inviteeShotCount = player.threeballShotCount;
				this.threeballChallenge.winReason = winReason;
			} else {
				UnityEngine.Debug.LogError ("can't figure out if player invited or was invited.");
			}
			return this.threeballChallenge;
		}
		return this.threeballChallenge;
	}

	void RerackThreeballBalls()
	{
		// Resets only the three threeball balls at fixed table-local spots; the other balls are
		// left as they are.
		balls[1].ResetAtLocalPosition(new Vector3(-0.5736f, 0.7805f, 0.0014f)); 
		balls[2].ResetAtLocalPosition(new Vector3(-0.6305f, 0.7805f, -0.0315f));
		balls[3].ResetAtLocalPosition(new Vector3(-0.6305f, 0.7805f, 0.0342f) );
	}

	/// <summary>
	/// Fewer shots win, and ties make every tied player a winner. For example, counts of 4
	/// and 7 make slot 1 win, while 5 and 5 give two wins.
	/// </summary>
	void Threeball_SetWinnersByLookingAtScores()
	{
		// Holds the lowest shot count seen so far. Starting at int.MaxValue, the first player
		// always sets it.
		int highestScoreYet = int.MaxValue;
		List<Slot> slotsWithHighestScore = new List<Slot> ();
		foreach (Player player in players) {
			int shotCount = player.threeballShotCount;
			if (shotCount == highestScoreYet) {
				slotsWithHighestScore.Add (player.slot);
			} else if (shotCount < highestScoreYet) {
				highestScoreYet = shotCount;
				slotsWithHighestScore.Clear ();
				slotsWithHighestScore.Add (player.slot);
			}
		}

		foreach (Player player in players) {
			Player.GameResult result = (slotsWithHighestScore.Contains (player.slot)) ? Player.GameResult.win : Player.GameResult.loss;
			player.gameResult = result;
		}
	}

	public int GetThreeballShotcountFor(Slot player)
	{
		// Slot._1 and Slot._2 are 0 and 1, so the slot is used directly as the list index.
		return players [(int)player].threeballShotCount;
	}

	public Player GetOpponent(Player player)
	{
		// Null outside multiPlayer, so single-player callers must expect no opponent.
		if (mode != Mode.multiPlayer) {
			return null;
		} else if( player.slot == Slot._1 ) {
			return players[1];
		} else if( player.slot == Slot._2 ) {
			return players [0];
		} else {
			return null;
		}
	}
		
	public bool ShouldRackForThreeball()
	{
		if (gameType != GameType.threeball) {
			return false;
		}
		Player playerAtTurn = GetPlayerAtTurn ();
		if (playerAtTurn == null) {
			return false;
		}
		// A count of exactly 1 marks the first shot of a player's rack.
		return (playerAtTurn.threeballShotCount == 1);
	}

	internal bool WasBallInHandLastRound()
	{
		// Returns the kitchen flag that the last FinishTurn stored.
		return needsToShootFromKitchen;
	}

	#region eightball
	internal bool AreSuitsAssigned()
	{
		// Checks only players[0].
		Suit? suitAtTurn = players [0].suit;
		return suitAtTurn != null;
	}
	#endregion

	#region challenge

	internal bool IsWaitingForPlayerToDecide(string nickname)
	{
		return requesters.Contains (nickname);
	}

	#endregion

	public enum RematchRequest {undefined, rematchDenied, rematchRequested}
	public enum PlayerPerspective{self, opponent}
	/// <summary>
	/// The integer values 0 and 1 match the positions in players.
	/// </summary>
	public enum Slot {_1, _2}
	// definition of Suit Enum must match gamestate dictionary!
	public enum Suit{solid, striped}

	public class Player { // to allow more players in the future
		public string name;
		public Slot slot;

		// threeball values
		public int threeballShotCount;

		//eightball values
		public enum GameResult {win, loss, draw, forfeit}
		public Suit? suit;
		public GameResult? gameResult;

		// rematch or restart buttons
		public RematchRequest rematchRequest;

		public bool didThePreviousShotTimeOut;

		/// <summary>
		/// Leaves every field at its default: rematchRequest is undefined and the nullable fields
		/// are null.
		/// </summary>
		public Player()
		{
			
		}

		public Player(string name, Slot slot)
		{
			this.name = name;
			this.slot = slot;
			rematchRequest = RematchRequest.undefined;
			this.threeballShotCount = 0;
			gameResult = null;
			didThePreviousShotTimeOut = false;
			suit = null;
		}

		/// <summary>
		/// Equality and the hash code depend only on slot, so two players in the same slot are
		/// equal whatever their names; the timeout check relies on this.
		/// </summary>
		public override bool Equals(object o)
		{
			if (o == null) {
				return false;
			} else if (!(o is Player)) {
				return false;
			} else {
				return this.slot == ((Player)o).slot;
			}
		}

		public override int GetHashCode()
		{
			return this.slot.GetHashCode ();
		}

		/// <summary>
		/// Copies every field into a new Player.
		/// </summary>
		public static Player CopyOf(Player old)
		{
			Player new_ = new Player (old.name, old.slot);
			new_.rematchRequest = old.rematchRequest;
			new_.threeballShotCount = old.threeballShotCount;
			new_.gameResult = old.gameResult;
			new_.suit = old.suit;
			new_.didThePreviousShotTimeOut = old.didThePreviousShotTimeOut;
			return new_;
		}
	}
}

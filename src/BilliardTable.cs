/*
 * Binds one billiard table object in the scene to its shared game state and to a BilliardsPhysics
 * instance that moves and draws the balls. Network state arrives through OnGameStateChanged. If a
 * handler is set in onGameStateWasChangedOnMaster, the state goes to that handler. Otherwise the
 * table re-racks and places each ball from the state itself. Shots, ball placement and physics
 * callbacks all pass straight through to the physics object. BilliardTables calls back into this
 * class when a player walks away or is kicked out.
 */
using UnityEngine;

using JsonFx.Json;

using ExitGames.Client.Photon;


public class BilliardTable
{
    private BilliardGameState billiardGameState;

    private GameObject rootGameObject;
    private GameObject raycastColliderGameObject;

	/// <summary>
	/// When set, incoming states go here instead of moving the balls locally;
	/// BilliardTables.EndKickPlayerOutOfGame clears it, so the table goes back to placing balls
	/// itself.
	/// </summary>
	public System.Action<BilliardGameState> onGameStateWasChangedOnMaster;

    private BilliardTables billiardTables;

	public BilliardsPhysics billiardsPhysics;

	private GameBoss.SetGameStateOnMasterDelegate setGameStateOnMasterDelegate;

	private const int BALL_COUNT = 16;


	public BilliardTable(BilliardTables billiardTables, string gameObjectName, int tableIndex, BilliardGameState billiardGameState)
	{
        this.billiardTables = billiardTables;
        // The table root is looked up by scene name, so a missing object throws on the next line.
        this.rootGameObject = GameObject.Find(gameObjectName);
        this.tableIndex = tableIndex;
		// The player clicks this outside collider; IsParentOfThisColliderGameObject compares
		// against it to map a click back to this table.
		this.raycastColliderGameObject = this.rootGameObject.transform.Find("TableGroupSimple/outsideCollider").gameObject;

		string innerBoardName = string.Format("PoolTable{0}Top", tableIndex);
        this.billiardsPhysics = new BilliardsPhysics (innerBoardName, tableIndex, BALL_COUNT); // physics object must always exist, if for nothing else, so it can rack the balls
		// Starts as a no-op until SetPhysicsCallbacks installs the real handlers.
		this.billiardsPhysics.OnAllBallsStoppedCallback = delegate{};


		this.billiardGameState = billiardGameState;
	}

	public int tableIndex {get;private set;}

	public bool IsParentOfThisColliderGameObject (GameObject colliderGameObject)
	{
		return (raycastColliderGameObject == colliderGameObject);
	}

	public void OnGameStateChanged (BilliardGameState gameState)
	{
        if (PhotonNetwork.room == null)
        {
            return;
        }

        // States are applied only in rooms whose name starts with "breakers", in any letter case;
        // in any other room, or with no room, the stored state is left unchanged.
        if (!PhotonNetwork.room.name.ToLower().StartsWith("breakers"))
        {
            return;
        }

        this.billiardGameState = gameState;
        if (this.onGameStateWasChangedOnMaster != null)
        {
            this.onGameStateWasChangedOnMaster(gameState);
        }
        else
        {
            this.UpdateBallPositions(gameState);
        }

	}

	public string GetStateString()
	{
		return "Mode: " + billiardGameState.mode.ToString ();
	}
	
	public BilliardGameState.Mode GetGameMode()
	{
		return this.billiardGameState.mode;
	}

	public BilliardGameState GetBilliardGameState()
	{
		return this.billiardGameState;
	}

	public Vector3 GetPosition()
	{
		return this.rootGameObject.transform.position;
	}

	public void DisableSimpleTable()
	{
		this.rootGameObject.SetActive (false);
	}

	public GameObject GetRootGameObject()
	{
		return this.rootGameObject;
	}

	public void MakeVisible()
	{
		this.rootGameObject.SetActive(true);
	}

	public bool IsBlocked(string nickname)
	{
		return this.billiardGameState.IsBannedFromGame(nickname);
	}

	public bool WasThisPlayerAccepted(string nickname)
	{
		// Accepted means the game is at the break shot or in normal turns and the nickname is
		// already in the player list.
		BilliardGameState currentGameState = this.GetBilliardGameState();
		
		return (((currentGameState.status == BilliardGameState.Status._1breakshot) || (currentGameState.status == BilliardGameState.Status._2turn))
			&& (currentGameState.GetPlayer(nickname) != null));
	}

	public bool IsGameDead()
	{
		return this.GetBilliardGameState().IsGameDead();
	}


	public void EndKickPlayerOutOfGame()
	{ 
		this.billiardTables.EndKickPlayerOutOfGame();
	}

	/// <summary>
	/// An open mode counts as empty even if players are still listed.
	/// </summary>
	public bool IsEmpty()
	{
		return GetBilliardGameState().mode == BilliardGameState.Mode.open;
	}
	
	public static GameObject[] GetBallGameObjectsFromTableRoot(Transform tableRootTransform)
	{
		// The array always holds 16 entries, looked up as children of "Balls" named "0" to "15".
		GameObject[] balls = new GameObject[16];
		Transform ballParentTransform = tableRootTransform.FindChild("Balls");
		for (int i=0; i<balls.Length; i++)
			{
				Transform t = ballParentTransform.FindChild(""+i);
				if (t==null){Debug.LogError("ball object not found");}
				balls[i] = t.gameObject;
		}
		return balls;
	}
	
	public void WalkAwayFromTable ()
	{
		this.billiardTables.WalkAwayFromTable(this.billiardGameState);
	}

	public void UpdatePhysics(bool bWithPrejudice)
	{
		// Passing true forces a render even when the balls are at rest; FixedUpdate passes false,
		// so idle tables are not redrawn.
		if(bWithPrejudice || this.billiardsPhysics.fBallsAreInMotion)
		{
			this.billiardsPhysics.RenderBilliardsTable();
		}
	}

	public GameObject[] GetBallGameObjects()
	{
		return this.billiardsPhysics.GetBalls();
	}

	internal void Shoot(BilliardsPlayerAction playerAction)
	{
		if (playerAction.shotType == BilliardsPlayerAction.ShotType.whiteballPlacement)
		{
			Debug.LogError("Whiteball placement in shoot?");
		}
		else 
		{
			bool isBreakShot = playerAction.shotType == BilliardsPlayerAction.ShotType.breakShot;
			float powerModifier;

			if (isBreakShot && (this.billiardGameState.gameType.Value == BilliardGameState.GameType.eightball))
			{
                // Only the break in eightball gets the stronger modifier. Every other shot,
                // including breaks in other game types, uses -10.
                powerModifier = -25.0f; // use this to generate the player action
			}
			else 
			{
                powerModifier = -10.0f; // use this to generate the player action
			}

			// The direction is flattened onto the table plane (x, z) and normalised, so its length
			// only sets the power. Example: a direction of length 2 on an eightball break gives
			// scaleV = 2 * -25 = -50.
			Vector2 direction2D = new Vector2(playerAction.direction.x, playerAction.direction.z);
            float scaleV = playerAction.direction.magnitude * powerModifier;

			this.billiardsPhysics.Shoot(direction2D.normalized, playerAction.hitpoint, scaleV, isBreakShot);
		}
	}

	public void SetPhysicsCallbacks(
				BilliardsPhysics.OnAllBallsStopped onAllBallsStopped,
				BilliardsPhysics.OnBallSunk onBallSunk,
				BilliardsPhysics.OnBallPocketingStart onBallPocketingStart,
				BilliardsPhysics.OnCollision onCollision)
	{
		this.billiardsPhysics.OnAllBallsStoppedCallback = onAllBallsStopped;
		this.billiardsPhysics.OnBallSunkCallback = onBallSunk;
		this.billiardsPhysics.OnCollisionCallback = onCollision;
		this.billiardsPhysics.OnBallPocketingStartCallback = onBallPocketingStart;
	}

	public void PlaceBall(int ballIndex, Vector3 position)
	{
		this.billiardsPhysics.PlaceBall(ballIndex, position);
	}
    public Vector3 GetBallPosition(int ballIndex)
    {
        return this.billiardsPhysics.GetBall(ballIndex).transform.position;
	}
	
	public void DisableBall(int ballIndex)
	{
		this.billiardsPhysics.DisableBall(ballIndex);
	}

	public void UpdateBallPositions(BilliardGameState gameState)
	{
		// A fresh break, or a threeball game that asks for a rack, only re-racks; individual ball
		// positions in the state are ignored.
		if (gameState.status == BilliardGameState.Status._1breakshot || gameState.ShouldRackForThreeball())
		{
			BilliardGameState.GameType gameType = gameState.gameType.Value;
			this.billiardsPhysics.Rack(gameType);
			return;
		}

		// A state without a game type is treated as eightball.
		BilliardGameState.GameType gameType3 = gameState.gameType.HasValue ? gameState.gameType.Value : BilliardGameState.GameType.eightball;

		if (gameType3 == BilliardGameState.GameType.threeball)
		{
			Debug.LogWarning("Racking for 3BALL in UpdateBallPositions " + System.DateTime.Now);
		}

		this.Rack(gameType3); // this was here before to fix the disappearing left side of the eightball table, not sure why it is still needed
		

		// Positions are stored relative to the table root and converted to world space. The cue
		// ball (index 0) is placed unless it is in hand. Every other ball is placed only while its
		// status is inGame; otherwise it is disabled.
		for (int i=0; i<gameState.balls.Length; i++)
		{
			RollingBall ball = gameState.balls[i];
			Vector3 worldPosition = this.rootGameObject.transform.TransformPoint(ball.localPosition);

			if ((i != 0 && ball.status == RollingBall.Status.inGame) || (i == 0 && !gameState.isBallInHand))
			{
				// place
				this.billiardsPhysics.PlaceBall(i, worldPosition);
			}
			else
			{
				// disable
                this.billiardsPhysics.DisableBall(i);
			}
		}

	}


	public void Rack(BilliardGameState.GameType? gameType)
	{
		this.billiardsPhysics.Rack(gameType);
	}

	

}

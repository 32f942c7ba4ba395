/*
 * Owns one BilliardTable per game state, named "BilliardTable" plus its index, and at most one
 * BilliardBoss for the table where the local player is involved. A boss is created in four ways:
 * on construction if the player already takes part somewhere, by SetTableGameState when a state
 * lists the player, by the per-frame join poll once a join request is accepted, or by StartGame.
 * EndKickPlayerOutOfGame tears the boss down. The frame, late, fixed and GUI calls from the host
 * are forwarded to the boss. FixedUpdate also steps physics on every table that is in use and not
 * dead.
 */
using UnityEngine;


public class BilliardTables 
{
	public BilliardTable[] tables;
	private BilliardHallGui billiardHallGui;
	public BilliardBoss billiardBoss;
	private GameBoss gameBoss;
	private BilliardTable billiardTableToJoin;

	public BilliardTables(GameBoss gameBoss, BilliardGameState[] gameStates)
	{
		this.tables = new BilliardTable[gameStates.Length];

		for (int i=0; i<this.tables.Length; i++)
		{
			this.tables[i] = new BilliardTable(this, "BilliardTable"+i, i, gameStates[i]);
		}


		this.billiardHallGui = new BilliardHallGui(this, gameBoss);
        this.gameBoss = gameBoss;

        // Must run after gameBoss is assigned, because it reads the local nickname through it.
        this.MaybeContinueGame();
    }

    /// <summary>
    /// Resumes a game the local player already takes part in. It builds the boss and continues the
    /// game, then walks away at once. That disables the boss and turns the avatar camera back on,
    /// so the player stays in the hall until they click the table.
    /// </summary>
    private void MaybeContinueGame()
    {
        string nickName = this.gameBoss.GetNickname ();
        BilliardTable billiardTable = this.GetTableWherePlayerIsPlaying(nickName);
        if (billiardTable != null)
        {
            string theDebug = "In MaybeContinueGame, creating billiard boss for " + nickName;
            if (billiardTable.GetBilliardGameState().players.Count == 2)
            {
                theDebug += " and " + billiardTable.GetBilliardGameState().players[0] + " and " + billiardTable.GetBilliardGameState().players[1];
            }
            else if (billiardTable.GetBilliardGameState().players.Count == 1)
            {
                theDebug += " and " + billiardTable.GetBilliardGameState().players[0];
            }
            L.i(theDebug);
            this.billiardBoss = new BilliardBoss(this.gameBoss, billiardTable, billiardTable.GetBilliardGameState());
            this.billiardBoss.ContinueGame();
            this.WalkAwayFromTable(billiardTable.GetBilliardGameState());
        }
    }

    /// <summary>
    /// Returns the first table, in index order, whose state lists the nickname as a participant, or
    /// null if none does.
    /// </summary>
    private BilliardTable GetTableWherePlayerIsPlaying(string nickname)
    {
        foreach (BilliardTable billiardTable in this.tables) {
            if (billiardTable.GetBilliardGameState().IsParticipant(nickname))
            {
                return billiardTable;                   
            }
        }
        return null;
    }

    /// <summary>
    /// An incoming state that lists the local player creates a boss for that table if none exists
    /// yet, so the first state from the network can also pull the local player in.
    /// </summary>
    public void SetTableGameState(int tableIndex, BilliardGameState gameState)
	{
		var newTable = this.tables[tableIndex];
		// The table takes the new state first, so any handler set on the table sees it before a
		// boss could be created below.
		newTable.OnGameStateChanged(gameState);

		// The null-boss check keeps later states for the same table from creating a second boss.
		if (this.billiardBoss == null && gameState.IsParticipant(this.gameBoss.GetNickname()))
        {
            L.i("SetTableGameState: Putting the player into the game.. ");
            string debugMessage = "In SetTableGameStatecreating billiard boss for " + Hotspot.SurrealPlayerName;
            if (newTable.GetBilliardGameState().players.Count == 2)
            {
                debugMessage += " and " + newTable.GetBilliardGameState().players[0] + " and " + newTable.GetBilliardGameState().players[1];
            }
            else if (newTable.GetBilliardGameState().players.Count == 1)
            {
                debugMessage += " and " + newTable.GetBilliardGameState().players[0];
            }
            L.i(debugMessage);
            this.billiardBoss = new BilliardBoss(this.gameBoss, newTable, gameState);
            this.billiardBoss.ContinueGame();
            this.WalkAwayFromTable(gameState);
        }
	}

	/// <summary>
	/// A click on the boss's own table counts as a click on the current game. Otherwise the first
	/// table owning the collider is passed to the hall GUI. A collider that belongs to no table is
	/// ignored.
	/// </summary>
	public void OnTableColliderClicked(GameObject colliderGameObject)
	{
		bool isClickOfCurrentGameTable = true;
		
		if (this.billiardBoss == null)
		{
			isClickOfCurrentGameTable = false;
		}
		else if (!this.billiardBoss.ContainsThisColliderObject(colliderGameObject))
		{
			isClickOfCurrentGameTable = false;
		}
		
		if (isClickOfCurrentGameTable)
		{
			this.OnCurrentGameTableClicked(); // this means we're clicking the table where our game is
		}
		else 
		{
			foreach (BilliardTable billiardTable in this.tables)
			{
				if (billiardTable.IsParentOfThisColliderGameObject(colliderGameObject))
				{
					this.OnOtherGameTableClicked(billiardTable);
						
					break;
				}
			}
		}
	}

	private void OnOtherGameTableClicked(BilliardTable table)
	{
		this.billiardHallGui.OnTableClicked(table);
	}

	/// <summary>
	/// Callers reach this only when billiardBoss is non-null.
	/// </summary>
	private void OnCurrentGameTableClicked()
	{		
		if (billiardBoss.ShouldPlayerBoardTheGameInstantly())
		{
			this.SwitchCameraToGame();
		}
		else 
		{
			this.billiardHallGui.OnTableClicked(billiardBoss.GetBilliardTable());
		}

	}

	public void OnGUI ()
	{
		if (this.billiardBoss != null)
		{
			this.billiardBoss.OnGUI();
		}
	}

	/// <summary>
	/// Four fixed buttons for indexes 0 to 3, each 0.1 wide and 0.08 tall, stacked down the left
	/// edge. Button k has its top at k * 0.08.
	/// </summary>
	private void DrawButtonsForTables()
	{
		float buttonFactor = 0.08f;
		if (GUI.Button (GuiTools.GetRelativeRect (0.0f, 0.0f * buttonFactor, 0.1f, buttonFactor), "Table0")) 
		{
			this.OnTableClicked(0);
		}
		
		if (GUI.Button (GuiTools.GetRelativeRect (0.0f, 1.0f * buttonFactor, 0.1f, buttonFactor), "Table1")) 
		{
			this.OnTableClicked(1);
		}
		
		if (GUI.Button (GuiTools.GetRelativeRect (0.0f, 2.0f * buttonFactor, 0.1f, buttonFactor), "Table2")) 
		{
			this.OnTableClicked(2);
		}
		
		if (GUI.Button (GuiTools.GetRelativeRect (0.0f, 3.0f * buttonFactor, 0.1f, buttonFactor), "Table3")) 
		{
			this.OnTableClicked(3);
		}
	}

	/// <summary>
	/// With a boss, only a click on that boss's table does anything; clicks on other tables are
	/// ignored. Without a boss, the click starts an eightball game on that table.
	/// </summary>
	public void OnTableClicked(int tableIndex)
	{
		if (this.billiardBoss != null)
		{
            if (this.billiardBoss.GetBilliardTable().tableIndex == tableIndex)
            {
                this.OnCurrentGameTableClicked();
            }
		} 
		else 
		{
            this.StartGame(this.tables[tableIndex], BilliardGameState.GameType.eightball, Hotspot.SurrealPlayerName);
		}
	}

	public void OnUpdate()
	{
		if (this.billiardBoss != null)
		{
			this.billiardBoss.Update();
		}

		this.CheckTableThatWeAreTryingToJoin();
	}

	/// <summary>
	/// Polled every frame while a join request is pending. Acceptance joins the game, and a ban
	/// reports the rejection in chat using the first player's name. Both clear the pending table;
	/// any other state keeps waiting.
	/// </summary>
	private void CheckTableThatWeAreTryingToJoin()
	{
		if (this.billiardTableToJoin != null)
		{

			if (this.billiardTableToJoin.WasThisPlayerAccepted(this.gameBoss.GetNickname()))
			{
				this.ActuallyJoinTheGame(this.billiardTableToJoin);
				this.billiardTableToJoin = null;
			}
            else if (this.billiardTableToJoin.IsBlocked(this.gameBoss.GetNickname()))
            {
				BilliardGameState billiardGameState = billiardTableToJoin.GetBilliardGameState();
				string usernameBeingSearchedFor = billiardGameState.players[0].name;
                this.gameBoss.GetChatManager().AddLine (SuiteExtensions.F("@ has rejected your request to join the game", usernameBeingSearchedFor));
                this.billiardTableToJoin = null;
            }
        }
    }

	private void ActuallyJoinTheGame(BilliardTable billiardTableToJoin)
	{
        string theDebug = "in ActuallyoinGame creating billiard boss for " + Hotspot.SurrealPlayerName;
        if (billiardTableToJoin.GetBilliardGameState().players.Count == 2)
        {
            theDebug += " and " + billiardTableToJoin.GetBilliardGameState().players[0] + " and " + billiardTableToJoin.GetBilliardGameState().players[1];
        }
        else if (billiardTableToJoin.GetBilliardGameState().players.Count == 1)
        {
            theDebug += " and " + billiardTableToJoin.GetBilliardGameState().players[0];
        }
        L.i(theDebug);
        this.billiardBoss = new BilliardBoss(this.gameBoss, billiardTableToJoin, billiardTableToJoin.GetBilliardGameState());
		this.billiardBoss.ContinueGame();

		// Unlike MaybeContinueGame, the joining player enters the game view directly, and the
		// avatar camera is switched off.
		this.billiardBoss.EnterGame();	

		this.gameBoss.SetAvatarCameraEnabledNess(false);


	}
	
	internal void LateUpdate()
	{
		if (this.billiardBoss != null)
		{
			this.billiardBoss.LateUpdate();
		}
	}
	
	internal void FixedUpdate()
	{	
		foreach (BilliardTable billiardTable in this.tables)
		{
			// Open or dead tables are skipped. UpdatePhysics(false) redraws only while balls are
			// moving.
			if (!billiardTable.IsEmpty() && !billiardTable.IsGameDead())
			{
				billiardTable.UpdatePhysics(false);
			}
		}
	}

	internal void OnDrawGizmos()
	{

	}

	internal bool IsLocalPlayerInAGame()
	{
		// Having a boss alone is not enough; the local name must also be in that game's player
		// list.
		bool playerIsInAGame = (this.billiardBoss != null);

		if (playerIsInAGame)
		{
            playerIsInAGame = this.billiardBoss.GetGameState().IsNicknameInPlayersList(Hotspot.SurrealPlayerName);
		}
		return playerIsInAGame;
	}

	/// <summary>
	/// Returns false only when the player is already in a game. It returns true even when no
	/// request was sent, because the hosting player is offline or the game cannot be joined.
	/// </summary>
	internal bool JoinGame(BilliardTable billiardTable)
	{
		if (this.IsLocalPlayerInAGame())
		{
			return false;
		}

		BilliardGameState gameState = billiardTable.GetBilliardGameState();

		if (gameState.CanPlayerJoinThisGame(this.gameBoss.GetNickname())) 
		{
            if (SurrealsPhotonUtils.IsPlayerConnected(gameState.GetNameOfHostingPlayer()))
            {
                this.SendJoinGameRequest(billiardTable, gameState);
            }
            else
            {
                this.gameBoss.ShowLocalGameMessage(R.String.LOCAL_HOSTING_PLAYER_HAS_DISCONNECTED);
            }
		} 
		else 
		{
			Debug.LogError("Could not join game. Game is not a multiplayer game or is in wrong status. mode:" + gameState.mode + " status: " + gameState.status);
		}


		return true;
	}

	private void SendJoinGameRequest(BilliardTable billiardTable, BilliardGameState gameState)
	{
		string nickname = this.gameBoss.GetNickname();
		this.gameBoss.rpc.CallRPC_SendBilliardClientOp(billiardTable.tableIndex, nickname, BilliardClientOperation.tryToJoinGame);
		// Recording the table starts the per-frame acceptance poll in
		// CheckTableThatWeAreTryingToJoin.
		this.billiardTableToJoin = billiardTable;
	}
	
	internal bool StartGame(BilliardTable billiardTable, BilliardGameState.GameType gameType, string invitee)
	{
		if (this.billiardBoss != null)
		{
			Debug.LogError("Can't join game: There's an existing one at table #");
		}
		else 
		{
		
			BilliardGameState gameState = billiardTable.GetBilliardGameState();
			// A game starts only on an open table or over a dead game; it returns true only in
			// that case.
			if (gameState.mode == BilliardGameState.Mode.open || gameState.status == BilliardGameState.Status.deadGame)
			{
                string theDebug = "inStart Gamecreating billiard boss for " + Hotspot.SurrealPlayerName;
                if (billiardTable.GetBilliardGameState().players.Count == 2)
                {
                    theDebug += " and " + billiardTable.GetBilliardGameState().players[0] + " and " + billiardTable.GetBilliardGameState().players[1];
                }
                else if (billiardTable.GetBilliardGameState().players.Count == 1)
                {
                    theDebug += " and " + billiardTable.GetBilliardGameState().players[0];
                }
                L.i(theDebug);
                this.billiardBoss = new BilliardBoss(this.gameBoss, billiardTable, gameState);
				this.billiardBoss.StartGame(gameType, invitee);
				this.billiardBoss.EnterGame();

				this.gameBoss.SetAvatarCameraEnabledNess(false);


				return true;
			}
			else 
			{
				Debug.LogError("Game was not open!");
			}
		}
		return false;

	}

	/// <summary>
	/// Expects an active boss. Clearing the table handler first returns ball placement to the
	/// table. The boss is then quit and dropped, and the table is shown again.
	/// </summary>
	public void EndKickPlayerOutOfGame()
	{
		this.gameBoss.SetAvatarCameraEnabledNess(true);


		BilliardTable billiardTable = this.billiardBoss.GetBilliardTable();

		billiardTable.onGameStateWasChangedOnMaster = null;


		this.billiardBoss.QuitGame();
		this.billiardBoss = null;
		billiardTable.MakeVisible();
	}

	public bool IsThisMyGame(BilliardTable billiardTable)
	{
		// Throws if called while no boss exists.
		return (this.billiardBoss.GetBilliardTable() == billiardTable);
	}


	public void SwitchCameraToGame ()
	{
		this.billiardBoss.EnterGame();

		this.gameBoss.SetAvatarCameraEnabledNess(false);
	}
	

	public void WalkAwayFromTable(BilliardGameState billiardGameState)
	{
		if (this.billiardBoss != null)
		{
	    	this.billiardBoss.Disable();
		}

        // Once a game is dead, empty or over, each listed player's nav agent that can be found is
        // told to leave its billiard pose.
        if (billiardGameState.status == BilliardGameState.Status.deadGame || billiardGameState.status == BilliardGameState.Status.emptyTable || billiardGameState.status == BilliardGameState.Status.gameOver)
		{
			foreach (BilliardGameState.Player player in billiardGameState.players)
			{
				SurrealNavAgent navAgent = SurrealNavAgent.GetSurrealNavAgentByName(player.name);
				if (navAgent != null)
				{
					navAgent.MakeBilliardMove(SurrealNavAgent.BilliardMoves.no_billiard,null,null);
				}
				Debug.LogWarning("here's our Q to kill cue");
			}
		}

		this.gameBoss.SetAvatarCameraEnabledNess(true);
    }

	public void OnActorDestinationReceived(int tableIndex, BilliardGameState.Slot playerEnum, BilliardActorDestination actorDestination)
	{
		// Destinations for any table other than the boss's are only logged.
		if (this.billiardBoss != null && tableIndex == this.billiardBoss.GetBilliardTable().tableIndex)
		{
			this.billiardBoss.OnActorDestinationReceived(playerEnum, actorDestination);
		}
		else
		{
			L.i("Actor destination received but table is not an active table: tableIndex=#@", tableIndex);
		}
	}

}

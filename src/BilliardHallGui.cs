/*
 * Turns clicks on billiard tables into message boxes and routes the answers to BilliardTables.
 * Each box carries the table index as its key string, which the callbacks turn back into a table
 * through TableFromIndex, and every callback closes its own box. The clicked table's state and
 * whether the local player is already seated decide between a game-type menu, a join request, a
 * rejection notice or an information box. Choosing the friend challenge builds a thumbnail atlas
 * and parallel name and id lists for a list box whose selection starts a three-ball game against
 * that friend.
 */
using UnityEngine;
using System;
using static SurrealNavAgent;

public class BilliardHallGui {
    public static bool isLogVisible;
    BilliardTables billiardTables;
    GameBoss gameBoss;

    public BilliardHallGui (BilliardTables billiardTables,GameBoss gameBoss) {
        this.billiardTables = billiardTables;
        this.gameBoss = gameBoss;
    }

    /// <summary>
    /// Callback for persistent prefab <join game> message box. 
    /// </summary>
    private void JoinGameActualChoice (MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        // Choice 0 is the first button, "Join", of the "Join,Cancel" box built below.
        if (iChoice == 0) {
            billiardTables.JoinGame( TableFromIndex(strKey) );
        }
        Surreal.CloseMessageBox(JoinGameActualChoice, mbLevel);
    }

    /// <summary>
    /// Callback for persistent prefab <refused game join> message box. 
    /// </summary>
    private void ShowGameRequestDialogChoice (MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(ShowGameRequestDialogChoice, mbLevel);
    }

    /// <summary>
    /// Displays a dialog which lets the player opt in/out of the game in progress, 
    /// or tells the user that they have been rejected from the game.
    /// </summary>
    private void ShowJoinRequestDialogOrRejectedMessage(BilliardTable table) {
        string playerName = gameBoss.GetNickname();
        BilliardGameState gameState = table.GetBilliardGameState();
        string hostingPlayer = gameState.GetNameOfHostingPlayer();
        // A player who cannot join is either banned by the host or still awaiting the host's
        // answer; any other case leaves the message empty.
        if (gameState.CanPlayerJoinThisGame(playerName) == false) {
            string query = string.Empty;
            if (gameState.IsBannedFromGame(playerName)) {
                query = string.Format ("{0}'s game.\n{0} has rejected your join request.\n", hostingPlayer);
            } else if (gameState.IsWaitingForPlayerToDecide(playerName)) {
                query = string.Format ("{0}'s game.\n{0} has yet to answer your join request.\n", hostingPlayer);
            } else {
                Debug.LogError("This shouldn't ever happen.");
            }
            Surreal.ShowMessageBox(ShowGameRequestDialogChoice,"",query, playerName,null,MessageBox.MessageBoxType.OK,MessageBox.MessageBoxLevel.Important,MessageBox.MessageBoxIcon.Attention,null, null, null);
        } else {
            string query = string.Format( "Play a game of billiards with {0}?", hostingPlayer );
            // The table index goes in as the key so JoinGameActualChoice can find the table again.
            Surreal.ShowMessageBox(JoinGameActualChoice, "Game On", query, table.tableIndex.ToString(), null,
                         MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.Confirm, 
                         MessageBox.MessageBoxIcon.Question, "Join,Cancel", "#736c40", null);
        }
    }

    private BilliardTable TableFromIndex(string sIndex) {
        int iIndex = 0;
        BilliardTable table = null;
        
        // Any failure, such as a non-numeric key or an index outside tables, is swallowed and
        // gives null.
        try {
            iIndex = Convert.ToInt32(sIndex);
            table = billiardTables.tables[iIndex];
            
        } catch {
        }
        return table;    
    }

    private void PickGameType (MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        // Indices follow the freeform choice string in OnTableClicked: 0 Eight-Ball, 1 Three-Ball,
        // 2 friend challenge, 3 Cancel, which this test filters out.
        if (iChoice < 3) {
            BilliardTable table = TableFromIndex(strKey);
            if (table != null) {
                switch(iChoice) {
                case 0:
                    // Passes no user id, unlike the friend challenge path in SelectedFriends.
                    billiardTables.StartGame( table, BilliardGameState.GameType.eightball, null );
                    break;
                case 1:
                    billiardTables.StartGame( table, BilliardGameState.GameType.threeball, null );
                    break;
                case 2:
                    StartThreeballInvitation( table );
                    break;
                }
            }
        }
        Surreal.CloseMessageBox(PickGameType, mbLevel);
    }

    /// <summary>
    /// Callback for persistent prefab <already in a game> message box. 
    /// </summary>
    private void InGameNotificationChoice (MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(InGameNotificationChoice, mbLevel);
    }

    /// <summary>
    /// Callback for showing a multi-player game in progress. 
    /// </summary>
    private void JoinGameInformationChoice (MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(JoinGameInformationChoice, mbLevel);
    }

    /// <summary>
    /// Processes an ingame clicked on a billiard table.
    /// </summary> 
    public void OnTableClicked( BilliardTable table ) {
        BilliardGameState gameState = table.GetBilliardGameState();

        if( billiardTables.IsLocalPlayerInAGame() ) {
            if( billiardTables.IsThisMyGame(table) ) {
                // Clicked my game
                if ( table.IsGameDead() ) {
                }
            } else {
                // Clicked another game
                Surreal.ShowMessageBox(InGameNotificationChoice,"","Currently in a game.  Please leave your game first.", Hotspot.SurrealPlayerName, null,
                    MessageBox.MessageBoxType.OK, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Attention, "", "#736c40", null);
            }
        } else {
            // Player isn't playing in a game
            if ( gameState.IsGameDead() || gameState.mode == BilliardGameState.Mode.open ) {
                // Reached for dead or open tables; the order of these options fixes the choice
                // indices PickGameType switches on.
                string sChoices = "Eight-Ball, Three-Ball, Three-Ball: Challenge a facebook friend, Cancel";
                Surreal.ShowMessageBox( PickGameType, "Pick game type:", "", table.tableIndex.ToString(), null,
                         MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Normal, MessageBox.MessageBoxIcon.Question, sChoices, "#736c40", null);
            } else
            if ( gameState.mode == BilliardGameState.Mode.singlePlayer ) {
                // A single-player game leads to the join request or, if joining isn't allowed, a
                // notice explaining why.
                ShowJoinRequestDialogOrRejectedMessage(table);
            } else 
            if ( gameState.mode == BilliardGameState.Mode.multiPlayer && gameState.IsGameInProgress() ) {
                // No interaction for games in progress.
                string whitePlayer = gameState.players[0].name;
                // Reads the first two player slots, so a multi-player state is expected to hold at
                // least two players here.
                string redPlayer = gameState.players[1].name;
                string query = string.Format( "@-Game in progress:\n@ vs. @".F( "" + gameState.gameType, whitePlayer, redPlayer ) );
                Surreal.ShowMessageBox(JoinGameInformationChoice,"",query, Hotspot.SurrealPlayerName,null,MessageBox.MessageBoxType.OK,MessageBox.MessageBoxLevel.Normal,MessageBox.MessageBoxIcon.Information,"", "#736c40", null);
            }
        }
    }

    /// <summary>
    /// Lets the player pick a friend to challenge to a three-ball game on the table.
    /// </summary> 
    private void StartThreeballInvitation( BilliardTable table ) {
        ShowFacebookDialogList( table.tableIndex );
    }


    /// <summary>
    /// Parallel arrays: index i holds the name and id of the i-th friend, resized each time the
    /// list is built so the list box selection indexes straight into theUserIDList.
    /// </summary>
    string[] theList = new string[0];
    string[] theUserIDList = new string[0];

    private void SelectedFriends(string strKey, int iItemCount, int[] aiChoices)
    {
        if (aiChoices != null) {
            Debug.LogWarning( "got "+iItemCount + " and " + aiChoices.Length );
            // Only the first selected index is used; the key string maps back to the table the
            // challenge was started from.
            string userID = theUserIDList[aiChoices[0]];
            billiardTables.StartGame( TableFromIndex(strKey), BilliardGameState.GameType.threeball,userID );

        }
        Surreal.CloseListbox (SelectedFriends);
    }


    /// <summary>
    /// Packs every friend thumbnail into one atlas, one row per atlas width at 64 pixels; 64 or
    /// more friends double it to 1024 square.
    /// </summary>
    private void ShowFacebookDialogList (int iIndex)
    {
        Array.Resize<string>( ref theList, FBRouter.FBFriendsList.data.Count );
        Array.Resize<string>( ref theUserIDList, FBRouter.FBFriendsList.data.Count );

        // iExtend is the number of 64-pixel cells per row and column: 8 gives a 512-pixel atlas of
        // 64 cells, 16 a 1024-pixel atlas of 256.
        int iExtend = 8;
        if (FBRouter.FBFriendsList.data.Count >= 64)
            iExtend = 16;

        Texture2D newTex = new Texture2D( 64*iExtend,64*iExtend );
        // Every pixel starts as Color.clear, so cells without a thumbnail stay transparent.
        Color[] cBlack = new Color[64*iExtend*64*iExtend];
        for (int iBlack=0; iBlack<cBlack.Length;iBlack++)
            cBlack[iBlack] = Color.clear;

        newTex.SetPixels(cBlack);

        int iX=0;
        int iY=0;


        for (int i=0;i<FBRouter.FBFriendsList.data.Count;i++) {
            FBRouter.Friend fFriend = FBRouter.FBFriendsList.data[i];
            Debug.LogWarning ("adding " + fFriend.name);

            // A friend whose door image isn't loaded gets an empty cell; thumbnails larger than
            // 64 pixels overrun their cell.
            if (UserDoorSigns.FriendDoorImages.ContainsKey(fFriend.id)) {
                Texture2D thumbTex = (Texture2D)UserDoorSigns.FriendDoorImages[fFriend.id];
                Color[] cTex = thumbTex.GetPixels();
                int iThumbX = (iX%iExtend) * 64;
                // Rows fill from the top because texture y grows upward: with iExtend 8, friend 10
                // lands at column 2, row 1, so x is 128 and y is 448 - 64 = 384.
                int iThumbY = ((iExtend-1)*64) - (iY%iExtend) * 64;
                newTex.SetPixels(iThumbX, iThumbY, thumbTex.width, thumbTex.height, cTex);
            }

            // Names and ids are stored whether or not a thumbnail exists, keeping list positions
            // aligned with friend order.
            theUserIDList.SetValue(fFriend.id,iX);
            theList.SetValue(fFriend.name,iX);
            
            iX++;
            iY = iX/iExtend;
        }
        // Apply uploads the SetPixels changes; without it the list box would show the texture
        // without them.
        newTex.Apply();
        // The table index travels as the key string to SelectedFriends.
        Surreal.ShowListbox( SelectedFriends ,"Challenge a friend to a game of pool!","",""+iIndex, newTex, theList, false, SurrealListbox.ListBoxInit.None);
    }

}

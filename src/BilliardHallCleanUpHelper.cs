/*
 * Housekeeping for the hall's billiard tables, driven by OnUpdate each frame. Every 15 seconds of
 * local time it scans all table states: running or finished games record newly disconnected
 * players with a deadline 15 seconds ahead in network time and, after a minute unchanged in game
 * over, reject undecided rematches; other non-empty tables are reset when untouched for five
 * minutes or dead and unchanged for 15 seconds. Every 5 seconds it checks those deadlines and,
 * once one passes, times the player out or rejects their rematch on each table they belong to. The
 * changes themselves go through the CleanupActions callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Do board clean-up things for the billiard halls.
/// </summary>
public class BilliardHallCleanUpHelper  {
    /// <summary>
    /// Callbacks that apply the cleanup decisions; this class only decides when each is due.
    /// </summary>
    public interface CleanupActions {
        void ResetTable( int tableIndex );
        void TimeoutPlayer( int tableIndex, string nickname );
        void RejectRematch( int tableIndex, string nickname );
    }

    const double MINUTES = 60.0;
    const double SECONDS_OF_INACTIVITY_UNTIL_GAME_GETS_CLEANED_UP = 5 * MINUTES;
    const float  SECONDS_BETWEEN_CHECKING_FOR_OLD_GAMES = 15;
    const float  SECONDS_BETWEEN_CHECKING_FOR_TIMEOUT = 5;
    double SECONDS_BEFORE_CLEANING_UP_DEAD_GAME = 15;

    double DISCONNECTED_TIMEOUT_LIMIT_IN_SECONDS = 15;
    
    const double SECONDS_BEFORE_CLEANING_UP_WAITING_STATE_OF_DISCONNECTED_PLAYER = 10;
    const double SECONDS_BEFORE_AUTO_REJECTING_A_REMATCH = 1 * MINUTES; // Keep this above the TIMEOUT_LIMIT
    
    /// <summary>
    /// Maps a nickname to the network time after which the player counts as timed out.
    /// </summary>
    Dictionary<string, double> recentlyDisconnectedPlayers;
    BilliardGameMaster.GetGameStatesDelegate getGameStates;

    CleanupActions cleanupActions;
    float nextCheckTime;
    float nextTimeoutCheckTime;

    public BilliardHallCleanUpHelper( GameBoss gameBoss, BilliardGameMaster.GetGameStatesDelegate getGameStates, CleanupActions cleanupActions ) {
        this.getGameStates = getGameStates;
        // Starting both checks at the current time makes them run on the first later frame, since
        // the tests use a strict less-than.
        this.nextCheckTime = Time.time;
        this.nextTimeoutCheckTime = Time.time;
        this.cleanupActions  = cleanupActions; 
        recentlyDisconnectedPlayers = new Dictionary<string, double>();
    }

    public void OnUpdate() {
        if (nextCheckTime < Time.time) {
            // The array index doubles as the table index for the cleanup callbacks; null slots are
            // skipped.
            BilliardGameState[] gameStates = getGameStates();
            for ( int i = 0; i < gameStates.Length; i++ ) {
                if ( gameStates[i] != null ) {
                    MaybeCleanupBilliardTable( i, gameStates[i] );
            } }
            nextCheckTime = Time.time + SECONDS_BETWEEN_CHECKING_FOR_OLD_GAMES;
        }
        if ( nextTimeoutCheckTime < Time.time ) {
            MaybeTimeoutGameForDisconnectedPlayers();
            nextTimeoutCheckTime = Time.time + SECONDS_BETWEEN_CHECKING_FOR_TIMEOUT;
        }
    }

    private void AddDisconnectedPlayersToBucket( BilliardGameState gameState ) {
        foreach( BilliardGameState.Player player in gameState.players ) {
            string nickname = player.name;
            // The ContainsKey test keeps the first deadline, so repeated scans don't push it back;
            // a player first seen at network time 100 is due from 115 on.
            if ( IsPlayerConnected( nickname ) == false &&
                recentlyDisconnectedPlayers.ContainsKey( nickname ) == false ) {
                // New player, cache disconnect.
                recentlyDisconnectedPlayers[ nickname ] = PhotonNetwork.time + DISCONNECTED_TIMEOUT_LIMIT_IN_SECONDS;
            }
        }
    }
    
    private void MaybeCleanupBilliardTable(int tableIndex, BilliardGameState gameState) {
        // Empty tables need nothing; running and finished games are never reset here, only stale
        // or dead ones in other states.
        if ( gameState.status != BilliardGameState.Status.emptyTable ) {
            if ( gameState.IsGameInProgress() ||
                 gameState.status == BilliardGameState.Status.gameOver  ) {
                AddDisconnectedPlayersToBucket( gameState );
                RejectRematchForConnectedPlayersWhoHaveNotActed( tableIndex, gameState );
            } else 
            if ( IsOldGame( gameState ) ) {
                cleanupActions.ResetTable( tableIndex );
            } else
            if ( IsDeadAndABitOld( gameState ) ) {
                cleanupActions.ResetTable( tableIndex );
            } 
        }
    }
    
    private void RejectRematchForConnectedPlayersWhoHaveNotActed( int tableIndex, BilliardGameState gameState ) {
        // Fires only once a game-over state has gone unchanged for over 60 seconds of network
        // time; each player whose rematch request is still undefined gets rejected.
        if( gameState.status == BilliardGameState.Status.gameOver &&
            gameState.GetSecondsSinceLastChange(PhotonNetwork.time) > SECONDS_BEFORE_AUTO_REJECTING_A_REMATCH ) {
            foreach( BilliardGameState.Player player in gameState.players ) {
                if ( player.rematchRequest == BilliardGameState.RematchRequest.undefined ) {
                    cleanupActions.RejectRematch( tableIndex, player.name );
                }
            }
        }
    }
    
    private void MaybeTimeoutGameForDisconnectedPlayers() {
        // Removals are collected and applied after the loop because changing a Dictionary while
        // enumerating it throws InvalidOperationException.
        List<string> keysToRemove = new List<string>();
        
        foreach( System.Collections.Generic.KeyValuePair<string,double> pair in recentlyDisconnectedPlayers ) {
            string nickname = pair.Key;
            double timeoutValue = pair.Value;
            if ( IsPlayerConnected( nickname ) ) {
                // Reconnected players leave the bucket, so a later disconnect gets a fresh
                // deadline.
                keysToRemove.Add( nickname );
            } else {
                // True while the stored time is still in the future; once it has passed the actions
                // are applied and the entry dropped.
                bool stillInTimeoutPeriod = ( timeoutValue > PhotonNetwork.time );
                if ( !stillInTimeoutPeriod ) {
                    // In the worst case the actions come roughly 35 seconds after a disconnect: up
                    // to 15 until a table scan records it, 15 of deadline, up to 5 until this
                    // check.
                    BilliardGameState[] gameStates = getGameStates();
                    for( int i = 0; i < gameStates.Length; i++ ) {
                        if ( gameStates[i] != null ) {
                            ApplyAutomaticTimeoutActions( i, gameStates[i], nickname );
                        }
                    }
                    // The entry is dropped after one pass of actions, so each recorded disconnect
                    // triggers them at most once.
                    keysToRemove.Add( nickname );
                }
            }
        }
        
        foreach( var key in keysToRemove ) {
            recentlyDisconnectedPlayers.Remove( key );
        }
    }
    
    private void ApplyAutomaticTimeoutActions( int tableIndex, BilliardGameState gameState, string nickname ) {
        // Tables whose players list lacks the nickname are left alone; a player in a running game
        // who is not at turn gets no action.
        if ( gameState.IsNicknameInPlayersList(nickname) ) {
            BilliardGameState.Player playerAtTurn = gameState.GetPlayerAtTurn();
            if ( gameState.IsGameInProgress() &&
                 playerAtTurn != null &&
                playerAtTurn.name == nickname ) {
                cleanupActions.TimeoutPlayer( tableIndex, nickname );
            } else 
            if ( gameState.status == BilliardGameState.Status.gameOver ) {
                BilliardGameState.Player player = gameState.GetPlayer ( nickname );
                if( player.rematchRequest == BilliardGameState.RematchRequest.undefined ) {
                    cleanupActions.RejectRematch( tableIndex, nickname );
                }
            }
        }
    }
    
    /// <summary>
    /// Matches Photon player names to the nickname by exact, case-sensitive string equality.
    /// </summary>
    internal static bool IsPlayerConnected( string nickname ) {
        foreach( PhotonPlayer photonPlayer in PhotonNetwork.playerList ) {
            if ( photonPlayer.name == nickname ) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Returns whether the game is dead and updated a while ago.
    /// </summary>
    private bool IsDeadAndABitOld( BilliardGameState gameState ) {
        return gameState.IsGameDead() && (gameState.GetSecondsSinceLastChange(PhotonNetwork.time) > SECONDS_BEFORE_CLEANING_UP_DEAD_GAME);
    }
    
    /// <summary>
    /// Returns whether the game is stale and should be cleaned up.
    /// </summary>
    public static bool IsOldGame( BilliardGameState gameState ) {
        // Measured from the last update time in network seconds; anything past 300 seconds counts
        // as old.
        double timeSinceUpdate = PhotonNetwork.time - gameState.GetLastUpdatedTime();
        return ( timeSinceUpdate > SECONDS_OF_INACTIVITY_UNTIL_GAME_GETS_CLEANED_UP );
    }
}

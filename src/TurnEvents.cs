/*
 * Collects what happened during a shot and hands it to game-type rules. TurnEvents is plain
 * per-turn data. TurnEventsRecorder owns one, picks threeball or eightball logic from the game
 * state when constructed, routes ball contacts and pockets to that logic, and then applies the
 * collected events to the game state through it.
 */
using System;
using UnityEngine;

using Stopwatch = System.Diagnostics.Stopwatch;

/// <summary>
/// This class records events until the next shot.  This information is later on used to update the gamestate.
/// </summary>
public class TurnEvents
{
    public HitBallSuit? firstHitBallSuit;
    public BilliardGameState.Suit? suitToAssign;
    public bool scratched;
    public bool sunkAValidBall;

    //nullable indicates whether the eightball was sunk in this turn or not, and variants describe what happened exactly
    //threeball games are assumed to automatically win if they sink the threeball. eightball games may not.
    public EightballWasSunk? eightballWasSunk;  

    /// <summary>
    /// eightballWasSunk and suitToAssign keep their default of null.
    /// </summary>
    public TurnEvents()
    {
        firstHitBallSuit = null;
        sunkAValidBall = false;
        scratched = false;
    }

    public enum HitBallSuit
    {
        own,
        other
    }

    public enum EightballWasSunk
    {
        duringBreakShot,
        afterSuitFinished, 
        beforeSuitFinished,
    }
}

public class TurnEventsRecorder
{
    public TurnEvents turnEvents;
    public GameTypeSpecificLogic rulesForTurnEvents;
    internal Action<GameTextOutput.GameEvent> OnGameEvent;

    public enum TurnRating
    {
        good,
        neutral,
        bad,
        skipRatingAnimation
    }

    public interface GameTypeSpecificLogic
    {
        void ApplyToGameState(BilliardGameState gameState, out TurnEventsRecorder.TurnRating turnRating, BilliardGameMaster.OnGameOverDelegate onGameOver);
        void OnWhiteballHitObjectball(BilliardGameState gameState, int ballIndex);
        void OnSunkObjectBall(BilliardGameState gameState, int pocketedBallIndex);
    }

    /// <summary>
    /// A null or unlisted game type leaves rulesForTurnEvents null, and the forwarding methods
    /// below dereference it, so they need a threeball or eightball game.
    /// </summary>
    public TurnEventsRecorder(BilliardGameState gameState, Action<GameTextOutput.GameEvent> onGameEvent)
    {
        this.turnEvents = new TurnEvents();
        this.OnGameEvent = onGameEvent;

        if (gameState.gameType != null)
        {
            switch (gameState.gameType)
            {
                case BilliardGameState.GameType.threeball:
                    this.rulesForTurnEvents = new ThreeballLogic(this);
                    break;
                case BilliardGameState.GameType.eightball:
                    this.rulesForTurnEvents = new EightballLogic(this);
                    break;
            }
        }
    }

    public void ApplyToGameState(BilliardGameState gameState, out TurnRating turnRating, BilliardGameMaster.OnGameOverDelegate onGameOver)
    {
        this.rulesForTurnEvents.ApplyToGameState(gameState, out turnRating, onGameOver);
    }

    public void OnWhiteballHitObjectball(BilliardGameState gameState, int ballIndex ) {
        rulesForTurnEvents.OnWhiteballHitObjectball(gameState, ballIndex);
    }

    public void OnBallSunk(BilliardGameState gameState, int pocketedBallIndex) {
        // Index 0 counts as a scratch, and the SCRATCHED event is raised only when no eight-ball
        // outcome is recorded for this turn. Every other index goes to the game-type logic.
        if (pocketedBallIndex == 0) {
            this.turnEvents.scratched = true;
            if(this.eightballWasSunk == null) {
                this.OnGameEvent(GameTextOutput.GameEvent.SCRATCHED);
            }
        } else {
            this.rulesForTurnEvents.OnSunkObjectBall(gameState, pocketedBallIndex);
        }
    }

    //accessor methods, for convenience only. simple pointer
    public TurnEvents.EightballWasSunk? eightballWasSunk
    {
        // Reads and writes go straight to the owned TurnEvents instance, so both views always
        // agree.
        get { return turnEvents.eightballWasSunk; }
        set { turnEvents.eightballWasSunk = value; }
    }

    public TurnEvents.HitBallSuit? firstHitBallSuit
    {
        get { return turnEvents.firstHitBallSuit; }
        set { turnEvents.firstHitBallSuit = value; }
    }
    public BilliardGameState.Suit? suitToAssign
    {
        get { return turnEvents.suitToAssign; }
        set { turnEvents.suitToAssign = value; }
    }
    public bool scratched
    {
        get { return turnEvents.scratched; }
        set { turnEvents.scratched = value; }
    }
    public bool sunkAValidBall
    {
        get { return turnEvents.sunkAValidBall; }
        set { turnEvents.sunkAValidBall = value; }
    }
}

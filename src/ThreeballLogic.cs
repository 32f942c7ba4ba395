/*
 * Applies threeball rules at the end of a turn: it advances the game state using the turn's
 * scratch flag and rates the turn, with a pocketed object ball counting toward a good rating. The
 * flag is set when an object ball is pocketed and read when the turn is applied.
 */
using UnityEngine;

public class ThreeballLogic : TurnEventsRecorder.GameTypeSpecificLogic {
    
    private TurnEventsRecorder turnEvents;
    
    //this variable records whether an object ball was pocketed this turn, which determines whether to give bonus points
    private bool sunkAnObjectBall;

    public ThreeballLogic(TurnEventsRecorder turnEvents){
        this.turnEvents = turnEvents;
        this.sunkAnObjectBall = false;
    }

    public void ApplyToGameState(BilliardGameState gameState, out TurnEventsRecorder.TurnRating turnRating, BilliardGameMaster.OnGameOverDelegate onGameOver) {
        bool nextPlayerSkipsShot;
        gameState.threeball_NextShot(turnEvents.scratched,
                                     out nextPlayerSkipsShot,
                                     onGameOver);

        // Checked in order. Skipping the opponent's shot or sinking an object ball rates good even
        // if the turn also scratched; a scratch alone rates bad; anything else skips the rating
        // animation.
        if (nextPlayerSkipsShot || sunkAnObjectBall)
        {
            turnRating = TurnEventsRecorder.TurnRating.good;
        }
        else if (turnEvents.scratched)
        {
            turnRating = TurnEventsRecorder.TurnRating.bad;
        }
        else
        {
            turnRating = TurnEventsRecorder.TurnRating.skipRatingAnimation;
        }
    }

    public void OnSunkObjectBall (BilliardGameState gameState, int pocketedBallIndex) {
        // Marks the ball sunk in the game state before the flag is set.
        gameState.SinkBall(pocketedBallIndex);
        this.sunkAnObjectBall = true;
    }

    public void OnWhiteballHitObjectball(BilliardGameState gameState, int ballIndex) {
        //no earthshatering events for threeball; ignore
    }
}

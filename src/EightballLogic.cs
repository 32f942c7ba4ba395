/*
 * Implements eight-ball rules. During a shot, the On... callbacks record what happened into the
 * shared TurnEventsRecorder, such as the suit of the first ball hit, valid pots and how the
 * eight-ball was sunk. ApplyToGameState later reads those records to rate the turn and, only when
 * a game-over callback is passed, changes the game state. In that evaluation a sunk eight-ball
 * takes precedence, then a scratch, then hitting the own suit first and sinking a valid ball, and
 * anything else counts as a miss.
 */
using UnityEngine;

public class EightballLogic : TurnEventsRecorder.GameTypeSpecificLogic {
	private TurnEventsRecorder turnEvents;

	public EightballLogic (TurnEventsRecorder turnEvents)
	{
		this.turnEvents = turnEvents;
	}
	
	public void ApplyToGameState (BilliardGameState gameState, out TurnEventsRecorder.TurnRating turnRating, BilliardGameMaster.OnGameOverDelegate onGameOver)
	{
		// With a null callback, only the rating is computed and the game state is left untouched.
		bool evaluateFinally = (onGameOver != null);
		turnRating = TurnEventsRecorder.TurnRating.bad;

		if (turnEvents.eightballWasSunk != null) {
			switch (turnEvents.eightballWasSunk) {
			case TurnEvents.EightballWasSunk.duringBreakShot:
				if(evaluateFinally){
					// An eight-ball sunk on the break does not decide the game; the break is
					// repeated.
					gameState.RepeatBreak();
				}
				turnRating = TurnEventsRecorder.TurnRating.bad;
				break;
			case TurnEvents.EightballWasSunk.beforeSuitFinished:
				turnRating = TurnEventsRecorder.TurnRating.bad;
				
				if(evaluateFinally){
					gameState.SunkEightballLost(onGameOver);
				}
				break;
			case TurnEvents.EightballWasSunk.afterSuitFinished:
				turnRating = TurnEventsRecorder.TurnRating.good;
				
				if(evaluateFinally){
					gameState.SunkEightballWon(onGameOver);
				}
				break;
			default:
				Debug.LogError("this can never happen.");
				break;
			}
		}
		else if (turnEvents.scratched) {
			if(evaluateFinally){
				gameState.SetWhiteBallToScratched();
				gameState.MissedInEightball(true);
			}
			turnRating = TurnEventsRecorder.TurnRating.bad;
		} else if (!turnEvents.scratched && turnEvents.firstHitBallSuit==TurnEvents.HitBallSuit.own && turnEvents.firstHitBallSuit != null && turnEvents.sunkAValidBall==true){
			if(evaluateFinally){
				gameState.NextTurnWithTheSamePlayerShooting();
			}
			turnRating = TurnEventsRecorder.TurnRating.good;
		} else {
			// In single player the turn never passes. In multiplayer it passes only when an
			// opponent ball was hit first; hitting nothing leaves it with the shooter.
			bool passTurn = gameState.mode==BilliardGameState.Mode.singlePlayer? false : 
				turnEvents.firstHitBallSuit==TurnEvents.HitBallSuit.other && turnEvents.firstHitBallSuit != null;
			
			if(evaluateFinally){
				gameState.MissedInEightball(passTurn);
			}
			// Passing the turn is rated neutral; a miss that keeps the turn is rated bad.
			turnRating = passTurn ?  TurnEventsRecorder.TurnRating.neutral : TurnEventsRecorder.TurnRating.bad;
		}
	}
	
	private void OnSunkEightBall (BilliardGameState gameState)
	{
		// The break-shot check comes first, so even a player whose suit is finished gets a
		// repeated break.
		if (gameState.status == BilliardGameState.Status._1breakshot){
			turnEvents.eightballWasSunk = TurnEvents.EightballWasSunk.duringBreakShot;
			turnEvents.OnGameEvent(GameTextOutput.GameEvent.EIGHTBALL_SUNK_DURING_BREAK);
		}
		else if (gameState.HasPlayerSunkHerCompleteSuit()){
			turnEvents.eightballWasSunk = TurnEvents.EightballWasSunk.afterSuitFinished;
			turnEvents.OnGameEvent(GameTextOutput.GameEvent.GAME_OVER_WIN);
		}
		else {
			turnEvents.eightballWasSunk = TurnEvents.EightballWasSunk.beforeSuitFinished;
			turnEvents.OnGameEvent(GameTextOutput.GameEvent.GAME_OVER_LOST);
		}
	}
	
	private void OnSunkSolidOrStripedBall (BilliardGameState gameState, RollingBall ball)
	{
		var thisPlayer = gameState.GetPlayerAtTurn();	
		// The first solid or striped ball pocketed while suits are unassigned gives the shooter
		// that suit and the opponent, if there is one, the other suit.
		if(gameState.AreSuitsAssigned()==false){
			
			thisPlayer.suit = ball.suit;
			turnEvents.suitToAssign = ball.suit;
			BilliardGameState.Player opponent = gameState.GetOpponent(thisPlayer);
			if(opponent!=null){
				opponent.suit = ball.suit.Invert();
			}
			
			if(ball.suit == BilliardGameState.Suit.solid){
				turnEvents.OnGameEvent(GameTextOutput.GameEvent.FIRST_BALL_SUNK_SOLID);
			}
			else {
				turnEvents.OnGameEvent(GameTextOutput.GameEvent.FIRST_BALL_SUNK_STRIPED);
			}
		}
		// Any ball of the shooter's suit pocketed in the shot makes it valid.
		turnEvents.sunkAValidBall = turnEvents.sunkAValidBall || (ball.suit==thisPlayer.suit);
	}
	
	public void OnSunkObjectBall (BilliardGameState gameState, int pocketedBallIndex)
	{
		// SinkBall runs before the branch, so the ball is already marked sunk when the
		// suit-completion check in OnSunkEightBall runs.
		RollingBall pocketedBall = gameState.SinkBall(pocketedBallIndex);
		
		if (pocketedBall.IsEightball())	{
			OnSunkEightBall(gameState);
		}
		else {
			OnSunkSolidOrStripedBall(gameState, pocketedBall);
		}
	}
	
	public void OnWhiteballHitObjectball (BilliardGameState gameState, int ballIndex)
	{
		// Only the first contact of a shot is recorded; later hits are ignored.
		if(turnEvents.firstHitBallSuit == null){
			RollingBall ball = gameState.balls[ballIndex];
			
			// Before suits are assigned, any first hit except the eight-ball counts as the
			// shooter's own suit.
			if(gameState.AreSuitsAssigned()==false && ball.IsEightball()==false ){
				turnEvents.firstHitBallSuit = TurnEvents.HitBallSuit.own;
			}
			else {
				bool hitOwnSuitFirst = ball.suit == gameState.GetPlayerAtTurn().suit;
				turnEvents.firstHitBallSuit = hitOwnSuitFirst ? TurnEvents.HitBallSuit.own : TurnEvents.HitBallSuit.other;
				if (!hitOwnSuitFirst) {
					turnEvents.OnGameEvent(GameTextOutput.GameEvent.OPPONENTS_BALL_HIT_AS_FIRST_BALL);
				}
			}
		}
	}
}

/*
 * Holds a finished game's type, any three-ball challenge, and the per-player scores.
 */
using System.Collections.Generic;

public class BilliardsGameResults
{
		public BilliardGameState.GameType gameType;
		public ThreeballChallenge threeballChallenge;

		public List<Scores.Score> playerScores;

		public BilliardsGameResults(BilliardGameState.GameType gameType)
		{
				this.gameType = gameType;
		}
}

/*
 * Keeps a checkers position as a 64-character string, one character per square starting from the
 * top row, together with a turn counter and the side to move. GetActualMove compares a proposed
 * board with the stored one to derive the move, but it does not change the stored state.
 */
using UnityEngine;
using System.Collections.Generic;

public class CheckersGameState
{
	public const string WHITE = "rwhite";
	public const string BLACK = "black";
	public const int NOT_DEFINED = 0;
	
	private string sBoard;
	public int _iTurnNumber = 0;
	public string sTurnColor = WHITE;

	public CheckersGameState()
	{
		// 'n' marks an empty square. The starting layout puts 'b' pieces on the dark squares of
		// the first three rows and 'r' pieces on those of the last three.
		setBoardState("nbnbnbnbbnbnbnbnnbnbnbnbnnnnnnnnnnnnnnnnrnrnrnrnnrnrnrnrrnrnrnrn", false);
	}

	public bool IsGameOver()
	{
		return false;
	}

	public string getBoardState()
	{
		return sBoard;
	}

	public void setBoardState(string sNewBoardState, bool bTurn)
	{
		sBoard = sNewBoardState;
		// Passing true advances the turn and switches sides. Passing false treats the board as a
		// fresh position at turn zero, with white to move.
		if (bTurn)
		{
			_iTurnNumber++;
			sTurnColor = sTurnColor == WHITE ? BLACK : WHITE;
		}
		else
		{
			_iTurnNumber = 0;
			sTurnColor = WHITE;
		}
	}
	
	public string GetActualMove(string sNewBoard, string sSide)
	{
		string sMove = string.Empty;
		int iStart = -1;
		int iEnd = -1;
		List<int> aiPrises =  new List<int>();
		string sPrises = string.Empty;
		string sActual = string.Empty;

		// Only the first letter of sSide is matched, lower case for a man and upper case for a
		// king, so WHITE matches 'r'. Boards of a different length, or identical boards, give an
		// empty result.
		if(sNewBoard.Length == sBoard.Length && sNewBoard != sBoard)
		{
			for(int i = 0; i < sNewBoard.Length; i++ )
			{
				if(sNewBoard[i]!=sBoard[i])
				{
					if(sNewBoard[i] == sSide[0] || sNewBoard[i] == char.ToUpper(sSide[0]))
					{
						iEnd = i;
					}
					else if(sBoard[i] == sSide[0] || sBoard[i] == char.ToUpper(sSide[0]))
					{
						iStart = i;
					}
					else if(sNewBoard[i] == 'n' && sBoard[i] != sSide[0] && sBoard[i] != char.ToUpper(sSide[0]))
					{
						aiPrises.Add(i);
					}
				}
			}
		}
		if(iStart != -1 && iEnd != -1)
		{
			// An index becomes a file letter from i%8 and a rank of 8 - i/8. For example, index 0
			// gives a8 and index 63 gives h1.
			int tmp = 8-iStart/8;
			int tmp2 = (iStart%8);
			int tmp3 = (tmp2+97);
			char tmp4 = (char)tmp3;
			string RealStart = tmp4+tmp.ToString();
			
			tmp = 8-iEnd/8;
			tmp2 = (iEnd%8);
			tmp3 = (tmp2+97);
			tmp4 = (char)tmp3;
			string RealEnd = tmp4+tmp.ToString();
			
			sActual = RealStart + RealEnd;
			
			if(aiPrises.Count > 0)
			{
				foreach(int i in aiPrises)
				{
					tmp = 8-i/8;
					tmp2 = (i%8);
					tmp3 = (tmp2+97);
					tmp4 = (char)tmp3;
					RealStart = tmp4+tmp.ToString();
					sPrises += ";"+ RealStart;
				}
			}
			// A lower-case piece arriving as upper case means a promotion, so the result is
			// prefixed with "k:".
			if(sNewBoard[iEnd] == char.ToUpper(sSide[0]) && sBoard[iStart] == sSide[0])
			{
				sMove = "k:";
			}
		}
		return sMove+sActual+sPrises;
	}
}

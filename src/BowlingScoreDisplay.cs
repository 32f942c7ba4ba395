/*
 * Draws a lane's bowling score card as an on-screen GUI overlay and runs the end-of-game dialogs.
 * A click on the object, via the Interactor callback, copies the pin setter's laneScoreCard into
 * ourScoreCard and sets bShowScore. A left mouse press or any touch in Update clears bShowScore,
 * and OnGUI then drops the card. ShowFinalScore totals each player's frames with Score and
 * GetCumulativeScore, uploads the local player's results, and opens a message box whose answer
 * goes to the single-player or multiplayer handler. Those handlers can replay the lane, send a
 * rematch request or exit through BowlingUIManager. Start must run first, since it creates
 * playerScores and the styles and finds bps and baa.
 */
using System.Collections.Generic;
using UnityEngine;

public class BowlingScoreDisplay : MonoBehaviour {

	/// <summary>
	/// Pixel layout of the score card texture; iBumperWidth is the gap between cells, and the name
	/// column is iHeaderWidth wide.
	/// </summary>
	private const int 	iBumperWidth		= 2;
	private const int 	iHeaderHeight		= 50;
	private const int 	iHeaderWidth		= 143;
	private const int 	iRowHeight			= 46;
	private const int 	iColumnWidth		= 46;
	/// <summary>
	/// 46 / 2 = 23, so each roll cell is 23 by 23 and two roll cells fill one 46-pixel frame
	/// column.
	/// </summary>
	private const int 	iHalfRowHeight		= iRowHeight / 2;
	private const int 	iHalfColumnWidth	= iColumnWidth / 2;

	public Transform 		MyPinSetter;
    public Transform		trBowlingUIManager = null;

    SliceBuilder									sliceBuilder;
    public bool										bShowScore = false;
	/// <summary>
	/// Found in Start from MyPinSetter, and baa from the pin setter's lane; if either is null,
	/// OnGUI draws nothing.
	/// </summary>
	private BowlingPinsSetter 						bps;
	private BowlingAlleyActivator 					baa;
    private Texture2D								scoreTemplate;
	private GUIStyle								scoreCardNameStyle;
	private GUIStyle								scoreCardRollStyle;
	private GUIStyle								scoreCardFrameStyle;
	private GUIStyle								scoreCardTotalStyle;
    /// <summary>
    /// Reused buffer that UploadFinalScore clears before it fills it.
    /// </summary>
    private List<Scores.Score>						playerScores;
    /// <summary>
    /// Card being shown; set by a click, by ShowFinalScore or by the fallback in OnGUI, and nulled
    /// whenever bShowScore is false.
    /// </summary>
    public BowlingScoreCard							ourScoreCard;


	void Start() {
		playerScores		= new List<Scores.Score>();

		Interactor interactor = gameObject.GetComponent<Interactor>();
		if ( interactor != null ) {
			interactor.ClickHandlerCallback = new Interactor.ClickHandler(OnSurrealClick);
		}

		// The texture's width and height size the card rectangle, which OnGUI centres on screen.
		scoreTemplate = (Texture2D)AssetBundleLoader.Load("bundle0/ui/Bowling/bowling_scorecard");

		if ( MyPinSetter != null ) {
			bps = MyPinSetter.GetComponent<BowlingPinsSetter>();
		}

		if ( bps != null && bps.MyLane != null ) {
			baa = bps.MyLane.GetComponent<BowlingAlleyActivator>();
		}
		
		scoreCardNameStyle							= new GUIStyle();
		scoreCardNameStyle.alignment				= TextAnchor.MiddleCenter;
		scoreCardNameStyle.normal.textColor			= Color.white;
		scoreCardNameStyle.font						= (Font)AssetBundleLoader.Load("bundle0/ui/Fonts/Acme-Regular");
		scoreCardNameStyle.fontSize					= 24;
		scoreCardNameStyle.fontStyle				= FontStyle.Bold;

		scoreCardRollStyle							= new GUIStyle();
		scoreCardRollStyle.alignment				= TextAnchor.MiddleCenter;
		scoreCardRollStyle.normal.textColor			= Color.white;
		// The roll and frame styles share the name style's font; OnGUI rewrites the frame style's
		// colour for every roll.
		scoreCardRollStyle.font						= scoreCardNameStyle.font;
		scoreCardRollStyle.fontSize					= 16;
		scoreCardRollStyle.fontStyle				= FontStyle.BoldAndItalic;

		scoreCardFrameStyle							= new GUIStyle();
		scoreCardFrameStyle.alignment				= TextAnchor.MiddleCenter;
		scoreCardFrameStyle.normal.textColor		= Color.white;
		scoreCardFrameStyle.font					= scoreCardNameStyle.font;
		scoreCardFrameStyle.fontSize				= 16;
		scoreCardFrameStyle.fontStyle				= FontStyle.BoldAndItalic;
	}
	
	void Update () {
        if ( bShowScore ) {
            if ( Input.GetMouseButtonDown( 0 ) || Input.touchCount > 0 ) {
                bShowScore = false;
            }
        }
	}

    /// <summary>
    /// goTarget is ignored; nothing is shown when bps was not found.
    /// </summary>
    private void OnSurrealClick( GameObject goTarget = null ) {
		if ( bps != null ) {
          	ourScoreCard = bps.laneScoreCard;
	        bShowScore = true;

	        if ( trBowlingUIManager != null ) {
	            trBowlingUIManager.GetComponent<BowlingUIManager>().bShowingScores = true;
	        }
		}
    }

	/// <summary>
	/// Sends the opponent a remote Accept/Reject box whose answer goes to
	/// baa.BowlingGameRemoteInviteResponse; nothing is sent when baa is null.
	/// </summary>
	private void AskOpponentForRematch( string OpponentName ) {
		string header = "Congrats on the win! Rematch?";
		string description = Hotspot.SurrealPlayerName + " asked for a rematch.";
		string buttonList = "Accept, Reject";
		
		if ( baa != null ) {
			Hotspot.RemoteMessageBox( OpponentName, header, description, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Question, buttonList, new Hotspot.RemoteMessageBoxResponse( baa.BowlingGameRemoteInviteResponse ) );
		}
	}

	/// <summary>
	/// strKey is the results tag passed to ShowMessageBox, which holds the opponent's name only
	/// when a rematch was offered. So the first button with an empty key just closes the box, and
	/// any other button exits the game.
	/// </summary>
	private void EndOfMultiplayerBowlingGameChoices( MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null ) {
		if ( iChoice == 0 && strKey != string.Empty ) {
			AskOpponentForRematch( strKey );
		}
		else if ( iChoice != 0 ) {
			trBowlingUIManager.GetComponent<BowlingUIManager>().ExitGameProcessing();
		}
		
		Surreal.CloseMessageBox( EndOfMultiplayerBowlingGameChoices, mbLevel );
	}

    /// <summary>
    /// The box is closed in every case, even when no BowlingUIManager is found.
    /// </summary>
    private void EndOfSingleplayerBowlingGameChoices( MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null ) {
		BowlingUIManager Manager = null;
	
		if ( trBowlingUIManager != null ) {
			Manager	= trBowlingUIManager.gameObject.GetComponent<BowlingUIManager>();
		}
		
		if ( Manager != null ) {
	        // yes
	        if ( iChoice == 0 ) {		// Play Again
				// Local variable hiding the field; it is the lane the manager reports for the
				// player, which is restarted with its own bumper choice.
				BowlingAlleyActivator baa = Manager.playersLane();
				if ( baa != null ) {
		            baa.ActivateLane( baa.iBumperChoice, false );
				}
	        }
	        else if ( iChoice != 0 ) {	// Go Back
				Manager.ExitGameProcessing();
	        }
		}

        Surreal.CloseMessageBox( EndOfSingleplayerBowlingGameChoices, mbLevel );
    }
	
	/// <summary>
	/// Only the entry named after the local player is uploaded, as a HighScore plus one result
	/// entry. The result is Forfeits when the local player forfeited, Wins when someone else did,
	/// and otherwise Losses, Draws or Wins by comparing scores. In single player the remote score
	/// stays -99, so 120 against -99 uploads Wins.
	/// </summary>
	public void UploadFinalScore( int iLocalPlayerScore, int iRemotePlayerScore, bool bBumpersOn, string ForfeitingPlayer ) {
		playerScores.Clear();

		foreach( BowlingScoreCard.BowlingScore bowlingScore in ourScoreCard.bowlingScores.Values ) {
			if ( bowlingScore.playerName == Hotspot.SurrealPlayerName ) {
		        Scores.Score thisScore = new Scores.Score( bowlingScore.playerName, Scores.ScoreType.HighScore );
		        thisScore.score = iLocalPlayerScore;
		        playerScores.Add( thisScore );
		
				Scores.ScoreType	stWinOrLoss		= Scores.ScoreType.Wins;
				if ( ForfeitingPlayer != null && ForfeitingPlayer != string.Empty )  {
					if ( ForfeitingPlayer == Hotspot.SurrealPlayerName ) {
						stWinOrLoss	= Scores.ScoreType.Forfeits;
					}
					else {
						stWinOrLoss	= Scores.ScoreType.Wins;
					}
				}
				else if ( iLocalPlayerScore < iRemotePlayerScore ) {
					stWinOrLoss		= Scores.ScoreType.Losses;
				}
				else if ( iLocalPlayerScore == iRemotePlayerScore ) {
					stWinOrLoss		= Scores.ScoreType.Draws;
				}

				Scores.Score winLoss = new Scores.Score( bowlingScore.playerName, stWinOrLoss );
		        playerScores.Add( winLoss );

		        // The bumper setting picks which category the scores go to.
		        Scores.Category category = bBumpersOn ? Scores.Category.bumpers : Scores.Category.nobumpers;
		        Scores.UploadScore( Scores.Game.bowling, category, playerScores );
			}
		}
	}

	/// <summary>
	/// Does nothing without bps. The card must hold an entry under the local player's name, or the
	/// dictionary lookup throws.
	/// </summary>
	public void ShowFinalScore( BowlingScoreCard	lastScoreCard, string PlayerWhoForfeited ) {
        if ( bps != null ) {
          	ourScoreCard = lastScoreCard;
			bool bBumpersOn = false;
			
	        // retrieve the local player's score for display
	        int[] iLocalPlayerScores =  ourScoreCard.bowlingScores[Hotspot.SurrealPlayerName].Score();
	        // MAX_FRAMES - 1 = 9 sums frames 0 to 9, the whole game.
	        int iLocalPlayerScore = GetCumulativeScore( iLocalPlayerScores, BowlingScoreCard.MAX_FRAMES-1 );

	        // Stays -99 in single player and on a forfeit, since only the non-forfeit two-player
	        // branch reads the opponent's score.
	        int iRemotePlayerScore = -99;

	        BowlingUIManager Manager = null;
			if ( trBowlingUIManager != null ) {
	            Manager	= trBowlingUIManager.gameObject.GetComponent<BowlingUIManager>();

	          	if ( Manager != null ) {
		            Manager.bShowingScores = true;
					bBumpersOn = Manager.bBumpersOn;
	            }
			}
	
	        bShowScore = true;

			string stHeader							= "Game Over";
			string stDescription					= "You bowled " + iLocalPlayerScore.ToString() + ", play again?";
			string stSpecificMessageForOpponent		= string.Empty;
			string stOpponentName					= string.Empty;
			string stResultsTag						= string.Empty;
			
			// Defaults for single player: a YesNo "play again" box handled by
			// EndOfSingleplayerBowlingGameChoices.
			MessageBox.MessageBoxType				mboxType	= MessageBox.MessageBoxType.YesNo;
			MessageBox.MessageBoxIcon				mboxIcon	= MessageBox.MessageBoxIcon.Question;
			MessageBox.MessageBoxDelegate			mboxDelegate	= EndOfSingleplayerBowlingGameChoices; 
	
	        if ( ourScoreCard.bowlingScores.Count > 1 ) {      // two player game
				mboxDelegate	= new MessageBox.MessageBoxDelegate( EndOfMultiplayerBowlingGameChoices ); 

				// A forfeit gives a plain OK box with no opponent chat message and no results tag.
				if ( PlayerWhoForfeited != null && PlayerWhoForfeited != string.Empty ) {
					mboxType		= MessageBox.MessageBoxType.OK;
					mboxIcon		= MessageBox.MessageBoxIcon.Attention;

					if ( Hotspot.SurrealPlayerName == PlayerWhoForfeited ) {
						stHeader		= "You forfeited this game";
					}
					else {
						stHeader		= PlayerWhoForfeited + " forfeited this game";
					}

					stDescription	= stHeader + ".  Check the High Scores List to see how this impacts your ranking.";
				}
				else {
			        // Counts the entries passed before the opponent's. It is 1 when the local
			        // player's entry comes first, and only then does a tie become a YesNo rematch
			        // offer.
			        int iPlayerPosition = 0;
					foreach( BowlingScoreCard.BowlingScore bowlingScore in ourScoreCard.bowlingScores.Values ) {
						if ( bowlingScore.playerName != Hotspot.SurrealPlayerName ) {
					        // retrieve the remote player's score for display.  If no remote player, say that there was no contest
							stOpponentName				= bowlingScore.playerName;

					        int[] iRemotePlayerScores	=  ourScoreCard.bowlingScores[bowlingScore.playerName].Score();
					        iRemotePlayerScore			= GetCumulativeScore( iRemotePlayerScores, BowlingScoreCard.MAX_FRAMES-1 );

							// On a loss the box is YesNo and the results tag carries the
							// opponent's name, so Yes reaches AskOpponentForRematch. A win gives
							// an OK box with no tag.
							if ( iRemotePlayerScore > iLocalPlayerScore ) {
								stHeader				= bowlingScore.playerName + " won";
						        stDescription			= bowlingScore.playerName + " bowled " + iRemotePlayerScore + " and you bowled " + iLocalPlayerScore + ".  Ask for a rematch?";
						        stSpecificMessageForOpponent	= "You lost to #PLAYER#, better luck next time!";
								stResultsTag								= stOpponentName;
							}
							else if ( iRemotePlayerScore == iLocalPlayerScore ) {
								stHeader				= "You and " + bowlingScore.playerName + " tied!";
						        stDescription			= "You bowled " + iLocalPlayerScore + " and " + bowlingScore.playerName + " bowled " + iRemotePlayerScore;
								mboxIcon				= MessageBox.MessageBoxIcon.Attention; 
								mboxType				= MessageBox.MessageBoxType.OK;

								if ( iPlayerPosition > 0 ) {
									stDescription		+= ".  Ask for a rematch?";
									mboxType				= MessageBox.MessageBoxType.YesNo;
									stResultsTag								= stOpponentName;
								} 
								stSpecificMessageForOpponent	= "You tied with #PLAYER#.  Check the High Scores Board to see if you've made the list.";
							}
							else {
								stHeader				= "You Won!";
						        stDescription			= "You bowled " + iLocalPlayerScore + " and " + bowlingScore.playerName + " bowled " + iRemotePlayerScore;
								mboxIcon				= MessageBox.MessageBoxIcon.Attention; 
								mboxType				= MessageBox.MessageBoxType.OK;
						        stSpecificMessageForOpponent	= "Congrats on beating #PLAYER#!  Check the High Scores Board to see if you've made the list.";
							}

							// Only the first entry not named after the local player is treated as
							// the opponent.
							break;
						}
						else {
							iPlayerPosition++;
						}
					}
				}
	        }

	        // Scores are uploaded before the box is shown, whatever the player chooses.
	        UploadFinalScore( iLocalPlayerScore, iRemotePlayerScore, bBumpersOn, PlayerWhoForfeited );

			if ( stSpecificMessageForOpponent != string.Empty && Manager != null ) {
				// The opponent message goes out only when the manager is set.
				Manager.AddGameChatMessage( stSpecificMessageForOpponent, stOpponentName );
			}
			// stResultsTag comes back to the chosen handler as strKey.
			Surreal.ShowMessageBox( mboxDelegate, stHeader, stDescription, stResultsTag, null, mboxType, MessageBox.MessageBoxLevel.Normal, mboxIcon, null, "#736c40" );
		}
	}
	
	/// <summary>
	/// Sums iScores[0] through iScores[iFrameCount] inclusive; e.g. {30, 20, 9, …} with iFrameCount
	/// 1 gives 50. A frame count outside 0..9, or an array longer than MAX_FRAMES, returns 0.
	/// </summary>
	private int GetCumulativeScore( int[] iScores, int iFrameCount ) {
        int   iCumulativeScore = 0;

        if ( iFrameCount >= 0 && iFrameCount < BowlingScoreCard.MAX_FRAMES && iScores.Length <= BowlingScoreCard.MAX_FRAMES ) {
            for (int i = 0; i < iFrameCount + 1; i++) {
                iCumulativeScore += iScores[i];
            }
        }
        return iCumulativeScore;
    }

	/// <summary>
	/// Draws only when the pin setter, the card, the lane activator and its current player are all
	/// present.
	/// </summary>
	void OnGUI() {
		if ( MyPinSetter == null ) {
			return;
		}

		if ( bps == null ) {
			return;
		}

		// Fallback for a card that is shown while ourScoreCard is null: read the lane's card
		// directly.
		if ( bShowScore && bps != null && ourScoreCard == null ) {
			ourScoreCard = bps.laneScoreCard;
		}
		
		// Dropping the card when hidden makes the next showing read a fresh card.
		if ( !bShowScore ) {
			ourScoreCard = null;
		}

		if ( ourScoreCard == null ) {
			return;
		}

		if ( baa == null ) {
			return;
		}
		
		if ( baa.goCurrentPlayer == null ) {
			return;
		}

		// A lower GUI.depth draws above OnGUI output from scripts with a higher depth.
		GUI.depth = -5;

		int iPlayersPrinted	= 0;
		// All players share one card rectangle, so the background is drawn once, for the first
		// player only.
		bool bEverythingIsOk = false;
		
        if ( bShowScore ) {
  			if ( bps != null ) {
	            foreach( BowlingScoreCard.BowlingScore bowlingScore in ourScoreCard.bowlingScores.Values ) {
					Rect rectScoreCard = new Rect( ( Screen.width / 2 ) - ( scoreTemplate.width / 2 ), ( Screen.height / 2 ) - ( scoreTemplate.height / 2 ), scoreTemplate.width, scoreTemplate.height );
	
					if ( !bEverythingIsOk ) {
						bEverythingIsOk = true;
			            GUI.DrawTexture( rectScoreCard, scoreTemplate );
					}
					
		            string strPlayerName = bowlingScore.playerName;

					if ( baa != null ) {
						// The player whose turn it is gets a yellow name.
						if ( strPlayerName == baa.goCurrentPlayer.name )  {
							scoreCardNameStyle.normal.textColor	= Color.yellow;
						}
						else {
							scoreCardNameStyle.normal.textColor	= Color.white;
						}
					}
					
					// name, scores
					Rect scorerName = new Rect( rectScoreCard.x, rectScoreCard.y + iHeaderHeight + ( iBumperWidth * 5 + 1 ) + ( iHeaderHeight * iPlayersPrinted ), iHeaderWidth, iHalfRowHeight );
					// Each further player's row is 50 pixels (iHeaderHeight) lower.
					GUI.Label( scorerName, strPlayerName, scoreCardNameStyle );
					
					// roll buttons
					int iCurrentFrame		= 0;		// for scores etc
					// Despite its name, iCurrentFrame below counts roll cells (two per frame,
					// three in the last). iPinCount holds the previous roll's pins and
					// iPreviousPinCount the roll before that.
					int iPinCount			= 0;
					int iPreviousPinCount	= 0;

					Random.seed = (int)System.DateTime.Now.Ticks;

					// Frame scores are recomputed for each player on every OnGUI call.
					int[] iFrameByFrameScore = bowlingScore.Score();
					int iLastFrameScore = 0;
					for ( int iCount = 0; iCount < bowlingScore.rolls.Count; iCount++ ) {
						// Symbols: 0 pins gives "-". Ten pins on a frame's opening ball gives "X".
						// A roll that makes ten with the previous one gives "/", e.g. 3 then 7 in
						// position 1, or a position-2 roll after a strike.
						string strPinsKnockedText = bowlingScore.rolls[iCount].iKnockedPins.Count.ToString();
						if ( bowlingScore.rolls[iCount].iKnockedPins.Count == 0 ) {
							strPinsKnockedText = "-";
						}
						else if ( bowlingScore.rolls[iCount].iKnockedPins.Count == BowlingScoreCard.MAX_PINS && ( iCount == 0 || bowlingScore.rolls[iCount - 1].iFramePosition != 0 || iPinCount == BowlingScoreCard.MAX_PINS ) ) {	// ten after a gutter ball is a spare
							strPinsKnockedText = "X";
						}
						else if ( ( bowlingScore.rolls[iCount].iFramePosition == 2 && iPreviousPinCount == BowlingScoreCard.MAX_PINS ) || ( bowlingScore.rolls[iCount].iFramePosition == 1 && iCurrentFrame + 1 < ( BowlingScoreCard.MAX_FRAMES * BowlingScoreCard.MAX_ROLLS + 1 ) ) ) {		// last frame of frame set or definite spare in 1-9
							if ( bowlingScore.rolls[iCount].iKnockedPins.Count + iPinCount == BowlingScoreCard.MAX_PINS ) {
								strPinsKnockedText = "/";
							}
						}

						// colour completed frames
						scoreCardFrameStyle.normal.textColor = Color.white;
						// The frame total is yellow when the last roll opens a frame or is a spare
						// or strike, or when a strike is the second-to-last roll; otherwise it is
						// white. A full 21-roll game, or a 20-roll game ending open, stays white.
						if ( iCount + 1 == BowlingScoreCard.MAX_FRAMES * BowlingScoreCard.MAX_ROLLS + 1 ) {				// last roll in a complete game
							scoreCardFrameStyle.normal.textColor = Color.white;					
						}
						else if ( iCount + 1 == BowlingScoreCard.MAX_FRAMES * BowlingScoreCard.MAX_ROLLS && strPinsKnockedText != "/" && strPinsKnockedText != "X" ) {			// last roll in a complete, but not spare game
							scoreCardFrameStyle.normal.textColor = Color.white;
						}
						else if ( iCount  == bowlingScore.rolls.Count - 1 ) {		// last frame in the list
							if ( bowlingScore.rolls[iCount].iFramePosition == 0 || strPinsKnockedText == "/" || strPinsKnockedText == "X" ) {				// spares and strikes have to be wrapped up with a 0 roll
								scoreCardFrameStyle.normal.textColor = Color.yellow;
							}
						}
						else if ( iCount == bowlingScore.rolls.Count - 2 && strPinsKnockedText == "X" ) {		// special case strike in penultimate roll, followed by 0 ballthrown count
							scoreCardFrameStyle.normal.textColor = Color.yellow;
						}

						// x = card left + 147 + 2 per finished cell pair + 23 per cell; cell 3
						// gives 147 + 2 + 69 = 218.
						Rect frameJudge = new Rect( scorerName.x + iBumperWidth + iHeaderWidth + iBumperWidth + ( iBumperWidth * ( iCurrentFrame / 2 ) ) + ( iHalfColumnWidth * iCurrentFrame ), rectScoreCard.y + iHeaderHeight + ( iHeaderHeight * iPlayersPrinted ), iHalfColumnWidth, iHalfRowHeight );
						GUI.Label( frameJudge, strPinsKnockedText, scoreCardRollStyle );
						
						// Cell index / 2, clamped to 9, so cells 18, 19 and 20 all map to the last
						// frame.
						int iBowlingScoreCardFrameNumber = Mathf.Clamp( ( iCurrentFrame / 2 ), 0, BowlingScoreCard.MAX_FRAMES - 1 );
						iCurrentFrame++;

						// handle strike at line, which still counts as a frame, but has to be skipped for total purposes 
						if ( strPinsKnockedText == "X" && iBowlingScoreCardFrameNumber != BowlingScoreCard.MAX_FRAMES - 1 ) {		// skip gap in game total if normal strike
							iCurrentFrame++;
						}
						
						int iFrameCumulativeScore 	= GetCumulativeScore( iFrameByFrameScore, iBowlingScoreCardFrameNumber );
	
						Rect frameScore = new Rect( scorerName.x + iBumperWidth + iHeaderWidth + ( ( iColumnWidth + iBumperWidth ) * iBowlingScoreCardFrameNumber ), rectScoreCard.y + iHeaderHeight + ( iHalfRowHeight ) + ( iHeaderHeight * iPlayersPrinted ), iColumnWidth, iHalfRowHeight );
						// A running total of zero is not drawn.
						if ( iFrameCumulativeScore != 0 ) {
							GUI.Label( frameScore, iFrameCumulativeScore.ToString(), scoreCardFrameStyle );
						}

						// Set only once the game is complete. Each roll overwrites it, so it ends
						// as the total through the last roll's frame.
						if ( bowlingScore.IsGameComplete() ) {
							iLastFrameScore = iFrameCumulativeScore;
						}
						
						iPreviousPinCount = iPinCount;
						iPinCount = bowlingScore.rolls[iCount].iKnockedPins.Count;
					}
					
					// total calc
					if ( iLastFrameScore > 0 ) {
						// The grand total sits in a full-height cell at the card's right edge,
						// drawn only when above zero.
						Rect totalScore = new Rect( scorerName.x + rectScoreCard.width - iBumperWidth - iColumnWidth, rectScoreCard.y + iHeaderHeight + ( iHeaderHeight * iPlayersPrinted ), iColumnWidth, iRowHeight );
						GUI.Label( totalScore, iLastFrameScore.ToString(), scoreCardNameStyle );
					}

					iPlayersPrinted++;
				}
			}
		}
	}
}

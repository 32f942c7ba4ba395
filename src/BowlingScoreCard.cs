using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Score card for one lane: one BowlingScore per player, keyed by player name, plus the shared game
/// state that travels with it.
/// </summary>
public class BowlingScoreCard  {
	
 	public const int MAX_FRAMES	= 10;
 	public const int MAX_PINS	= 10;
 	/// <summary>
 	/// A full game is at most MAX_FRAMES * MAX_ROLLS + 1 = 21 rolls; the extra one exists only in
 	/// the last frame.
 	/// </summary>
 	public const int MAX_ROLLS	= 2;		// most allowed per frame except at MAX_FRAMES and possibly in special case

	public string					UpdatedBy;
	public string					GameName;
	public int						UpdateSequenceNumber;
	public int						RematchCounter;
	public double					TimeUpdated;
	public string					FirstPlayer;
	public string					SecondPlayer;
	public string					CurrentPlayer;
	public string					ForfeitingPlayer;
	public string					Lane;
	public int						BumpersChoice;
	public BowlingBallController.BowlingBallState	ballState;
	public Dictionary<string, BowlingScore>	bowlingScores;

	/// <summary>
	/// One throw; the pin count is the size of iKnockedPins, so a roll is scored by how many
	/// entries it holds.
	/// </summary>
	public class Roll {
		public List<int>	iKnockedPins;
		public int			iFramePosition;		// used to track stage of play in a single frame
		public int			iPlayedInFrame;		// 0 or 1 for starts.  2 for end, where player got a genuine extra roll

		public Roll() {
		}
		
		public Roll( int iPosition ) {
			iFramePosition = iPosition;
		}
	}
	
	public class BowlingFrame {

    	public List<Roll>	rolls;
		
		public BowlingFrame() {
		}
	}
	
	/// <summary>
	/// Rolls for one player in throw order; frame boundaries are never stored, only each roll's
	/// iFramePosition.
	/// </summary>
	public class BowlingScore {
		public int				iCurrentFrame;
		public string			playerName;
		public List<Roll>		rolls;

			
		public BowlingScore() {		// default constructor for deserializing
		}
		
		public BowlingScore( string playerA ) {
			playerName = playerA;
            rolls = new List<Roll>();
		}
		
		/// <summary>
		/// Rolls arriving once iCurrentFrame has reached MAX_FRAMES are dropped. The new roll's
		/// iFramePosition is worked out from the roll before it, so the caller's value is
		/// overwritten whenever there is an earlier roll.
		/// </summary>
		public void AddRoll( Roll roll ) {
			if ( iCurrentFrame < MAX_FRAMES ) {
	            rolls.Add( roll );

                // could go to the next frame
                if ( roll.iKnockedPins.Count == MAX_PINS && iCurrentFrame < MAX_FRAMES - 1 &&
				     ( rolls.Count < 2 || rolls[rolls.Count - 2].iFramePosition != 0 || rolls[rolls.Count - 2].iKnockedPins.Count == MAX_PINS ) ) {	// ten after a gutter ball is a spare
					iCurrentFrame++;
                }

				// update the type of roll we've had, so we know what we are expecting next
				if ( rolls.Count > 1 ) {
					if ( rolls[rolls.Count - 2].iFramePosition == 0 ) {
						if ( rolls[rolls.Count - 2].iKnockedPins.Count != MAX_PINS ) {
							rolls[rolls.Count - 1].iFramePosition = 1;
						}
						else  {	// was strike
							// A roll after a strike starts a new frame, except after a strike in the
							// last frame, where it is the second roll of that frame.
							if ( PlayingFrame( rolls.Count - 2 ) != iCurrentFrame ) {
								rolls[rolls.Count - 1].iFramePosition = 0;
							}
							else {	// only allowed to get two rolls in last frame if spare
								rolls[rolls.Count - 1].iFramePosition = 1;
							}
						}
					}
					else if ( rolls[rolls.Count - 2].iFramePosition == 1 ) {
						// have to see if this is a special case frame
						if ( iCurrentFrame < MAX_FRAMES - 1 ) {
							rolls[rolls.Count - 1].iFramePosition = 0;
							iCurrentFrame++;
						}
						else {
							// Compares the frame the previous roll was played in with
							// iCurrentFrame. If the previous roll was in frame 9 and this one is
							// the first in the last frame, position 0; otherwise it is the last
							// frame's bonus roll, position 2.
							int iFramePlayed = PlayingFrame( rolls.Count - 2 );		// we haven't played the latest roll yet, so use the last rolls position
							if ( iFramePlayed != iCurrentFrame ) {
								rolls[rolls.Count - 1].iFramePosition = 0;
							}
							else {
								rolls[rolls.Count - 1].iFramePosition = 2;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// True when the last frame's second roll is a strike or makes a spare, so the pins are set
		/// again for the third. Throws if rolls is empty.
		/// </summary>
		public bool IsFrameSpecial() {
			if ( rolls[rolls.Count - 1].iFramePosition == 1 && iCurrentFrame == MAX_FRAMES - 1 &&
			     ( rolls[rolls.Count - 1].iKnockedPins.Count == MAX_PINS || rolls[rolls.Count - 1].iKnockedPins.Count + rolls[rolls.Count - 2].iKnockedPins.Count == MAX_PINS ) ) {
				return true;
			}
			return false;
		}
	
		/// <summary>
		/// True when the most recent roll closed its frame. In the last frame, position 1 completes
		/// it only when the two rolls stay under MAX_PINS, for example 4 then 3; 6 then 4 waits for
		/// a third roll.
		/// </summary>
		public bool IsFrameComplete() {		// not cricket or tennis scoring specific atm - just normal bowling!
			bool bComplete = false;

			if ( rolls.Count > 0 ) {
				if ( rolls[rolls.Count - 1].iFramePosition == 0 &&  rolls[rolls.Count - 1].iKnockedPins.Count < MAX_PINS ) {
					bComplete = false;
				}
				else if ( rolls[rolls.Count - 1].iFramePosition == 0 &&  rolls[rolls.Count - 1].iKnockedPins.Count == MAX_PINS  && iCurrentFrame < ( MAX_FRAMES - 1 ) ) {
					bComplete = true;		// strike in one go
				}
				else if ( rolls[rolls.Count - 1].iFramePosition == 1 &&  iCurrentFrame < ( MAX_FRAMES - 1 ) ) {
					bComplete = true;		// all other normal frames require a frame packet at least every two rolls to change currentFrame variable
				}
				else if ( iCurrentFrame == ( MAX_FRAMES - 1 ) ) {
					if ( rolls[rolls.Count - 1].iFramePosition == 2 ) {
						bComplete = true;	// sets on last frame require three packets
					}
					else if ( rolls[rolls.Count - 1].iFramePosition == 1 ) {
						if ( rolls[rolls.Count - 1].iKnockedPins.Count + rolls[rolls.Count - 2].iKnockedPins.Count >= MAX_PINS ) {
							bComplete = false;	// 0,1
						}
						else {
							bComplete = true;	// 0,0
						}
					}
				}
			}
			
			return bComplete;
		}

		/// <summary>
		/// Only the last roll decides this. Position 2 means the bonus roll is in, and an open last
		/// frame ends after its second roll. 21 rolls is also accepted as complete. Throws on an
		/// empty roll list once iCurrentFrame is the last frame.
		/// </summary>
		public bool IsGameComplete() {		// use this instead of iCurrentFrame == MAX_FRAMES - 1, which wasn't workign right for Tennis
			bool bComplete = false;

			if ( iCurrentFrame == ( MAX_FRAMES - 1 ) ) {
				if ( rolls[rolls.Count - 1].iFramePosition == 2 ) {	// Strike at end, so 9 frames' worth to complete
					bComplete = true;
				}
				else if ( rolls[rolls.Count - 1].iFramePosition == 1 && rolls[rolls.Count - 1].iKnockedPins.Count + rolls[rolls.Count - 2].iKnockedPins.Count < MAX_PINS ) {
					bComplete = true;		// 0,0 at end, so 9 frames' worth to complete
				}
				else if ( rolls.Count == MAX_FRAMES * MAX_ROLLS + 1 ) {
					bComplete = true;
				}
			}

			return bComplete;
		}

		/// <summary>
		/// Replays the first iRollsToCheck rolls and returns the frame index the replay ends on. It
		/// uses the same stepping as Score; the per-frame totals it builds are thrown away.
		/// </summary>
		public int PlayingFrame( int iRollsToCheck ) {		// thought this could be a one-liner using the iCurrentFrame variable but it wasn't!

			int iCurrentFrame = 0;
			int[] iScores = new int[MAX_FRAMES];
			int iRollsBonus = 0;
			int iPinCount = 0;

			for ( int iRoll = 0; iRoll < Mathf.Min( rolls.Count, iRollsToCheck ); iRoll++ ) {
				iScores[iCurrentFrame] += rolls[iRoll].iKnockedPins.Count;
				
				// apply bonus for frame score, calculated as you go along
				if ( rolls[iRoll].iKnockedPins.Count == MAX_PINS && ( iRoll == 0 || rolls[iRoll - 1].iFramePosition != 0 || rolls[iRoll - 1].iKnockedPins.Count == MAX_PINS ) ) {
					// Roll indices count throws, not frame slots, so the bonus size depends on how
					// far into the list the roll is. Below index 19 a strike earns the next two
					// rolls.
					if ( iRoll < MAX_FRAMES * MAX_ROLLS - 1 ) {
						iRollsBonus = 2;
					}
					else if ( iRoll < MAX_FRAMES * MAX_ROLLS ) {
						iRollsBonus = 1;
					}
					else {
						iRollsBonus = 0;
					}
				}
				else {
					if ( iScores[iCurrentFrame] >= MAX_PINS ) {
						if ( iRoll < MAX_FRAMES * MAX_ROLLS ) {
							iRollsBonus = 1;
						}
						else {
							iRollsBonus = 0;
						}
					}
					else {
						iRollsBonus = 0;	// all standard rolls in first nine frames need 1 packet each
					}
				}
				
				// Bonuses are added only to frames 1-9. The last frame's bonus rolls are simply
				// summed into that frame, since iCurrentFrame never moves past it.
				if ( iCurrentFrame < MAX_FRAMES - 1 ) {		// only increase bonus for frames 1-9, final frame done as normal
					// Stops at the end of the list, so a strike whose next rolls are not thrown
					// yet shows a partial total that grows as they arrive.
					for ( int iFutureRoll = 1; iFutureRoll <= iRollsBonus && iRoll + iFutureRoll < rolls.Count; iFutureRoll++ ) {
						iScores[iCurrentFrame] += rolls[iRoll + iFutureRoll].iKnockedPins.Count;		// wrap around into next frame for strikes and spares
					}
				}
								
				if ( rolls[iRoll].iKnockedPins.Count == MAX_PINS && iCurrentFrame < MAX_FRAMES - 1 ) {		// don't increase currentframe count in last frame as it's a special case
					iCurrentFrame++;
				}
				else if ( rolls[iRoll].iFramePosition == 1 && iCurrentFrame < MAX_FRAMES - 1 ) {
					iCurrentFrame++;
				}
			}

			return iCurrentFrame;
		}

		/// <summary>
		/// Returns the per-frame score, not the running total. Example: strike, then 3 and 4 gives
		/// frame 0 = 10+3+4 = 17 and frame 1 = 7.
		/// </summary>
		public int[] Score() {
			int iCurrentFrame = 0;
			int[] iScores = new int[MAX_FRAMES];
			int iRollsBonus = 0;
			int iPinCount = 0;

			for ( int iRoll = 0; iRoll < rolls.Count; iRoll++ ) {
				iScores[iCurrentFrame] += rolls[iRoll].iKnockedPins.Count;
				
				// apply bonus for frame score, calculated as you go along
				if ( rolls[iRoll].iKnockedPins.Count == MAX_PINS && ( iRoll == 0 || rolls[iRoll - 1].iFramePosition != 0 || rolls[iRoll - 1].iKnockedPins.Count == MAX_PINS ) ) {
					if ( iRoll < MAX_FRAMES * MAX_ROLLS - 1 ) {
						iRollsBonus = 2;
					}
					else if ( iRoll < MAX_FRAMES * MAX_ROLLS ) {
						iRollsBonus = 1;
					}
					else {
						iRollsBonus = 0;
					}
				}
				else {
					if ( iScores[iCurrentFrame] >= MAX_PINS ) {
						if ( iRoll < MAX_FRAMES * MAX_ROLLS ) {
							iRollsBonus = 1;
						}
						else {
							iRollsBonus = 0;
						}
					}
					else {
						iRollsBonus = 0;	// all standard rolls in first nine frames need 1 packet each
					}
				}
				
				if ( iCurrentFrame < MAX_FRAMES - 1 ) {		// only increase bonus for frames 1-9, final frame done as normal
					for ( int iFutureRoll = 1; iFutureRoll <= iRollsBonus && iRoll + iFutureRoll < rolls.Count; iFutureRoll++ ) {
						iScores[iCurrentFrame] += rolls[iRoll + iFutureRoll].iKnockedPins.Count;		// wrap around into next frame for strikes and spares
					}
				}
								
				if ( rolls[iRoll].iKnockedPins.Count == MAX_PINS && iCurrentFrame < MAX_FRAMES - 1 ) {		// don't increase currentframe count in last frame as it's a special case
					iCurrentFrame++;
				}
				else if ( rolls[iRoll].iFramePosition == 1 && iCurrentFrame < MAX_FRAMES - 1 ) {
					iCurrentFrame++;
				}
			}

			return iScores;
		}
	}
	
	public BowlingScoreCard() {		// default constructor for deserializing
	}
	
	/// <summary>
	/// The dictionary is always new at this point, so the Clear branch is never taken. A null or
	/// empty PlayerB gives a one-player card.
	/// </summary>
	public BowlingScoreCard( string LaneName, string PlayerA, string PlayerB ) {
		FirstPlayer		= PlayerA;
		SecondPlayer	= PlayerB;
		Lane			= LaneName;

		GameName = PlayerA;
		UpdateSequenceNumber = 0;
		CurrentPlayer = PlayerA;

		if ( bowlingScores == null ) {
			bowlingScores = new Dictionary<string, BowlingScore>();
		}
		else  {
			bowlingScores.Clear();
		}

		BowlingScore bowlingScoreA = new BowlingScore( PlayerA );
		bowlingScores[PlayerA] = bowlingScoreA;
		
		if ( PlayerB != null && PlayerB != string.Empty ) {
			GameName += " vs " + PlayerB;

			BowlingScore bowlingScoreB = new BowlingScore( PlayerB );
			bowlingScores[PlayerB] = bowlingScoreB;
		}
	}

	/// <summary>
	/// True only once every player has finished; an empty dictionary counts as complete.
	/// </summary>
	public bool IsGameComplete() {
		bool bComplete = true;
		
		foreach( BowlingScore bs in bowlingScores.Values ) {
			if ( bs.IsGameComplete() == false ) {
				bComplete = false;
				break;
			}
		}
		
		return bComplete;
	}
	
}

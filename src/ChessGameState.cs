using UnityEngine;
using System;

public class ChessGameState
{
	private  const int	THREEPEAT_SIZE	= 400 * 4;
	
	private  const int	NUM_CELLS		= 64;
	private  const int	NUM_RANKS 		= 8;
	private  const int	NUM_FILES 		= 8;
	private  const int 	EMPTY_SQUARE 	= 0;

	private  const string NUMBERS_STRING		= "123456789";				
	private  const string RANK_STRING 			= "12345678"; 
	private  const string FILE_STRING 			= "abcdefgh"; 
	private  const string WHITE_PIECES_STRING	= "PBNRQK";
	private  const string BLACK_PIECES_STRING 	= "pbnrqk";
	private  const string PIECES_DRAW_STRING 	= "kqrnbp PBNRQK";

	public const int WHITE = 1;
	public const int BLACK = -1;
	public const int NOT_DEFINED = 0;
	public const int FORWARD_DIRECTION_WHITE = -1;
	public const int FORWARD_DIRECTION_BLACK =  1;
	public const string strWHITE = "white";
	public const string strBLACK = "black";
	public const string strERROR = "error";
	
	// Face each piece as an integer
	const int EMPTY  = 0;
	const int PAWN   = 1;
	const int BISHOP = 2;
	const int KNIGHT = 3;
	const int ROOK   = 4;
	const int QUEEN  = 5;
	const int KING   = 6;	

	private const string INITIAL_FEN	= "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
	
	private bool _bValidMove		= true;
	private bool _bCanCastleWhiteQueenSide 	= false;
	private bool _bCanCastleWhiteKingSide 	= false;
	private bool _bCanCastleBlackQueenSide	= false;
	private bool _bCanCastleBlackKingSide 	= false;
	private bool _bGameOver			= false;
	private bool _bCheck			= false;

	private int  _iHalfMoveClock	= 0;
	private int  _iEnPassant		= -1; // This is a square on a rank, one move forward for the uncapturing pawn
	private int  _iPossibleEnPassant=-1; // This is a square on a rank, two moves forward of a double pawn move
	public int  _iTurnNumber		= 0;
	private int  _iCastleRook		= -1;
	private int  _iSquareToCapture	= -1;
	private int  _iSquareBeingMoved	= -1;
	private int  _iSelectedSquare	= -1;
	private int  _iWhiteKingLocation= -1;
	private int  _iBlackKingLocation= -1;
	public int  _iTurnColor		= WHITE;
	private int  _iPromotePawn		= 0;
	private int  _iWinner			= 0;
	public int  _iThreepeatPieceCount	= 0;
	public int _iThreepeatBoardCount	= 0;

	private int[] _aiBoardContents = new int[NUM_CELLS];
	
	// Strings
	private String _sHelper					= String.Empty; 
	private String _sSAN					= String.Empty; 
	private String _sLastMove				= String.Empty; 
	private String _sWhitePiecesCaptured	= String.Empty; 
	private String _sBlackPiecesCaptured	= String.Empty; 
	
	public bool _bThreePeat					= false;
    public byte[] byteThreepeat = new byte[ THREEPEAT_SIZE ];
	
	public ChessGameState( )
	{
	}
	
	public ChessGameState( bool bInit )
	{
		// Set the board as the initial position at the start of the game
		SetBoardState( INITIAL_FEN );
	}
	
	public void ProcessMove( String move, String sPromotePawn )
	{		
		int iFrom = GetIndexFromRankFile( move.Substring( 0, 2 ) );
		int iTo   = GetIndexFromRankFile( move.Substring( 2, 2 ) );
		
		if( isPromotionMove( iFrom, iTo ) == false )
		{
			sPromotePawn = String.Empty; // Lets double check that we want to promote
		}
		
		ProcessMove( iFrom, iTo, sPromotePawn );
	}
	
	public bool isPromotionMove( string strMove )
	{
		int iFrom = GetIndexFromRankFile( strMove.Substring( 0, 2 ) );
		int iTo   = GetIndexFromRankFile( strMove.Substring( 2, 2 ) );
	
		return isPromotionMove( iFrom, iTo );
	}
	
	public bool isPromotionMove( int nFrom, int nTo )
	{		
		// Reads the board before the move is made, so it must be called before ProcessMove
		// commits.
		int pieceToMove = Math.Abs(_aiBoardContents[ nFrom ]);
		int currentTurn = _iTurnColor;
		if( pieceToMove == PAWN )
		{
			int rankTo = getRank( nTo );
			// White moves toward row 0, which is rank 8; black moves toward row 7.
			if( rankTo == 0 && _iTurnColor == WHITE ||
			    rankTo == 7 && _iTurnColor == BLACK )
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool IsPromotionPossible()
	{
		// Index 8 is the start of the row just before white's last rank (rank 7); 48 is the
		// matching row for black (rank 2).
		int white8thRank = 8;
		int black8thRank = 48;
		int i8thRankTurnToMove = 0;
		int nextTurnColor = 0;
		if( _iTurnColor == WHITE )
		{
			i8thRankTurnToMove = white8thRank;
			nextTurnColor = FORWARD_DIRECTION_WHITE;
		}
		else if( _iTurnColor == BLACK )
		{
			i8thRankTurnToMove = black8thRank;
			nextTurnColor = FORWARD_DIRECTION_BLACK;
		}
		
		// Check all of the back rank for pawns
		for( int col = 0; col < 8; ++col )
		{
			int iSquare = i8thRankTurnToMove + col;
			if( Math.Abs(_aiBoardContents[ iSquare ]) == PAWN &&
				Math.Sign(_aiBoardContents[ iSquare ]) == _iTurnColor )
			{
				// Check the three squares in front of the pawn for a valid move
				int iTo =     iSquare + (8*nextTurnColor);
				// Diagonal neighbours of the square ahead. Near the a or h file these can wrap to
				// the other edge, but canPawnMove rejects them by file distance.
				int iToLeft = iTo + nextTurnColor;
				int iToRight= iTo - nextTurnColor;
				if( canPawnMove( iSquare, iTo, _iTurnColor ) )
					return true;
				if( canPawnMove( iSquare, iToLeft, _iTurnColor ) )
					return true;
				if( canPawnMove( iSquare, iToRight, _iTurnColor ) )
					return true;
			}
		}
		
		return false;
	}
	
	public int[] getMoveTargets( int iFrom )
	{
		int[] moveTargetsArray = new int[ 0 ];
		
		int iToMove = _aiBoardContents[ iFrom ];
		
		for( int iTo = 0; iTo < NUM_CELLS; ++iTo )
		{
			if( IsValidMove( iFrom, iTo, _iTurnColor ) )
			{
				int[] oldArray = moveTargetsArray;
			    moveTargetsArray = new int[moveTargetsArray.Length + 1];
				System.Array.Copy( oldArray, moveTargetsArray, oldArray.Length ); 
				moveTargetsArray[ moveTargetsArray.Length - 1 ] = iTo;
			}
		}
		
		return moveTargetsArray;
	}
	
	public char getPieceType( int iIndex )
	{
		char rsltChar = '#';
		int iAdjusted = Math.Abs( _aiBoardContents[ iIndex ] );
		iAdjusted--;
		// Empty squares give -1 after the decrement, so they return '#'.
		if( iAdjusted >= 0 && iAdjusted < BLACK_PIECES_STRING.Length )
		{
			rsltChar = BLACK_PIECES_STRING[ iAdjusted ];
		}
		
		return rsltChar;
	}
	
	public int[] GetMoveablePieces()
	{
		int[] moveablePieces = new int[ 0 ];
		
		for( int iFrom = 0; iFrom < NUM_CELLS; ++iFrom )
		{
			int iToMove = _aiBoardContents[ iFrom ];
			if( iToMove != EMPTY_SQUARE && Math.Sign( iToMove ) == _iTurnColor ) 
			{
				bool moveFound = false;
				for( int iTo = 0; iTo < NUM_CELLS && !moveFound; ++iTo )
				{
					moveFound = IsValidMove( iFrom, iTo, _iTurnColor );
				}
				
				if( moveFound )
				{
					int[] oldArray = moveablePieces;
				    moveablePieces = new int[moveablePieces.Length + 1];
					System.Array.Copy( oldArray, moveablePieces, oldArray.Length ); 
					moveablePieces[ moveablePieces.Length - 1 ] = iFrom;
				}
			}
		}
		
		return moveablePieces;
	}
	
	public void ProcessMove( int nFrom, int nTo, String sPromotePawn )
	{		
		// The promote letter is matched against "PBNRQK", so 'q' or 'Q' gives 5. A letter not in
		// the string gives 0.
		_iPromotePawn = (sPromotePawn != String.Empty) 
			? (WHITE_PIECES_STRING.IndexOf( sPromotePawn.ToUpper() ) + 1)
			: EMPTY_SQUARE;

		// Repetition is judged separately by checkThreepeat after the move; this resets its
		// earlier result.
		_bThreePeat = false;
		
		// Init this.
		this._iPossibleEnPassant = -1;
		// Opponent move cleans this.
		
		// Reset before use
		_bValidMove = true;
		_iSquareBeingMoved = nFrom;
		_iSelectedSquare   = nTo;
		movePiece();
	}

	public bool IsValidMove( )
	{
		bool rslt = _bValidMove;
		_bValidMove = true;
		return rslt;
	}
	
	// Returns the color to move next
	public int NextTurnColor( )
	{
		return _iTurnColor;
	}
	
	public String getActiveColor()
	{		
		if( this._iTurnColor == WHITE )
			return strWHITE;
		if( this._iTurnColor == BLACK )
			return strBLACK;
		return strERROR;
	}
	
	public bool IsMoveAllowed( int iTurnColor )
	{
		return (_iTurnColor == iTurnColor);
	}
	
	public bool IsGameOver( )
	{
		return _bGameOver;
	}
	
	public bool InCheck( )
	{
		return _bCheck;
	}

	public bool FiftyPawnMoves()
	{
		return (_iHalfMoveClock >= 100);
	}	
	
	public bool ThreePeat()
	{
		return _bThreePeat;
	}
	
	public int Winner( )
	{
		return _iWinner;
	}
	
	public String LastMove
	{
		get { return _sLastMove; }
	}

	public String SAN
	{
		get { return _sSAN; }
		set 
		{
			_sSAN = value; 
		}
	}

	public String Message
	{
		get { return _sHelper; }
	}
	
	// Stringify the game state
	public override String ToString( )
	{
		return getBoardState( );
	}
	
	// Set board state based on fen notation
	public void SetBoardState( String sFEN ) 
	{
		char ch;

		int iSquare = 0;
		int iPosInFen = 0;
		string strPosPortionOfFen;
		int iFenSpaceOne   = sFEN.IndexOf( ' ' );
		int iFenSpaceTwo   = sFEN.IndexOf( ' ', iFenSpaceOne + 1 );
		int iFenSpaceThree = sFEN.IndexOf( ' ', iFenSpaceTwo + 1 );		
		int iFenSpaceFour  = sFEN.IndexOf( ' ', iFenSpaceThree + 1 );
		int iFenSpaceFive  = sFEN.IndexOf( ' ', iFenSpaceFour + 1 );
		int iFenEnd		   = sFEN.Length;

		// Start counts of pawns, bishops, knights, rooks and queens. Each piece found on the board
		// is subtracted from these.
		int[] aiWhitePiecesTaken = new int[] { 8, 2, 2, 2, 1 };
		int[] aiBlackPiecesTaken = new int[] { 8, 2, 2, 2, 1 };

		// Reset
		_bCanCastleWhiteQueenSide = false;
		_bCanCastleWhiteKingSide = false;
		_bCanCastleBlackQueenSide = false;
		_bCanCastleBlackKingSide = false;
		_iEnPassant = -1;
		_iHalfMoveClock = 0;
		_iTurnNumber = 0;
		
		if( iFenSpaceOne == -1 )
		{
			strPosPortionOfFen = sFEN; // Just in case we only get the board position part
		}
		else
		{
			strPosPortionOfFen = sFEN.Substring( 0, iFenSpaceOne ); // Just the board position part
		}
		
		// Squares missing at the end of a short position string are filled as empty, via the '?'
		// fallback.
		while( iSquare < NUM_CELLS )
		{
			if( iPosInFen < strPosPortionOfFen.Length )
			{
				ch = strPosPortionOfFen[ iPosInFen++ ];
			}
			else
			{
				ch = '?';
			}

			// Empty cells or pieces on the board
			if( NUMBERS_STRING.IndexOf( ch ) != -1 )
			{
				int iNumbsAdvance = NUMBERS_STRING.IndexOf( ch ) + 1;
				
				for( int i = 0; i < iNumbsAdvance; ++i ) // advance past empty cells
				{
					_aiBoardContents[ iSquare++ ] = EMPTY;
				}
			}
			else if( PIECES_DRAW_STRING.IndexOf( ch ) != -1 )	// Pieces
			{
				// PIECES_DRAW_STRING is laid out so index minus 6 gives a signed piece code: 'k'
				// is at 0, giving -6; ' ' is at 6, giving 0; 'K' is at 12, giving 6. White is
				// positive.
				_aiBoardContents[ iSquare ] = PIECES_DRAW_STRING.IndexOf( ch ) - KING;
				
				if( Math.Abs( _aiBoardContents[ iSquare ] ) == KING )
				{
					if( Math.Sign( _aiBoardContents[ iSquare ] ) == WHITE )
					{
						_iWhiteKingLocation = iSquare;
					}
					else
					{
						_iBlackKingLocation = iSquare;
					}
				}
				else if( Math.Sign( _aiBoardContents[ iSquare ] ) == WHITE )
				{
					aiWhitePiecesTaken[ Math.Abs( _aiBoardContents[ iSquare ] ) - 1 ] -= 1;
				}
				else
				{
					aiBlackPiecesTaken[ Math.Abs( _aiBoardContents[ iSquare ] ) - 1 ] -= 1;
				}
				
				++iSquare;
			}
			else if( ch == '/' ) // New Rank
			{
			    // Round iSquare up to the next multiple of eight
				int iNextRank = ((iSquare + 7) / 8) * 8;
				int iStart = iSquare;
				for( int i = iStart; i < iNextRank; ++i )
				{
					_aiBoardContents[ iSquare++ ] = EMPTY;
				}
			}
			else // this shouldn't happen...
			{
				_aiBoardContents[ iSquare++ ] = EMPTY;
			}
		}
		
		// Now process the rest of the fen, if necessary
		
		// Turn color to move
		if( iFenSpaceTwo < 1 )
		{
			_iTurnColor = WHITE;
		}
		else if( sFEN[ iFenSpaceTwo - 1 ] == 'w' )
		{
			_iTurnColor = WHITE;
		}
		else // 'b'
		{
			_iTurnColor = BLACK;
		}
		
		// Castle permissions
		if( iFenSpaceThree > -1 && iFenSpaceTwo > -1 ) // We have the castle permission substring
		{				
			string strCastlePermissions = sFEN.Substring( iFenSpaceTwo + 1, iFenSpaceThree - (iFenSpaceTwo + 1) );
			for( int i = 0; i < strCastlePermissions.Length; ++i )
			{
				switch( strCastlePermissions[i] )
				{
				case 'Q':
					_bCanCastleWhiteQueenSide = true;
					break;
				case 'K':
					_bCanCastleWhiteKingSide = true;
					break;
				case 'q':
					_bCanCastleBlackQueenSide = true;
					break;
				case 'k':
					_bCanCastleBlackKingSide = true;
					break;
				}
			}
		}
		
		// En Passant
		if( iFenSpaceFour > -1 && iFenSpaceThree > -1 ) // We have the en passant target string
		{
			string rfIndex = sFEN.Substring( iFenSpaceThree + 1, iFenSpaceFour -(iFenSpaceThree + 1) );
			if( rfIndex.Length > 1 ) // Don't include the '-'
			{
				_iEnPassant = GetIndexFromRankFile( rfIndex );
			}
		}
		if( iFenSpaceFive > -1 && iFenSpaceFour > -1 ) // We have the half move clock string
		{
			_iHalfMoveClock = Convert.ToInt32( sFEN.Substring( iFenSpaceFour + 1, iFenSpaceFive - (iFenSpaceFour + 1) ) );
		}
				
		// Turn number
		if( iFenEnd > -1 && iFenSpaceFive > -1 )
		{
			_iTurnNumber = Convert.ToInt32( sFEN.Substring( iFenSpaceFive + 1, iFenEnd - (iFenSpaceFive + 1) ) );
		}
		
		// Run the checks for game start
		_bCheck = doesMoveCheckMe( -1, -1, _iTurnColor );
		checkIfGameIsOver( );
	}
	
	// Board position, Turn color, Castle rights, En passant rights, 50 move rule progress, move count
	public String getBoardState()
	{
		String fben = String.Empty;
		
		int rankLen = 0;
		for( int i = 0; i < NUM_CELLS; ++i )
		{
			if( (i % 8) == 0 && i > 0 )
			{
				// Any run of empty squares is flushed before the rank separator, as the position
				// notation requires.
				if( rankLen > 0 )
				{
					fben += rankLen;
				}
				fben += "/";
				rankLen = 0;
			}
			if( _aiBoardContents[ i ] == 0 )
			{
				++rankLen;
			}
			else // The cell has a piece in it...
			{
				if( (_aiBoardContents[ i ] + KING) >= 0 &&
					(_aiBoardContents[ i ] + KING) < PIECES_DRAW_STRING.Length )
				{
					if( rankLen > 0 )
					{
						fben += rankLen;
					}
					fben += PIECES_DRAW_STRING[ _aiBoardContents[ i ] + KING ];
					rankLen = 0;
				}
			}
		}
		
		if( rankLen > 0 )
		{
			fben += rankLen;
		}

		// We just printed the required board position part of the fen (8 ranks separated by '/' characters)
		// Now print the optional parts of the fen
		if( _iTurnColor == WHITE )
		{
			fben += " w ";
		}
		else
		{
			fben += " b ";
		}

		if( _bCanCastleWhiteKingSide )
		{
			fben +="K";
		}
		
		if( _bCanCastleWhiteQueenSide )
		{
			fben +="Q";
		}
		
		if( _bCanCastleBlackKingSide )
		{
			fben +="k";
		}
		
		if( _bCanCastleBlackQueenSide )
		{
			fben +="q";
		}
		
		// A single '-' is written only when no side may castle at all.
		if( !_bCanCastleWhiteKingSide && !_bCanCastleWhiteQueenSide && !_bCanCastleBlackKingSide && !_bCanCastleBlackQueenSide )
		{
			fben +="-";
		}
		if( _iEnPassant != -1 )
		{
			fben += " " + getRankFileFromIndex( _iEnPassant ) + " ";
		}
		else
		{
			fben += " - ";
		}
		
		fben += _iHalfMoveClock + " " + _iTurnNumber; // Keep track of how may moves w/no capture / pawn move

		return fben;
	}
	
	public String checkThreepeat( String strThreepeat, out bool bRepeatedMoreThanTwice, bool bReadOnly )
	{
		bRepeatedMoreThanTwice = false;		

        // The format is "base64 boards|board count|pieces per board|max length". Each board is
        // stored as pairs of square index and signed piece code, for occupied squares only, in
        // square order.
        string[] strThreepeatSplit = strThreepeat.Split('|');
		byte[] bytes = System.Convert.FromBase64String( strThreepeatSplit[0] );

		int iBoardCount 	= Convert.ToInt32( strThreepeatSplit[1] );
		int iPieceCount 	= Convert.ToInt32( strThreepeatSplit[2] );
		int iMaxThreepeatLen= Convert.ToInt32( strThreepeatSplit[3] );
		
		_iThreepeatBoardCount = iBoardCount;
		_iThreepeatPieceCount = iPieceCount;
			
		byte[] currentBoard = new byte[ NUM_CELLS ];
		int iPieceMapIdx = 0;
		int iOccupiedCells = 0;
		// Convert the 'board' to a byte array to compare
		for( int i = 0; i < NUM_CELLS; ++i )
		{
		    if( _aiBoardContents[ i ] != EMPTY )
		    {
		        currentBoard[ iPieceMapIdx++ ] = (byte)i;
		        // A negative (black) code is cast to byte, wrapping (e.g. -6 becomes 250).
		        // Comparisons use the same cast, so they stay consistent.
		        currentBoard[ iPieceMapIdx++ ] = (byte)_aiBoardContents[ i ];
				++iOccupiedCells;
		    }
		}

		if( _iThreepeatBoardCount > 0 )
		{			
			int iRepeatedBoardCount = 0;
			for( int i = 0; i < _iThreepeatBoardCount; ++i )
			{
				bool bSame = true;
				// Boards are found by fixed stride: board i starts at i * pieceCount * 2. This
				// holds only while every stored board has the same piece count; after a capture or
				// pawn move movePiece resets the counts.
				int iMatchCursor = i * _iThreepeatPieceCount * 2;
				for( int j = 0; j < (iOccupiedCells * 2) && bSame; ++j )
				{
					if( currentBoard[ j ] != bytes[ iMatchCursor++ ] )
					{
						bSame = false;
					}
				}
				if( bSame == true ) // If for each piece
				{
					++iRepeatedBoardCount;
				}
			}
			// Two earlier matches plus the current position make three occurrences.
			if( iRepeatedBoardCount > 1 )// There have been a twofold so far, and this would be the threefold
			{
				_iWinner = EMPTY;
				_bThreePeat = true;
				_sHelper = "Board state repeated 3 times.";
				_bGameOver = true;
				bRepeatedMoreThanTwice = true;
			}
		}
		
		// Read-only mode detects the repetition but returns the history without adding the current
		// board to it.
		if( bReadOnly == true )
		{
			return strThreepeat;
		}				
		
		// Take the current board, and add it to the end of the 3peat array
		int iNewThreepeatLen = (iOccupiedCells * 2) + (_iThreepeatPieceCount * _iThreepeatBoardCount * 2);
		byte[] addedThreepeat = new byte[ iNewThreepeatLen ];
		if( _iThreepeatPieceCount > 0 )
		{
			bytes.CopyTo( addedThreepeat, 0 );
		}
		iPieceMapIdx =  _iThreepeatPieceCount * _iThreepeatBoardCount * 2;
		for( int i = 0; i < (iOccupiedCells * 2); ++i )
		{
			addedThreepeat[ iPieceMapIdx++ ] = currentBoard[ i ];
		}
		
		if( _iThreepeatPieceCount == 0 )
		{
			_iThreepeatPieceCount = iOccupiedCells;
		}
		
		++_iThreepeatBoardCount;
		
		if( addedThreepeat.Length  > iMaxThreepeatLen )
		{
			iMaxThreepeatLen = addedThreepeat.Length;
		}
		// The three peat string has to be cut to fit in under the 1024 cap
		String rslt = System.Convert.ToBase64String( addedThreepeat ) + "|" + _iThreepeatBoardCount + "|" + _iThreepeatPieceCount + "|" + iMaxThreepeatLen;
		// Keeps the encoded history at or under 980 characters by dropping one oldest board when
		// it is longer.
		rslt = cut3peat( rslt );		
		return rslt;
	}
	
	private String cut3peat( String str3peat )
	{		
		int iMax3peatLen = 980;
		if( str3peat.Length <= iMax3peatLen )
		{
			return str3peat;
		}
		
		string[] strThreepeatSplit = str3peat.Split('|');
		byte[] bytes = System.Convert.FromBase64String( strThreepeatSplit[0] );

		int iBoardCount 	= Convert.ToInt32( strThreepeatSplit[1] );
		int iPieceCount 	= Convert.ToInt32( strThreepeatSplit[2] );
		int iMaxThreepeatLen= Convert.ToInt32( strThreepeatSplit[3] );
			
		--iBoardCount;
		
		// Cut the oldest board from the start of the 3peat string
		int iBytesPerBoard = iPieceCount * 2;
		// Only one board is removed per call, so a string that is still too long after one cut is
		// returned as is.
		int iNewThreepeatLen = (iBoardCount * iBytesPerBoard);
		byte[] cut3peat = new byte[ iNewThreepeatLen ];
		
		int iCutInCursor = iBytesPerBoard;
		int iCutOutCursor = 0;
		for( int i = iCutInCursor; i < bytes.Length; ++i )
		{
			cut3peat[ iCutOutCursor++ ] = bytes[ i ];
		}
		
		return System.Convert.ToBase64String( cut3peat ) + "|" + iBoardCount + "|" + iPieceCount + "|" + iMaxThreepeatLen;
	}
	
	private void movePiece()
	{
	    // A non-zero promote piece means the second half of a promotion: the pawn arrives again
	    // with its chosen piece.
	    bool bPromotion = _iPromotePawn > 0;
		if( _iSquareBeingMoved != -1 ) 
		{
			bool bWasCapture = false;
			int iTo   = _iSelectedSquare;
			int iFrom = _iSquareBeingMoved;
			_iSquareToCapture = iTo;

			// Is this move legal?
			if( IsValidMove( iFrom, iTo, _iTurnColor ) )
			{
                int iPieceMoving = Math.Abs(_aiBoardContents[iFrom]);
                int iMoveColor = _iTurnColor;

				// Promotion in SAN?
				if( iPieceMoving == PAWN )
				{
					int iTargetRank = getRank( iTo );
					if( iTargetRank == 0 && _iTurnColor == WHITE ||
					    iTargetRank == 7 && _iTurnColor == BLACK )
					{
					    // A pawn reaching the last rank with no piece chosen yet is left
					    // uncommitted. The move stays pending, and the move fields are kept so the
					    // follow-up call can finish it.
					    if( bPromotion == false )
					    {
					        bPromotion = true; // Wait for second server message with promote pawn
					    }
					    else
					    {
					        bPromotion = false;
					    }
					}
				}
				
				if( bPromotion == false ) // Not a promotion, just a move
				{
					// The SAN is written before the board changes, because it reads the moving
					// piece and whether the capture square is occupied.
					addMoveToSAN( _iTurnColor, iFrom, iTo, _iSquareToCapture, _iCastleRook, _iPromotePawn );
						
					// Move any captured piece to the piece holder
					if( _iSquareToCapture != iTo && _aiBoardContents[ _iSquareToCapture ] != EMPTY )
					{
						addPieceToCaptureList( _iSquareToCapture );
						_aiBoardContents[ _iSquareToCapture ] = EMPTY;
						bWasCapture = true;
					}
					
					// Now move the moved piece
					if( _aiBoardContents[iTo] != EMPTY )
					{
						// For a normal capture _iSquareToCapture equals iTo, so this records the
						// piece about to be overwritten.
						addPieceToCaptureList( _iSquareToCapture );
						bWasCapture = true;
					}
					_aiBoardContents[iTo] = _aiBoardContents[iFrom];
					if( _iPromotePawn != EMPTY )
					{
						// Replaces the pawn with the promoted piece in the mover's colour, e.g.
						// queen 5 times black -1 gives -5.
						_aiBoardContents[iTo] = _iPromotePawn * _iTurnColor;
					}
					_aiBoardContents[iFrom] = EMPTY;
					
					// Start the other players turn.
					_iTurnColor = -_iTurnColor;
					
					// Increment move count after black
					if( _iTurnColor == WHITE )
					{
						++_iTurnNumber;
					}
					
					// If the move is not a capture, and not a pawn move
					if( bWasCapture == false && iPieceMoving != PAWN )
					{
						++_iHalfMoveClock; // This is counted 100 times (50 moves each) before game can end
					}
					else
					{
						_iHalfMoveClock = 0; // reset
						// Reset the threepeat arrays, no need to find matches
						_iThreepeatBoardCount = 0;
						_iThreepeatPieceCount = 0;
					}
					
					// Update board state after move
					if( iPieceMoving == KING ) // King moved, update castle permission and king check location
					{
						if( iMoveColor == WHITE )
						{
							_iWhiteKingLocation = iTo;
							_bCanCastleWhiteQueenSide = false;
							_bCanCastleWhiteKingSide = false;
						}
						else // BLACK
						{
							_iBlackKingLocation = iTo;
							_bCanCastleBlackQueenSide = false;
							_bCanCastleBlackKingSide = false;
						}
						
						if( _iCastleRook != -1 )
						{
							int iRookCastleDest = getRookCastleDestination();
							if( iRookCastleDest != -1 )
							{
								_aiBoardContents[ iRookCastleDest ] = _aiBoardContents[ _iCastleRook ];
								_aiBoardContents[ _iCastleRook ] = EMPTY;
								_iCastleRook = -1;
							}
						}
					}
					else if( iPieceMoving == ROOK ) // Rook moves can effect castling rules
					{
						int iFrmFile = getFile( iFrom );
						int iFrmRank = getRank( iFrom );

						// Row 0 is rank 8, so corner rooks at 0 and 7 are black's and those at 56
						// and 63 are white's. Losing a rook by capture is handled below.
						if( iFrmRank == 0 ) // Black's back rank
						{
							if( iFrmFile == 0 )
							{
								_bCanCastleBlackQueenSide = false;
							}
							else if( iFrmFile == 7 )
							{
								_bCanCastleBlackKingSide = false;
							}
						}
						else if( iFrmRank == 7 ) // White's back rank
						{
							if( iFrmFile == 0 )
							{
								_bCanCastleWhiteQueenSide = false;
							}
							else if( iFrmFile == 7 )
							{
								_bCanCastleWhiteKingSide = false;
							}
						}
					}
					
					// A move onto a rook's home corner ends castling on that side.
					if( iTo == 0 ) { _bCanCastleBlackQueenSide = false; }
					else if( iTo == 7 ) { _bCanCastleBlackKingSide = false; }
					else if( iTo == 56 ) { _bCanCastleWhiteQueenSide = false; }
					else if( iTo == 63 ) { _bCanCastleWhiteKingSide = false; }
					
					// Only a double push that this move just made leaves an en passant target; any
					// other move clears it back to -1.
					_iEnPassant = _iPossibleEnPassant;			
					
					// Clear state variables
					_iSquareToCapture = -1;
					
					// Board logic check after the move has been made
					_bCheck = doesMoveCheckMe( -1, -1, _iTurnColor );
					checkIfGameIsOver( );
					
					// A mate is shown only by the result text, which checkIfGameIsOver has already
					// added, so '+' is left off.
					if( _bCheck && !_bGameOver ) // Add check to SAN
					{
						_sSAN += "+";
					}
			
				} // END if( bPromotion == false )
			} // END if( IsValidMove( iFrom, iTo, _iTurnColor ) )
		} // END if( _iSquareBeingMoved != -1 )
		
		if( bPromotion == false ) // Done, even if not last move
		{	
			// The current move has ended - clear state variables
			_iSquareBeingMoved = -1;
			_iSquareToCapture = -1;
			_iPossibleEnPassant = -1;
			_iCastleRook = -1;
			_iPromotePawn = EMPTY;
		}
	}
	
	private void addPieceToCaptureList( int iSquare )
	{
		char piece = WHITE_PIECES_STRING[ Math.Abs( _aiBoardContents[ iSquare ] ) - 1 ];
		if( Math.Sign( _aiBoardContents[ iSquare ] ) == WHITE )
		{
			_sWhitePiecesCaptured += piece;
		}
		else
		{
			_sBlackPiecesCaptured += piece;
		}
	}
	
	private void addMoveToSAN( int iTurnColor, int iFrom, int  iTo, int iSquareToCapture, int iCastleRook, int iPromotePawn )
	{
		String sTargetRankFile = getRankFileFromIndex( iTo );
		char movingPiece = WHITE_PIECES_STRING[ Math.Abs( _aiBoardContents[ iFrom ] ) - 1 ];
		
		// '*' separates entries in the SAN record. The move number is added before white's moves
		// only.
		_sSAN += "*";
		_sLastMove = String.Empty;
		if( _iTurnColor == WHITE )
		{
			_sSAN += _iTurnNumber + ".*";
		}

		if( _iCastleRook != -1 )
		{
			if( getFile( _iCastleRook ) == 0 ) // Queenside
			{
			    _sLastMove = "O-O-O";
			}
			else
			{
			    _sLastMove = "O-O";
			}
			
			_sSAN += _sLastMove;
		}
		else
		{
			// Moving piece
			_sLastMove = String.Empty;
			if( movingPiece != 'P' ) // Only print for actual pieces
			{
				_sLastMove += movingPiece;
			}

	
			// If not a pawn move, we need to know if we should add file
			String disambiguatingMove = getMovingPieceSAN( iTurnColor, iFrom, iTo );
			if( disambiguatingMove.Length > 0 )
			{
				_sLastMove += disambiguatingMove;
			}
			else if( _aiBoardContents[ _iSquareToCapture ] != EMPTY &&
			         movingPiece == 'P' )
			{
				String sTargetRankFileFrm = getRankFileFromIndex( iFrom );
				_sLastMove += sTargetRankFileFrm[ 0 ]; // Just the file is needed here
			}
			
			// Moving piece captures another piece
			if( _aiBoardContents[ _iSquareToCapture ] != EMPTY )
			{
				_sLastMove += "x";
			}
			
			_sLastMove += sTargetRankFile;
			if( iPromotePawn != EMPTY )
			{
				_sLastMove += "=" + WHITE_PIECES_STRING[ Math.Abs( iPromotePawn ) - 1 ];
			}
			
			_sSAN += _sLastMove;
		}
	}
	
	// This method returns any disambiguating letters or numbers when two identical pieces
	//   have the same destination
	private String getMovingPieceSAN( int iTurnColor, int iFrom, int iTo )
	{
		String sDisambiguate = String.Empty;
		String frmRankFile = getRankFileFromIndex( iFrom );
		
		int iSameType = -1;
		int iToMove = _aiBoardContents[ iFrom ];
		// Only the first other piece of the same type and colour that can reach iTo is looked at.
		// Pins are not checked, so a pinned piece still triggers disambiguation.
		for( int i = 0; i < NUM_CELLS && iSameType == -1; ++i )
		{
			if( i != iFrom && iToMove == _aiBoardContents[ i ] && canPieceMove( i, iTo ) )
			{
				iSameType = i;
			}
		}
		
		if( iSameType != -1 ) // This piece can move to iTo, so disambiguating is needed
		{
			int sqRank = getRank( iFrom );
			int iRank = getRank( iSameType );
			int sqFile = getFile( iFrom );
			int iFile = getFile( iSameType );
			// The file is added when the two pieces are on different files, and the rank when they
			// are on different ranks; both are added if both differ.
			if( sqFile != iFile && frmRankFile.Length > 1 )	// Add the file when they are on different files
			{
				sDisambiguate += frmRankFile[ 0 ];
			}
			if( sqRank != iRank && frmRankFile.Length > 0 )	
			{
				sDisambiguate += frmRankFile[ 1 ];
			}
		}
		
		return sDisambiguate;
	}

	public bool IsCheckMate()
	{
		if( _bGameOver && _bCheck )
		{
			return true;
		}
		
		return false;
	}

	public bool IsStaleMate()
	{
		if( _bThreePeat )
		{
			return false;
		}
		
		if( _bGameOver && !_bCheck && _iWinner != WHITE && _iWinner != BLACK )
		{
			return true;
		}
		
		return false;
	}
		
	private void checkIfGameIsOver( )
	{
		_iWinner = EMPTY;
		
		// With no legal move, the game is mate if the side is in check and stalemate otherwise.
		// The winner is the side that just moved.
		if( canMakeMove( _iTurnColor ) == false )
		{
			_bGameOver = true;
			
			if( _bCheck )
			{
				_iWinner = -_iTurnColor;
			}
			
			if( _iWinner == WHITE )
			{
				_sSAN += " 1-0";
				_sHelper = "White wins!";
			}
			else if( _iWinner == BLACK )
			{
				_sSAN += " 0-1";
				_sHelper = "Black wins!";
			}
			else
			{
				_sSAN += " 1/2-1/2";
				_sHelper = "Stalemate";
			}
		}
		else if( _iHalfMoveClock >= 100 )
		{
			_bGameOver = true;
			_sHelper = "50 non-pawn moves with no pieces captured.";
		}
	}
	
	// Converts rank and file (e.g. a2 to h8) to board index (0-63)
	public static int GetIndexFromRankFile( String strRankFile ) 
	{
		int index = -1;
		
		if( strRankFile.Length > 1 )
		{
			char file = strRankFile[ 0 ];
			char rank = strRankFile[ 1 ];
			
			int ranki = RANK_STRING.IndexOf( rank );
			int filei = FILE_STRING.IndexOf( file );
			if( ranki > -1 && filei > -1 )
			{
				// Rank 8 maps to row 0. For example, "e2" gives file 4 + (7 - 1) * 8 = 52. The
				// result is -1 if either character is out of range.
				index = filei + ((7-ranki)<<3);
			}
		}
		
		return index;
	}

	private String getRankFileFromIndex( int iSquare )
	{
		String rf = String.Empty;
		
		if( iSquare >= 0 && iSquare < NUM_CELLS )
		{
			// Row 0 is rank 8, so the row is flipped back: index 52 has row 6, giving rank digit
			// index 1, which is "2".
			int rank = 7 - getRank( iSquare );
			int file = getFile( iSquare );
			
			rf += FILE_STRING[ file ];
			rf += RANK_STRING[ rank ];
		}
		
		return rf;
	}	
 
	private int getRank( int iSquare )
	{
		return iSquare >> 3;
	}
 
 	private int getFile( int iSquare )
	{
		return iSquare & 7;
	}

	// Core chess functionality
	// Validate move is possible
	private bool IsValidMove( int iFrom, int iTo, int iTurnColor )
	{
		bool bRslt = false;
		_iCastleRook = -1; // Set again by canCastle only when this move is a castle
	
		// Every failure sets _sHelper, so scanning the whole board with this (as getMoveTargets
		// does) overwrites the message.
		if( iFrom == iTo ) // Ignore - Propagated from selecting the same piece twice
		{
			_sHelper = String.Empty;
		}
		else if( squareHasMyPiece( iFrom, -1 * iTurnColor ) ) // Picked the other players piece
		{
			_sHelper = "Can't move the other sides piece";
		}
		else if( squareHasMyPiece( iTo, iTurnColor ) ) // Capturing your own piece
		{
			_sHelper = "Can't capture your own piece";
		}
		else if( canPieceMove( iFrom, iTo ) == false ) // Ignore - May not be in this state if you mouse up over a non-valid place
		{
			_sHelper = "Piece does not move that way";
		}
		else if( doesMoveCheckMe( iFrom, iTo, iTurnColor ) ) // Move leaves own king in check
		{
			_sHelper = "Move puts your king in check";
		}
		else
		{
			bRslt = true;
		}
		
		// The stored result is read once by the no-argument IsValidMove, which resets it to true.
		_bValidMove = bRslt;
		return bRslt;
	}
	
	// Get any legal move for the color to move
	private bool canMakeMove( int iTurnColor )
	{
		bool bMoveFound = false;
		for( int iFrom = 0; (iFrom < NUM_CELLS) && (bMoveFound == false); ++iFrom )
		{
			if( squareHasMyPiece( iFrom, iTurnColor ) ) // turncolor cell, can it move
			{
				for( int iTo = 0; (iTo < NUM_CELLS) && (bMoveFound == false); ++iTo )
				{
					// The same tests as IsValidMove, repeated so that _sHelper and _bValidMove are
					// left unchanged.
					if( iFrom != iTo &&
						squareHasMyPiece( iTo, iTurnColor ) == false &&
					    canPieceMove( iFrom, iTo ) && 
					    doesMoveCheckMe( iFrom, iTo, iTurnColor ) == false )
					{
						bMoveFound = true;
						_sHelper = "f=" + iFrom + "t=" + iTo;
					}
				}
			}
		}
		
		return bMoveFound;
	}
	
	// Checks to see if a move will cause the king of color 'iTurnColor' to be in check.
	private bool doesMoveCheckMe( int iFrom, int iTo, int iTurnColor )
	{
		// Works by mutating the live board and restoring it before returning; callers must not
		// rely on the board between steps. Capture square and castle rook come from the pending
		// move fields, so they must be set (or -1) before this runs.
		bool bCheckMeOnNextTurn = false;
		int iKingLocation;
		int iPieceToCommit = 0;
		int iSwapPiece = 0;
		int iCastleRookDest = -1;
		int iPieceToCaptureHolder = 0;
		
		// Find my king
		if( iTurnColor == WHITE )
		{
			iKingLocation = _iWhiteKingLocation;
		}
		else
		{
			iKingLocation = _iBlackKingLocation;
		}
		
		// If the king itself is the piece moving, test the destination square instead of its
		// current location.
		if( iKingLocation == iFrom )
		{
			iKingLocation = iTo;
		}
		
		// save board state to after potential capture, capture if needed
		if( _iSquareToCapture != -1 )
		{
			iPieceToCaptureHolder = _aiBoardContents[ _iSquareToCapture ];
			_aiBoardContents[ _iSquareToCapture ] = EMPTY;
		}
		
		// save board state to after potential rook move in castle, put rook on ideal castled square if needed
		if( _iCastleRook != -1 )
		{
			iCastleRookDest = getRookCastleDestination();
			_aiBoardContents[ iCastleRookDest ] = _aiBoardContents[ _iCastleRook ];
			_aiBoardContents[ _iCastleRook ] = EMPTY;
		}
		
		// If we are moving a piece, not a throwaway call to check for mate, then commit the pieces move 
		if( iFrom != -1 && iTo != -1 )
		{
			iPieceToCommit = _aiBoardContents[ iFrom ];
			iSwapPiece = _aiBoardContents[ iTo ];
			_aiBoardContents[ iTo ] = _aiBoardContents[ iFrom ];
			_aiBoardContents[ iFrom ] = EMPTY;
		}
		
		// Check all moves on a copy of the board, return true as soon as any move is found that checks the king
		for( int sq = 0; sq < NUM_CELLS && !bCheckMeOnNextTurn; ++sq )
		{
			if( squareHasMyPiece( sq, iTurnColor ) == false &&
				canPieceAttack( sq, iKingLocation, iTurnColor ) ) // Square being attacked is opponents, can that piece attack iTo
			{
				bCheckMeOnNextTurn = true; // Going to put me in check
			}
		}
		
		// Restore from the copy state
		if( iFrom != -1 && iTo != -1 )
		{
			_aiBoardContents[ iFrom ] = iPieceToCommit;
			_aiBoardContents[ iTo ] = iSwapPiece;
		}
		
		// Restore
		if( _iSquareToCapture != -1 && iPieceToCaptureHolder != EMPTY ) // Restore if iTo was not empty
		{
			_aiBoardContents[ _iSquareToCapture ] = iPieceToCaptureHolder;
		}
		
		// Restore location to pre hypothetical castle move state
		if( _iCastleRook != -1 )
		{
			_aiBoardContents[ _iCastleRook ] = _aiBoardContents[ iCastleRookDest ];
			_aiBoardContents[ iCastleRookDest ] = EMPTY;
		}
		
		return bCheckMeOnNextTurn;
	}
	
	// Determine if the piece, by color, can actually move to the square selected
	private bool canPieceMove( int iFrom, int iTo )
	{
		bool bCanMove = false;
		int iMyColor;
		int iPieceToMove;
		char pieceToMove;
		if( _aiBoardContents[ iFrom ] != EMPTY )
		{
			iMyColor = Math.Sign( _aiBoardContents[ iFrom ] );
			iPieceToMove = Math.Abs( _aiBoardContents[ iFrom ] );
	
			pieceToMove = BLACK_PIECES_STRING[ iPieceToMove - 1 ];
	
			switch( pieceToMove )
			{
				case 'p':
					bCanMove = canPawnMove( iFrom, iTo, iMyColor );
					break;
				case 'b':
					bCanMove = canBishopMove( iFrom, iTo );
					break;
				case 'r':
					bCanMove = canRookMove( iFrom, iTo );
					break;
				case 'n':
					bCanMove = canKnightMove( iFrom, iTo );
					break;
				case 'q':
					bCanMove = canQueenMove( iFrom, iTo );
					break;
				case 'k':
					bCanMove = canKingMove( iFrom, iTo, iMyColor );
					break;
			}
		}

		return bCanMove;
	}
	
	private bool canPieceAttack( int iSquareAttacking, int iSquareAttacked, int iColorAttacked )
	{
		bool bCanAttack = false;
		int iMyColor;
		int iPieceToMove;
		char pieceToAttack;
		if( _aiBoardContents[ iSquareAttacking ] != EMPTY )
		{
			iMyColor = Math.Sign( _aiBoardContents[ iSquareAttacking ] );
			if( iMyColor != iColorAttacked ) // The piece attacking is of the opponent color
			{
				iPieceToMove = Math.Abs( _aiBoardContents[ iSquareAttacking ] );
		
				pieceToAttack = BLACK_PIECES_STRING[ iPieceToMove - 1 ];
		
				switch( pieceToAttack )
				{
					case 'p':
						bCanAttack = canPawnAttack( iSquareAttacking, iSquareAttacked, iMyColor );
						break;
					case 'b':
						bCanAttack = canBishopMove( iSquareAttacking, iSquareAttacked );
						break;
					case 'r':
						bCanAttack = canRookMove( iSquareAttacking, iSquareAttacked );
						break;
					case 'n':
						bCanAttack = canKnightMove( iSquareAttacking, iSquareAttacked );
						break;
					case 'q':
						bCanAttack = canQueenMove( iSquareAttacking, iSquareAttacked );
						break;
					case 'k':
						bCanAttack = canKingAttack( iSquareAttacking, iSquareAttacked );
						break;
				}
			}
		}

		return bCanAttack;
	}
	
	/// <summary>
	/// Plain adjacency, with no castling, so squares the king could castle onto are not counted as
	/// attacked.
	/// </summary>
	private bool canKingAttack( int iFrom, int iTo )
	{
	    bool bCanMove = false;
		if( Math.Abs( getRank( iFrom ) - getRank( iTo ) ) <= 1 && 
		    Math.Abs( getFile( iFrom ) - getFile( iTo ) ) <= 1)
		{
			bCanMove = true;
		}
		
		return bCanMove;
	}

	private bool canPawnAttack( int iFrom, int iTo, int iColor )
	{
		bool bCheck = false;

		// iColor is the attacker's colour; white (1) attacks toward lower ranks, so a white pawn
		// on rank 6 attacks squares on rank 5 at a file distance of one.
		if( getRank( iTo ) == getRank(iFrom)-iColor &&
		    Math.Abs(getFile(iTo) - getFile(iFrom)) == 1 )
		{
			bCheck = true;
		}

		return bCheck;
	}

	// Pawn Logic
	private bool canPawnMove( int iFrom, int iTo, int iColor )
	{
		bool bCanMove = false;
		
		int iFromRank = getRank( iFrom );
		int iToRank   = getRank( iTo );
		int iFromFile = getFile( iFrom );
		int iToFile   = getFile( iTo );

		int rankForPawnDoublePush = 6; // Default white pawns
		if( iColor == -1 ) // black Pawns
		{
			rankForPawnDoublePush = 1;
		}		
		
		// Normal 1-forward
		if( ( iToRank == (iFromRank - iColor) && iToFile == iFromFile && _aiBoardContents[iTo] == 0 ) ||
			( iToRank == (iFromRank - iColor) && Math.Abs(iToFile - iFromFile) == 1 && Math.Sign(_aiBoardContents[iTo]) == -iColor ) )
		{
			bCanMove = true;
		}
		
		// Two-forward
		else if( iFromRank == rankForPawnDoublePush && 
			Math.Abs(iFromRank - iToRank) == 2 &&
			iFromFile == iToFile &&
			_aiBoardContents[iTo] == 0 &&
			_aiBoardContents[(iFrom + iTo)/2] == 0 )
		{
			bCanMove = true;
			
			// Set possible en passant target square!			
			_iPossibleEnPassant = iTo + (iColor*8);
		}
		
		// En Passant
		else if( iTo == _iEnPassant &&
				iToRank == (iFromRank - iColor) && Math.Abs(iToFile - iFromFile) == 1 )
		{
			bCanMove = true;
			// Side effect read by doesMoveCheckMe and movePiece; it overrides the default capture
			// square, which is iTo.
			_iSquareToCapture = iTo + (iColor*8);
		}
		
		return bCanMove;
	}

	// Bishop Logic - validate path is clear: has rank/file diff
	private bool canBishopMove( int iFrom, int iTo )
	{
		bool bCanMove = false;
		if( Math.Abs( getRank( iFrom ) - getRank( iTo ) ) == Math.Abs( getFile( iFrom ) - getFile( iTo ) ) )
		{
			if( isPathClear( iFrom, iTo ) )
			{
				bCanMove = true;
			}
		}
		
		return bCanMove;
	}
	
	// Rook Logic - validate path is clear: Same in at least one dimension, if any of the squares in the dimension are blocked then it can't move therre
	private bool canRookMove( int iFrom, int iTo )
	{
		bool bCanMove = false;
		if( ( getRank( iFrom ) == getRank( iTo ) || getFile( iFrom ) == getFile( iTo ) ) &&
			isPathClear( iFrom, iTo ) )
		{
			bCanMove = true;
		}

		return bCanMove;
	}
	
	// Knight Logic - 1 position away in one direction, 2 positions away in the other
	private bool canKnightMove( int iFrom, int iTo )
	{
		bool bCanMove = false;
		int rankFrom = getRank( iFrom );
		int rankTo = getRank( iTo );
		int fileFrom = getFile( iFrom );
		int fileTo = getFile( iTo );

		if( rankFrom != rankTo && fileFrom != fileTo && 
		    Math.Abs( rankFrom-rankTo ) + Math.Abs( fileFrom-fileTo ) == 3 )
		{
			bCanMove = true;
		}
		
		return bCanMove;
	}
	
	// Queen Logic
	private bool canQueenMove( int iFrom, int iTo )
	{
		bool bCanMove = false;
		bool bDiagonalMove = ( Math.Abs( getRank( iFrom ) - getRank( iTo ) ) == Math.Abs( getFile( iFrom ) - getFile( iTo ) ) );
		bool bHorizontalMove = ( getRank( iFrom ) == getRank( iTo ) || getFile( iFrom ) == getFile( iTo ) );
		
		if( bDiagonalMove || bHorizontalMove )
		{
			if( isPathClear( iFrom, iTo ) )
			{
				bCanMove = true;
			}
		}
		
		return bCanMove;
	}
	
	// King Logic - one square in any direction
	private bool canKingMove( int iFrom, int iTo, int iColor )
	{
		bool bCanMove = false;
		if( Math.Abs( getRank( iFrom ) - getRank( iTo ) ) <= 1 && Math.Abs( getFile( iFrom ) - getFile( iTo ) ) <= 1)
		{
			bCanMove = true;
		}
		else if( canCastle( iFrom, iTo, iColor, WHITE,  58, _bCanCastleWhiteQueenSide, 56, 59 ) )
		{
			bCanMove = true;
		}
		else if( canCastle( iFrom, iTo, iColor, WHITE,  62, _bCanCastleWhiteKingSide, 63, 61 ) )
		{
			bCanMove = true;
		}
		else if( canCastle( iFrom, iTo, iColor, BLACK,   2, _bCanCastleBlackQueenSide, 0, 3 ) )
		{
			bCanMove = true;
		}
		else if( canCastle( iFrom, iTo, iColor, BLACK,   6, _bCanCastleBlackKingSide, 7, 5 ) )
		{
			bCanMove = true;
		}

		return bCanMove;
	}
	
	/// <summary>
	/// iCheck is the square the king passes over (e.g. 61 for white kingside), iRookFrom is the
	/// rook corner. isPathClear from rook to king checks that every square between them is empty.
	/// On success it records _iCastleRook, a side effect that doesMoveCheckMe and movePiece depend
	/// on.
	/// </summary>
	private bool canCastle( int iFrom, int iTo, int iColor, int iCastleColor, int iCastleTo, bool bCanCastle, int iRookFrom, int iCheck )
	{
		bool bCanMove = false;
		
		if( iColor == iCastleColor && iTo == iCastleTo && bCanCastle &&
			isPathClear( iRookFrom, iFrom ) ) // King isn't moving through any pieces
		{
			// Check the ability of every piece on the board to move to either the king square or the throughsquare
			bCanMove = true;
			for( int iFromCheckAll = 0; iFromCheckAll < NUM_CELLS; ++iFromCheckAll )
			{
				if( squareHasMyPiece( iFromCheckAll, iCastleColor ) == false ) // Only black if white castle
				{
					// Castling is refused if the king's current square or the square it passes
					// over is attacked. The landing square is covered later by doesMoveCheckMe.
					if( canPieceAttack( iFromCheckAll, iFrom, iCastleColor ) || 
					    canPieceAttack( iFromCheckAll, iCheck, iCastleColor ) ) // King currently in check or moves through check
					{
						bCanMove = false;	
					}
				}
			}
			
			if( bCanMove ) // Flag the castle to be applied if committed
			{
				_iCastleRook = iRookFrom;
			}
		}
		
		return bCanMove;
	}

	// To commit a castle move, move the rook to the square immediately after ideal castle destination
	private int getRookCastleDestination()
	{
		int iDest = -1;
		int iRookFile = getFile( _iCastleRook );
		int iRookRank = getRank( _iCastleRook );
		int iDestFile = iRookFile;

		// Queenside rook goes to file 3 (d), kingside rook to file 5 (f). Any other file gives -1,
		// meaning no rook move.
		if( iRookFile == 0 )
		{
			iDestFile = 3;
		}
		else if( iRookFile == 7 )
		{
			iDestFile = 5;
		}
		
		if( iDestFile != iRookFile )
		{
			iDest = (iRookRank<<3) + iDestFile;
		}

		return iDest;
	}
	
	// Validates that every square, exclusive, between iFrom and iTo is free
	private bool isPathClear( int iFrom, int iTo )
	{
		// Guard against endless looping when iFrom and iTo are not on a shared line; callers check
		// alignment first.
		int iSquareLoopGuard = NUM_CELLS; // Its the max distance in between two squares
		
		bool bIsClear = true;
		int iRankFrom = getRank( iFrom );
		int iRankTo = getRank( iTo );
		int iFileFrom = getFile( iFrom );
		int iFileTo = getFile( iTo );
		
		// Captured piece isn't cleared yet, added by design for check purposes
		int iRankDiff = Math.Sign( iRankTo - iRankFrom );
		int iFileDiff = Math.Sign( iFileTo - iFileFrom );
		// Steps one square at a time toward iTo and leaves out both ends, so a piece standing on
		// iTo does not block.
		for( int iRank = iRankFrom+iRankDiff, iFile = iFileFrom+iFileDiff; 
		   (iRank != iRankTo || iFile != iFileTo ) && iSquareLoopGuard > 0;
			--iSquareLoopGuard ) // stops at iTo or next to iTo
		{
			if( _aiBoardContents[ iFile + (iRank<<3) ] != EMPTY )
			{
				bIsClear = false;
				break;
			}
			iRank += iRankDiff;
			iFile += iFileDiff;
		}
		
		return bIsClear;
	}
	
	private bool squareHasMyPiece( int iSquare, int iColor )
	{
		bool bRslt = false;
		if( Math.Sign( _aiBoardContents[ iSquare ] ) == iColor )
		{
			bRslt = true;
		}
		
		return bRslt;
	}
}

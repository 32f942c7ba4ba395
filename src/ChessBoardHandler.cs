/*
 * Drives a chess or checkers board in a Unity scene. It turns world points into square names like
 * "e4" and back, glides pieces between squares, lays captured pieces out in grids beside the
 * board, and runs AI players in polling coroutines. Player clicks go through OnSurrealClick to
 * TryTheMove, and AI turns go through AutoChessMover or AutoCheckersMover; both hand a move string
 * to the game state and to one of the two move coroutines. The move coroutines hold
 * bPieceBeingMoved while they run and clear the selection when done, and the AI loops wait on that
 * flag and on bGameBeingChosen. Start must run first, because it sizes the squares from the
 * collider and collects the pieces that every lookup scans.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class ChessBoardHandler : MonoBehaviour {
	/// <summary>
	/// The search strength both AI loops pass to their engine on every turn.
	/// </summary>
	public const int DemoAIStrength = 2;
	public const int MIN_CHESS_EXPRESSIONS = 8;
	public const int MAX_CHESS_EXPRESSIONS = 31;
	public enum BoardGameType {
		chess,
		checkers,
		othello
	};
	/// <summary>
	/// Selects which AI loop runs. Each loop tests it on every pass and exits once it no longer
	/// matches.
	/// </summary>
	public BoardGameType defaultGame = BoardGameType.chess;
	public bool bLifeSize;
	
	public Transform trHighlight;
	public Transform checkersStone;
	public Transform checkersKing;

	/// <summary>
	/// Filled in Start from the active ChessPieceObjects in the scene. The arrange and lookup
	/// methods scan this array.
	/// </summary>
	public ChessPieceObject[] ChessPieces;
	public CheckersPieceObject[] CheckersPieces;
	
	/// <summary>
	/// While both player objects are null, a click opens the game chooser instead of trying a move.
	/// The EndGame menu option sets both back to null.
	/// </summary>
	public GameObject goWhitePlayer; // white, human or AI
	public GameObject goBlackPlayer; // black, human or AI
		
	/// <summary>
	/// Anchor corners of the two grids of captured pieces, set in Start beside the board.
	/// </summary>
	private Vector3 vPosToPutTakenWhitePieces;
	private Vector3 vPosToPutTakenBlackPieces;
	
	/// <summary>
	/// Count of captured pieces already placed in each grid. AvailableTakenPieceSpot reads and
	/// increments them, and the arrange methods reset them.
	/// </summary>
	private int iWhitePiecesTaken; int iBlackPiecesTaken;
	private int iWhitePawnsTaken; int iBlackPawnsTaken;
	
	/// <summary>
	/// Each is one eighth of the collider's extent along one axis: x for ChessRankSize, z for
	/// ChessFileSize. The point conversions divide z offsets by ChessRankSize and x offsets by
	/// ChessFileSize.
	/// </summary>
	float ChessRankSize;
	float ChessFileSize;
	
	ChessEngine ChessAIPlayer;
	ChessGameState chessGameState;
	
	CheckersEngine CheckersAIPlayer;
	CheckersGameState checkersGameState;
	
	/// <summary>
	/// Set by either move coroutine while a glide runs. Both AI loops skip their turn while it is
	/// set, so an AI move never starts over one already in progress.
	/// </summary>
	bool bPieceBeingMoved = false;
	/// <summary>
	/// Set only while an arrange method is starting its glides. A non-init checkers glide reads it
	/// for its 2 s snap-back.
	/// </summary>
	bool bBoardBeingArranged = false;
	/// <summary>
	/// Set when the game chooser opens and cleared by the side choice. Both AI loops do nothing
	/// while it is set.
	/// </summary>
	bool bGameBeingChosen = false;
	
	/// <summary>
	/// Start squares of the 12 stones on each side. CreateCheckersPieces appends each square to a
	/// stone's name, and ArrangeInitialCheckersBoard reads it back from there.
	/// </summary>
	private string[] WhiteCheckersPlaces = new string[] {"a1", "a3", "b2", "c1", "c3", "d2", "e1", "e3", "f2", "g1", "g3", "h2"};
	private string[] BlackCheckersPlaces = new string[] {"a7", "b6", "b8", "c7", "d6", "d8", "e7", "f6", "f8", "g7", "h6", "h8"};
	/// <summary>
	/// Menu atlas indices. ChessCheckersMenuChoices subtracts 8 from them, so 24 becomes StepAway
	/// (16) and 25 becomes EndGame (17).
	/// </summary>
	private int[] aiMenuChessCheckers = new int[] {24, 25};
	
	/// <summary>
	/// TryTheMove reads the selected and target pieces. Both move coroutines set them back to null
	/// when they finish.
	/// </summary>
	public Transform trSelectedPiece;
	public Transform trTargetPiece;
	public string SelectedDestinationSquare;
	public Vector3 SelectedDestinationSquarePosition;
	
	public Material blackStone;
	public Material whiteStone;
	public Material selectedStone;
	
	public Camera WhiteCamera;
	public Camera BlackCamera;
	Camera currentCamera;
	
	/// <summary>
	/// Each AI loop keeps running while either flag is true, and it only moves for a side whose
	/// flag is set.
	/// </summary>
	public int AIStrength = DemoAIStrength;
	public bool WhiteByAI = true;
	public bool BlackByAI = true;
	
	// Use this for initialization
	void Start () {
		currentCamera = Camera.main;
		// Collected before the checkers stones exist, so this array holds only chess pieces.
		ChessPieces = FindObjectsOfType<ChessPieceObject>();
		Interactor myInteractor = gameObject.GetComponent<Interactor>();
		if (myInteractor != null) {
			// Clicks reach OnSurrealClick through the Interactor's callback, when the object has
			// one.
			myInteractor.ClickHandlerCallback = OnSurrealClick;
		}
		
		ChessAIPlayer = new ChessEngine();
		chessGameState = new ChessGameState(true);
		CheckersAIPlayer = new CheckersEngine();
		checkersGameState = new CheckersGameState();
		
		// Square sizes depend on the collider, so the collider has to be present before any
		// point-to-square conversion.
		ChessRankSize = this.GetComponent<Collider>().bounds.size.x / 8;
		ChessFileSize = this.GetComponent<Collider>().bounds.size.z / 8;
		
		// Captured pieces go 2.5 half-extents (1.25 board widths) to the +x side of centre. Black
		// ones sit at the +z edge and white ones at the -z edge.
		vPosToPutTakenBlackPieces = new Vector3(this.transform.position.x + this.GetComponent<Collider>().bounds.extents.x * 2.5f, this.transform.position.y, this.transform.position.z + this.GetComponent<Collider>().bounds.extents.z);
		vPosToPutTakenWhitePieces = new Vector3(this.transform.position.x + this.GetComponent<Collider>().bounds.extents.x * 2.5f, this.transform.position.y, this.transform.position.z - this.GetComponent<Collider>().bounds.extents.z);
		
		// Without a template stone no checkers pieces are created and CheckersPieces stays unset,
		// so the game falls back to chess.
		if (checkersStone != null) {
			CreateCheckersPieces();
			// Collected after creation, so the new stones are included.
			CheckersPieces = FindObjectsOfType<CheckersPieceObject>();
		} else {
			defaultGame = BoardGameType.chess;
		}
		
		// Only the starting game's AI loop is launched here. BoardGameChoice launches the other
		// loop when the game changes.
		if (defaultGame == BoardGameType.chess) {
			ArrangeInitialChessBoard();
			
			StartCoroutine(AutoChessMover());

		} else if (defaultGame == BoardGameType.checkers) {
			ArrangeInitialCheckersBoard();
			
			StartCoroutine(AutoCheckersMover());

		}
	}
	
	/// <summary>
	/// Builds 24 stones from checkersStone, 12 per side. Each copies the template's parent and
	/// local transform, so every stone starts at the template's spot until
	/// ArrangeInitialCheckersBoard glides it to the square at the end of its name. Black stones
	/// keep the template's material.
	/// </summary>
	void CreateCheckersPieces () {
		GameObject stone = GameObject.Instantiate( checkersStone.gameObject ) as GameObject;
		stone.transform.parent = checkersStone.parent;
		stone.transform.localScale = checkersStone.localScale;
		stone.transform.localRotation = checkersStone.localRotation;
		stone.transform.localPosition = checkersStone.localPosition;
		stone.name = "CheckersPiece_black_"+BlackCheckersPlaces[0];
		stone.SetActive(true);
		
		GameObject stone2 = GameObject.Instantiate( checkersStone.gameObject ) as GameObject;
		stone2.transform.parent = checkersStone.parent;
		stone2.GetComponent<Renderer>().material = whiteStone;
		stone2.transform.localScale = checkersStone.localScale;
		stone2.transform.localRotation = checkersStone.localRotation;
		stone2.transform.localPosition = checkersStone.localPosition;
		stone2.name = "CheckersPiece_white_"+WhiteCheckersPlaces[0];
		stone2.SetActive(true);
		
		for (int i = 1; i < 12; i++) {
			GameObject stoneBlackD = GameObject.Instantiate( checkersStone.gameObject ) as GameObject;
			stoneBlackD.transform.parent = checkersStone.parent;
			stoneBlackD.name = "CheckersPiece_black_"+BlackCheckersPlaces[i];
			stoneBlackD.transform.localScale = checkersStone.localScale;
			stoneBlackD.transform.localPosition = checkersStone.localPosition;
			stoneBlackD.transform.localRotation = checkersStone.localRotation;
			stoneBlackD.SetActive(true);

			// White copies are cloned from stone2 rather than from the template, so they inherit
			// its whiteStone material.
			GameObject stoneWhiteD = GameObject.Instantiate( stone2.gameObject ) as GameObject;
			stoneWhiteD.transform.parent = checkersStone.parent;
			stoneWhiteD.name = "CheckersPiece_white_"+WhiteCheckersPlaces[i];
			stoneWhiteD.transform.localScale = checkersStone.localScale;
			stoneWhiteD.transform.localPosition = checkersStone.localPosition;
			stoneWhiteD.transform.localRotation = checkersStone.localRotation;
			stoneWhiteD.SetActive(true);
		}
	}
	
	/// <summary>
	/// Returns the next free spot in the captured grid for the piece's colour and claims it by
	/// bumping the counters. Slots run four to a row. Chess pawns take slots 0 to 7, and other
	/// chess pieces start at slot 8, counting only the non-pawns taken so far. Checkers stones use
	/// the plain running count.
	/// </summary>
	Vector3 AvailableTakenPieceSpot(Transform trPiece) {
		bool bFound = false;
		
		Vector3 vPosition = Vector3.zero;
		Vector2 vFileAndRank = Vector2.zero;
		
		// determine most likely empty location; a chess-only board spaces by the piece itself
		float fDistance = (checkersStone != null ? checkersStone : trPiece).GetComponent<Renderer>().bounds.size.magnitude;
		int iPiecesPutHere;
		// Colour comes from the name. Anything without "white" in it goes to the black grid.
		if (trPiece.name.ToLower().Contains("white")) {
			bool bIsPawn = false;
			iPiecesPutHere = iWhitePiecesTaken;
			if (trPiece.name.ToLower().Contains("chess")) {
				if (trPiece.name.ToLower().Contains("pawn")) {
					iPiecesPutHere = iWhitePawnsTaken;
					bIsPawn = true;
				} else {
					// Example: with 3 white pieces taken, 1 of them a pawn, a captured white
					// knight gets slot 3 - 1 + 8 = 10.
					iPiecesPutHere = iWhitePiecesTaken - iWhitePawnsTaken + 8;
				}
			}
			// Column is slot % 4, stepping toward -x; row is slot / 4, stepping in -z away from
			// the board. Slot 10 is column 2, row 2, so it lands 2 spacings left and 2 out from
			// the anchor.
			vPosition = new Vector3((vPosToPutTakenWhitePieces.x - (iPiecesPutHere%4) * fDistance), vPosToPutTakenWhitePieces.y, vPosToPutTakenWhitePieces.z - (iPiecesPutHere/4) * fDistance);
			// Counters are bumped after the slot is chosen, so each call claims a new spot.
			iWhitePiecesTaken++;
			if (bIsPawn) {
				iWhitePawnsTaken++;
			}
		} else {
			iPiecesPutHere = iBlackPiecesTaken;
			bool bIsPawn = false;
			if (trPiece.name.ToLower().Contains("chess")) {
				if (trPiece.name.ToLower().Contains("pawn")) {
					iPiecesPutHere = iBlackPawnsTaken;
					bIsPawn = true;
				} else {
					iPiecesPutHere = iBlackPiecesTaken - iBlackPawnsTaken + 8;
				}
			}
			// Black rows step in +z, away from the board's +z edge.
			vPosition = new Vector3((vPosToPutTakenBlackPieces.x - (iPiecesPutHere%4) * fDistance), vPosToPutTakenBlackPieces.y, vPosToPutTakenBlackPieces.z + (iPiecesPutHere/4) * fDistance);
			iBlackPiecesTaken++;
			if (bIsPawn) {
				iBlackPawnsTaken++;
			}
		}
		
		return vPosition;
	}
	
	// the next two functions allow multiple simultaneous moves (such as castling)
	IEnumerator MoveCheckersPieceOnChessBoard(Transform pieceToMove, string sMoves, bool bInit) {
		bPieceBeingMoved = true;
		bool bNeedToKeepMoving = true;
		bool bKingIsMade = false;
		
		// A "k:" prefix says the moving stone becomes a king even away from the last rank. The
		// prefix is stripped before parsing.
		if (sMoves.Substring(0,2) == "k:") {
			sMoves = sMoves.Substring(2);
			bKingIsMade = true;
		}
		string sMoveFrom = string.Empty; string sMoveTo = string.Empty;
		string[] sMovesArray = sMoves.Split(new char[] { ';' }); // can be multiple moves
		if (sMovesArray.Length > 1) {
			Debug.LogWarning("moving multiple pieces");
		}
		Transform[] PiecesToMove = new Transform[sMovesArray.Length];
		string[] FromMoves = new string[sMovesArray.Length];
		string[] ToMoves = new string[sMovesArray.Length];
		Vector3[] FromPositions = new Vector3[sMovesArray.Length];
		Vector3[] ToPositions = new Vector3[sMovesArray.Length];
		// Only the first entry can come from the caller. Entries left null are looked up below by
		// their from-square.
		if (pieceToMove != null) {
			PiecesToMove[0] = pieceToMove;
		} else {
			PiecesToMove[0] = null;
		}
		for (int iMove = 0; iMove < sMovesArray.Length; iMove++) {
			if (PiecesToMove[iMove] != null) {
				FromPositions[iMove] = PiecesToMove[iMove].position;
			} else {
				FromPositions[iMove] = Vector3.zero;
			}
			ToPositions[iMove] = Vector3.zero;
			// A two-letter entry outside init names a stone to take off, so its to-square is left
			// empty. In init the entry is the start square. Four letters are from and to, for
			// example "c3d4" gives "c3" and "d4".
			if (sMovesArray[iMove].Length == 2 && !bInit) { // only to location, taking a piece
				FromMoves[iMove] = sMovesArray[iMove];
				ToMoves[iMove] = string.Empty;
			} else if (bInit) {
				ToMoves[iMove] = sMovesArray[iMove];
				FromMoves[iMove] = string.Empty;
			} else if (sMovesArray[iMove].Length == 4) {
				FromMoves[iMove] = sMovesArray[iMove].Substring(0, 2);
				ToMoves[iMove] = sMovesArray[iMove].Substring(2, 2);
			} else {
				Debug.LogWarning("strange case");
			}
			
			if (FromMoves[iMove] != string.Empty || ToMoves[iMove] != string.Empty || PiecesToMove[iMove]) {
				// all the checkers functions refer to the piece by location
				if (checkersGameState._iTurnNumber == 44) {
					Debug.LogWarning("Remember!");
				}
				// Stones are found by the square they stand on. When arranging, the from-square is
				// empty, so the stone has to be passed in.
				if (PiecesToMove[iMove] == null && FromMoves[iMove] != null) {
					PiecesToMove[iMove] = CheckersPieceAtChessPosition(FromMoves[iMove]);
				} else if (FromMoves[iMove] == null) {
					Debug.LogWarning("check data here");
				}
				if (PiecesToMove[iMove] != null) {
					if (ToMoves[iMove] != null && ToMoves[iMove] != string.Empty && !bInit) {
						// The mesh swaps to the king shape on reaching rank 1 or 8, or when "k:"
						// was given. It is skipped when the mesh is already named "checkersking".
						if (ToMoves[iMove][1] == '1' || ToMoves[iMove][1] == '8' || bKingIsMade) {
							// make the king shape
							if (checkersKing != null) {
								MeshFilter r = PiecesToMove[iMove].gameObject.GetComponent<MeshFilter>();
								if (r != null && r.mesh.name != "checkersking") {
									r.mesh = checkersKing.gameObject.GetComponent<MeshFilter>().mesh;
								}
							}
						}
					}
					FromPositions[iMove] = PiecesToMove[iMove].position;
					// An empty to-square gives a zero rank and file, and
					// SquarePositionByRankAndFile maps that to Vector3.zero, which is the take-off
					// case below.
					Vector3 vNewPosition = SquarePositionByRankAndFile(FileAndRankFromMove(ToMoves[iMove]));
					if (vNewPosition == Vector3.zero) {
						// take the piece off
						if (!bInit) {
							// Marking the stone taken keeps it out of later square lookups, even
							// though the captured grid's clamped square may fall on an edge
							// square.
							PiecesToMove[iMove].gameObject.GetComponent<CheckersPieceObject>().bTaken = true;
						}
						if (PiecesToMove[iMove].name.Contains("white")) {
							vNewPosition = AvailableTakenPieceSpot(PiecesToMove[iMove]);
						} else {
							vNewPosition = AvailableTakenPieceSpot(PiecesToMove[iMove]);
						}
					}
					// The glide keeps the stone's current height.
					vNewPosition.y = FromPositions[iMove].y;
					ToPositions[iMove] = vNewPosition;
				} else {
					Debug.LogWarning("cant find my piece!");
				}
			}
		}
		
		// Each stone's loop must finish before the next stone starts. Every frame the stone moves
		// deltaTime * 20 of the remaining distance. Unity's Vector3 equality is approximate, so
		// the loop ends once the stone is close enough to its target.
		for (int iIndex = 0; iIndex < PiecesToMove.Length; iIndex++) {
			float fTime = Time.time;
			// A piece that was not found has no glide: the loop below ends at once for it.
			Vector3 vOriginatingPosition = PiecesToMove[iIndex] != null ? PiecesToMove[iIndex].position : Vector3.zero;
			do {
				if (PiecesToMove[iIndex] != null) {
					Vector3 vCurrentPosition = PiecesToMove[iIndex].position;
					PiecesToMove[iIndex].position = Vector3.Lerp(vCurrentPosition, ToPositions[iIndex], Time.deltaTime * 20);
					yield return new WaitForSeconds(Time.deltaTime); // or 0.1f, whatever update speed we need
					bNeedToKeepMoving = PiecesToMove[iIndex].position != ToPositions[iIndex];
				} else {
					bNeedToKeepMoving = false;
				}
				// If more than 2 s pass while bBoardBeingArranged is set outside init, the stone
				// is put back where its glide began and its loop stops.
				if (Time.time - fTime > 2f && bBoardBeingArranged && !bInit) {
					Transform trBackUp = PiecesToMove[iIndex];
					Vector3 vBackUpPosition = vOriginatingPosition;
					PiecesToMove[iIndex].position = vBackUpPosition;
					trBackUp.position = vBackUpPosition;
					break;
				}
			} while (bNeedToKeepMoving);
		} // only one piece in a checkers move, but just in case ...
		
		// Clearing the flag lets the AI loops take their next turn.
		trTargetPiece = null;
		trSelectedPiece = null;
		bPieceBeingMoved = false;

	}
	
	/// <summary>
	/// Moves one chess piece for a move string. In the same frames it glides the rook when
	/// castling, and the captured piece too on a life-size board. Four letters are from and to. Two
	/// letters are only a target square, which needs the piece passed in, as board arrangement
	/// does.
	/// </summary>
	IEnumerator MoveChessPieceOnChessBoard(Transform pieceToMove, string sMove, bool bInit) {
		bPieceBeingMoved = true;
		
		bool bWhiteKingSideCastle = false;
		bool bWhiteQueenSideCastle = false;
		bool bBlackKingSideCastle = false;
		bool bBlackQueenSideCastle = false;

		bool bNeedToKeepMoving = true;
		
		string sMoveFrom = string.Empty; string sMoveTo = string.Empty;
		
		if (sMove.Length == 2) { // only to location, taking a piece
			sMoveTo = sMove;
		} else if (sMove.Length == 4) {
			sMoveFrom = sMove.Substring(0, 2);
			sMoveTo = sMove.Substring(2, 2);
		}

		if (sMove.Length >= 2) {	
			if (pieceToMove == null) {
				// With a two-letter move the from-square is empty, so the lookup finds nothing and
				// the move does nothing unless a piece was passed in.
				pieceToMove = ChessPieceAtChessPosition(sMoveFrom);
			}
			Transform secondPieceToMove = null;
			Transform pieceToBeTaken = null;
			// The piece standing on the target square before the move is the one captured.
			pieceToBeTaken = ChessPieceAtChessPosition(sMoveTo);
			// A pawn changing file onto an empty square is capturing en passant.
			if (pieceToBeTaken == null && pieceToMove && sMoveFrom != string.Empty && pieceToMove.name.Contains("pawn") && sMoveFrom[0] != sMoveTo[0]) {
				// enpassant
				pieceToBeTaken = PieceEnPassant(pieceToMove.name, sMoveTo);
			}
			if (pieceToMove != null) {
				Vector3 vPosition = pieceToMove.position;
				
				Vector3 vNewPosition = SquarePositionByRankAndFile(FileAndRankFromMove(sMoveTo));
				vNewPosition.y = vPosition.y; // never change move height, it's already at crowning height
				
				Vector3 vNewSecondPiecePosition = Vector3.zero;
				Vector3 vNewTakenPiecePosition = Vector3.zero;
				Vector2 vOffset = UnityEngine.Random.insideUnitCircle;
				// Outside init a captured piece claims a grid spot even when the board isn't life
				// size, so the grid counters still count it.
				if (!bInit) {
					if (pieceToBeTaken != null) {
						if (pieceToBeTaken.name.Contains("white")) {
							vNewTakenPiecePosition = AvailableTakenPieceSpot(pieceToBeTaken);
						} else {
							vNewTakenPiecePosition = AvailableTakenPieceSpot(pieceToBeTaken);
						}
					}
				}
				// Castling is recognised by the king going from its start square to the g or c
				// file. The matching rook is found by its scene name and sent to the square the
				// king passed over.
				if (pieceToMove.name.Contains("king")) {
					// castling
					if (sMoveFrom == "e1") {
						// white
						if (sMoveTo == "g1") {
							secondPieceToMove = GameObject.Find("ChessPiece_white_rook_kingside").transform;
							vNewSecondPiecePosition = SquarePositionByRankAndFile(FileAndRankFromMove("f1"));
						} else if (sMoveTo == "c1") {
							secondPieceToMove = GameObject.Find("ChessPiece_white_rook_queenside").transform;
							vNewSecondPiecePosition = SquarePositionByRankAndFile(FileAndRankFromMove("d1"));
						}
					} else if (sMoveFrom == "e8") {
						// black
						if (sMoveTo == "g8") {
							secondPieceToMove = GameObject.Find("ChessPiece_black_rook_kingside").transform;
							vNewSecondPiecePosition = SquarePositionByRankAndFile(FileAndRankFromMove("f8"));
						} else if (sMoveTo == "c8") {
							secondPieceToMove = GameObject.Find("ChessPiece_black_rook_queenside").transform;
							vNewSecondPiecePosition = SquarePositionByRankAndFile(FileAndRankFromMove("d8"));
						}
					}
				}
				// Every moving piece advances by the same fraction each frame. The loop runs until
				// all of them are at their targets.
				do {
					Vector3 vCurrentPosition = pieceToMove.position;
					pieceToMove.position = Vector3.Lerp(vCurrentPosition, vNewPosition, Time.deltaTime * 20);
					if (secondPieceToMove != null) {
						vNewSecondPiecePosition.y = secondPieceToMove.position.y;
						Vector3 vSecondPieceCurrentPosition = secondPieceToMove.position;
						secondPieceToMove.position = Vector3.Lerp(vSecondPieceCurrentPosition, vNewSecondPiecePosition, Time.deltaTime * 20);
					}
					if (!bInit && pieceToBeTaken && bLifeSize) {
						vNewTakenPiecePosition.y = pieceToBeTaken.position.y;
						Vector3 vPieceToBeTakenCurrentPosition = pieceToBeTaken.position;
						pieceToBeTaken.position = Vector3.Lerp(vPieceToBeTakenCurrentPosition, vNewTakenPiecePosition, Time.deltaTime * 20);
					}
					yield return new WaitForSeconds(Time.deltaTime); // or 0.1f, whatever update speed we need
					bNeedToKeepMoving = pieceToMove.position != vNewPosition;
					if (secondPieceToMove != null) {
						bNeedToKeepMoving = bNeedToKeepMoving || (secondPieceToMove.position != vNewSecondPiecePosition);
					}
					if (!bInit && pieceToBeTaken != null && bLifeSize) {
						bNeedToKeepMoving = bNeedToKeepMoving || (pieceToBeTaken.position != vNewTakenPiecePosition);
					}
				} while (bNeedToKeepMoving);

				Debug.LogWarning(pieceToMove.name+" arrived at "+vNewPosition+" and "+pieceToMove.position);
				// On a board that isn't life size, the captured piece is hidden once the move ends
				// instead of moved aside. Being inactive keeps it out of later square lookups.
				if (!bInit && pieceToBeTaken != null) {
					Debug.LogWarning("taking "+pieceToBeTaken.name+" at "+ DateTime.Now);
					if (!bLifeSize) {
						pieceToBeTaken.gameObject.SetActive(false);
					}
				}
			}
		}
		
		trTargetPiece = null;
		trSelectedPiece = null;
		bPieceBeingMoved = false;
	}
	
	/// <summary>
	/// Every 5 s, if the side to move is AI-controlled and nothing is moving or being chosen, asks
	/// the engine for its move. It animates the move and stores the new board. The loop ends when
	/// both sides become human or the game switches away from checkers.
	/// </summary>
	IEnumerator AutoCheckersMover() {
		while ((WhiteByAI || BlackByAI) && defaultGame == BoardGameType.checkers) {
			if ((WhiteByAI && checkersGameState.sTurnColor == "rwhite") || (BlackByAI && checkersGameState.sTurnColor == "black")) {
				if (!bPieceBeingMoved && !bGameBeingChosen) {
					if (checkersGameState._iTurnNumber == 44) {
						Debug.LogWarning("important move");
					}
					// The engine returns a whole new board string. GetActualMove turns the
					// difference into the move list the glide coroutine parses: entries joined by
					// ";", with an optional "k:" prefix.
					string sNewBoard = CheckersAIPlayer.GetNextMoveAsString(checkersGameState.getBoardState(), checkersGameState.sTurnColor, DemoAIStrength);
					string sMoves = checkersGameState.GetActualMove(sNewBoard, checkersGameState.sTurnColor);
					Debug.LogWarning("Move is "+checkersGameState._iTurnNumber+" board is "+sNewBoard+" move is "+sMoves);
					string[] sMovesArray = sMoves.Split(';');
					
					if (sMoves != string.Empty) {
						StartCoroutine(MoveCheckersPieceOnChessBoard(null, sMoves, false));
						// The board is stored as sNewBoard either way. The result of ProcessMove
						// only replaces it when the two strings are equal.
						string sUpdatedBoard = CheckersAIPlayer.ProcessMove(checkersGameState.getBoardState(), checkersGameState.sTurnColor, sMovesArray[0]);
						if (sUpdatedBoard != sNewBoard) {// check the first move
							sUpdatedBoard = sNewBoard;
						}
						checkersGameState.setBoardState(sUpdatedBoard, true);
					} else {
						Debug.LogWarning("is game over?");
					}
					
					// A finished game is replaced with a fresh state, but only after at least one
					// turn has been played.
					if (checkersGameState.IsGameOver() && checkersGameState._iTurnNumber > 0) {
						checkersGameState = new CheckersGameState();
					}
				}
			}
			yield return new WaitForSeconds(5f); // or 0.1f, whatever update speed we need
		}
	}
	
	/// <summary>
	/// Every 5 s, if the side to move is AI-controlled (turn colour 1 for white, -1 for black) and
	/// nothing is moving or being chosen, asks the engine for a move. It animates the move and
	/// applies it to the game state. The loop ends when both sides are human or the game switches
	/// away from chess.
	/// </summary>
	IEnumerator AutoChessMover() {
		while ((WhiteByAI || BlackByAI) && defaultGame == BoardGameType.chess) {
			if ((WhiteByAI && chessGameState._iTurnColor == 1) || (BlackByAI && chessGameState._iTurnColor == -1)) {
				if (!bPieceBeingMoved && !bGameBeingChosen) {
					string sMove = ChessAIPlayer.GetNextMoveAsString(chessGameState.getBoardState(), DemoAIStrength);
					Debug.LogWarning("Move was "+sMove+" piece was "+ChessPieceAtChessPosition(sMove)+"  at "+DateTime.Now);
					
					// No move when the side to move has none (the player ended the game); the AI
					// promotes to a queen, as its move names no piece.
					if (sMove != string.Empty) {
						// StartCoroutine runs the glide up to its first yield at once, so the
						// pieces are looked up from their squares before ProcessMove advances the
						// state.
						StartCoroutine(MoveChessPieceOnChessBoard(null, sMove, false));
						chessGameState.ProcessMove(sMove, "q");
					}
					
					if (chessGameState.IsGameOver() && chessGameState._iTurnNumber > 0) {
						chessGameState = new ChessGameState(true);
						// the last move's glide ends before the pieces are set up again for the new game
						while (bPieceBeingMoved) { yield return null; }
						ArrangeInitialChessBoard();
					}
				}
			}
			yield return new WaitForSeconds(5f); // or 0.1f, whatever update speed we need
		}
	}
	
	/// <summary>
	/// Linear scan that returns the first active, untaken stone whose position maps to the square.
	/// Returns null when nothing matches or the coordinates fall outside 1 to 8.
	/// FileAndRankFromPoint clamps to the board, so the bTaken test keeps stones in the captured
	/// grids from matching edge squares.
	/// </summary>
	Transform CheckersPieceAtChessRankFile(int iFile, int iRank) {
		Transform trFoundPiece = null;
		if (iRank >= 1 && iRank <= 8 && iFile >= 1 && iFile <= 8) {
			foreach (CheckersPieceObject chessPieceObject in CheckersPieces) {
				if (!chessPieceObject.bTaken && chessPieceObject.gameObject.activeSelf) {
					Vector2 vChessRankAndFile = FileAndRankFromPoint(chessPieceObject.transform.position);
					if (vChessRankAndFile.x == iFile && vChessRankAndFile.y == iRank) {
						if (chessPieceObject.gameObject.activeSelf) {
							return chessPieceObject.transform;
						}
					}
				}
			}
		}
		return trFoundPiece;
	}
	
	/// <summary>
	/// Same scan over the chess pieces. Hidden captured pieces are excluded by the activeSelf test.
	/// </summary>
	Transform ChessPieceAtChessRankFile(int iFile, int iRank) {
		Transform trFoundPiece = null;
		if (iRank >= 1 && iRank <= 8 && iFile >= 1 && iFile <= 8) {
			foreach (ChessPieceObject chessPieceObject in ChessPieces) {
				if (!chessPieceObject.bTaken) {
					Vector2 vChessRankAndFile = FileAndRankFromPoint(chessPieceObject.transform.position);
					if (vChessRankAndFile.x == iFile && vChessRankAndFile.y == iRank) {
						if (chessPieceObject.gameObject.activeSelf) {
							return chessPieceObject.transform;
						}
					}
				}
			}
		}
		return trFoundPiece;
	}
	
	/// <summary>
	/// The file letter minus 96 gives 1 to 8 ('a' is 97), so "e4" becomes (5, 4). Strings shorter
	/// than two letters give the zero vector, which callers treat as off the board. A non-digit
	/// second character makes Convert.ToInt32 throw.
	/// </summary>
	Vector2 FileAndRankFromMove(string move) {
		Vector2 vPoint = Vector2.zero;
		if (move.Length > 1) {
			int iPieceFile = move[0]-96;
			int iPieceRank = Convert.ToInt32(move.Substring(1,1));
			vPoint.x = iPieceFile;
			vPoint.y = iPieceRank;
		}
		return vPoint;
	}
	
	/// <summary>
	/// Looks for the pawn on the target square's file, one rank back toward the capturing side.
	/// Example: a white pawn going to d6 captures on d5, and a black pawn going to e3 captures on
	/// e4.
	/// </summary>
	Transform PieceEnPassant(string pawnName, string sMoveTo) {
		Transform trPieceEnPassant = null;
		int iEnPassantRank = 0;
		if (pawnName.Contains("white")) {
			// The pawn taken stands one rank behind the target square, as seen by the pawn taking it.
			iEnPassantRank = Convert.ToInt32(sMoveTo.Substring(1,1))-1;
		} else {
			iEnPassantRank = Convert.ToInt32(sMoveTo.Substring(1,1))+1;
		}
		string sMoveWithEnPassantRank = sMoveTo[0]+iEnPassantRank.ToString();
		trPieceEnPassant = ChessPieceAtChessPosition(sMoveWithEnPassantRank);

		return trPieceEnPassant;
	}
	
	/// <summary>
	/// Null or one-letter input returns null without a lookup.
	/// </summary>
	Transform CheckersPieceAtChessPosition(string sMove) {
		Transform trFoundPiece = null;
		if (sMove != null && sMove.Length > 1) {
			Vector2 vPoint = FileAndRankFromMove(sMove);
			trFoundPiece = CheckersPieceAtChessRankFile((int)vPoint.x, (int)vPoint.y);
		}
		return trFoundPiece;
	}
	
	Transform ChessPieceAtChessPosition(string sMove) {
		Transform trFoundPiece = null;
		if (sMove.Length > 1) {
			Vector2 vPoint = FileAndRankFromMove(sMove);
			trFoundPiece = ChessPieceAtChessRankFile((int)vPoint.x, (int)vPoint.y);
		}
		return trFoundPiece;
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Moves the highlight to the centre of the square under the mouse, 0.1 units below the hit
	/// height. The raycast mask ~7 ignores layers 0, 1 and 2.
	/// </summary>
	void OnMouseOver() {
		if (currentCamera == null) {
			currentCamera = Camera.main;
		}
		Ray CameraRay = currentCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit CameraRayHitInfo;
		if (Physics.Raycast(CameraRay, out CameraRayHitInfo, Mathf.Infinity, ~7)) {
			
			Vector3 hitPoint = CameraRayHitInfo.point;
			
			Vector2 vFileAndRank = FileAndRankFromPoint(hitPoint);
			string sPosition = FileAndRank(vFileAndRank);
			hitPoint = SquarePositionByRankAndFile(vFileAndRank);
			
			trHighlight.position = new Vector3( hitPoint.x, hitPoint.y-0.1f, hitPoint.z );
		}
	}
	
	/// <summary>
	/// Turns a world point into (file, rank), each clamped to 1 to 8. File comes from the x offset
	/// and rank from the z offset, both counted from the board's +x and +z edges. Example: local x
	/// = -0.5 squares gives ceil 0, then 4, then file 9 - 4 = 5 ('e'). Local z = 2.5 squares gives
	/// ceil 3, then 7, then rank 9 - 7 = 2. The point is on e2.
	/// </summary>
	Vector2 FileAndRankFromPoint(Vector3 vHitPoint) {
		Vector3 vPositionLocal = vHitPoint - this.transform.position;
		float f1 = vPositionLocal.z / ChessRankSize;
		float f2 = vPositionLocal.x / ChessFileSize;
		int i1 = Mathf.CeilToInt(f1);
		int i2 = Mathf.CeilToInt(f2);
		
		int i1Adj = 4 + i1;
		if (i1Adj < 1) {
			i1Adj = 1;
		} else if (i1Adj > 8) {
			i1Adj = 8;
		}
		
		int i2Adj = 4 + i2;
		if (i2Adj < 1) {
			i2Adj = 1;
		} else if (i2Adj > 8) {
			i2Adj = 8;
		}
		
		return new Vector2(9-i2Adj, 9-i1Adj);
	}
	
	/// <summary>
	/// Inverse of the letter step in FileAndRankFromMove: (5, 4) gives 5 - 1 + 97 = 'e', so the
	/// result is "e4".
	/// </summary>
	string FileAndRank(Vector2 vRankAndFile) {
		int x = ((int)vRankAndFile.x)-1+97;
		char cFile = (char)x;
		string sFileAndRank = cFile+((int)vRankAndFile.y).ToString();
		return sFileAndRank;
	}
	
	/// <summary>
	/// Returns the world centre of a square at board height. The zero vector maps to Vector3.zero,
	/// the off-board marker the checkers glide uses to take a stone away. Both branches of each
	/// test reduce to centre + size * (local - 4), and averaging the four corners steps back half a
	/// square. Example: e2 gives locals 4 and 7, so the result is x - half a square and z + 2.5
	/// squares, which FileAndRankFromPoint maps back to e2.
	/// </summary>
	Vector3 SquarePositionByRankAndFile(Vector2 vRankAndFile) {
		if (vRankAndFile == Vector2.zero) {
			return Vector3.zero;
		}
		
		Vector3 vCollider1, vCollider2, vCollider3, vCollider4;
		float fX, fZ;
		int iFileLocal = 9 - (int)vRankAndFile.x;
		int iRankLocal = 9 -  (int)vRankAndFile.y;
		if (iRankLocal < 5) { // bottom half
			fX = this.transform.position.x - ChessRankSize * (4-iFileLocal);
		} else { // 5+
			fX = this.transform.position.x + ChessRankSize * (iFileLocal-4);
		}
		if (iFileLocal < 5) { // bottom half
			fZ = this.transform.position.z - ChessFileSize * (4-iRankLocal);
		} else { // 5+
			fZ = this.transform.position.z + ChessFileSize * (iRankLocal-4);
		}
		vCollider1 = new Vector3(fX, this.transform.position.y, fZ);
		vCollider2 = new Vector3(fX, this.transform.position.y, fZ-ChessRankSize);
		vCollider3 = new Vector3(fX-ChessFileSize, this.transform.position.y, fZ);
		vCollider4 = new Vector3(fX-ChessFileSize, this.transform.position.y, fZ-ChessRankSize);	
		return (vCollider1+vCollider2+vCollider3+vCollider4)/4;
	}
	
	/// <summary>
	/// An empty argument takes the destination from the target piece's square. Nothing moves unless
	/// trSelectedPiece is set.
	/// </summary>
	public void TryTheMove(string TargetSquare) {
		if (TargetSquare != string.Empty) {
			SelectedDestinationSquare = TargetSquare;
		} else if (trTargetPiece != null){
			SelectedDestinationSquare = FileAndRank(FileAndRankFromPoint(trTargetPiece.position));
		}
		
		if (trSelectedPiece != null && defaultGame == BoardGameType.checkers) {
			// The engine applies "from+to" to the current checkers board and returns the resulting
			// board. An empty move list from GetActualMove starts no glide and leaves the state
			// untouched.
			string sNewBoard = CheckersAIPlayer.ProcessMove(checkersGameState.getBoardState(), checkersGameState.sTurnColor, FileAndRank(FileAndRankFromPoint(trSelectedPiece.position))+SelectedDestinationSquare);
			string sMoves = checkersGameState.GetActualMove(sNewBoard, checkersGameState.sTurnColor);
			if (sMoves != string.Empty) {
				StartCoroutine(MoveCheckersPieceOnChessBoard(null, sMoves, false));
				checkersGameState.setBoardState(sNewBoard, true);
			}
		} else if (trSelectedPiece != null) {
			string sPotentialMove = FileAndRank(FileAndRankFromPoint(trSelectedPiece.position))+SelectedDestinationSquare;
			string sCurrentBoard = chessGameState.getBoardState();
			// ProcessMove is given no promotion piece. The board string changing is what shows the
			// move was accepted, and only then does the glide start.
			chessGameState.ProcessMove(sPotentialMove, string.Empty);
			if (chessGameState.getBoardState() != sCurrentBoard) {
				StartCoroutine(MoveChessPieceOnChessBoard(null, FileAndRank(FileAndRankFromPoint(trSelectedPiece.position))+SelectedDestinationSquare, false));
			}
		}
	}
	
	/// <summary>
	/// Resets the captured-grid counters, hides the checkers stones and shows every chess piece. It
	/// then starts an init glide for each one to the start square read from its name. Pieces with
	/// "promoted" in their name are destroyed instead of placed.
	/// </summary>
	void ArrangeInitialChessBoard() {
		iWhitePiecesTaken = 0; iBlackPiecesTaken = 0;
		iWhitePawnsTaken = 0; iBlackPawnsTaken = 0;
		bBoardBeingArranged = true;
		// hide the other game pieces
		foreach (CheckersPieceObject chessPieceObject in CheckersPieces) {
			chessPieceObject.gameObject.SetActive(false);
		}
		
		// show the right game pieces and move them to their starting squares
		foreach (ChessPieceObject chessPieceObject in ChessPieces) {
			chessPieceObject.gameObject.SetActive(true);
			chessPieceObject.bTaken = false;
			
			int iRank = 0;
			// Rank comes from colour and whether the piece is a pawn: 2 or 7 for pawns, 1 or 8 for
			// the rest.
			if (chessPieceObject.name.Contains("white_pawn")) {
				iRank = 2;
			} else if (chessPieceObject.name.Contains("black_pawn")) {
				iRank = 7;
			} else if (chessPieceObject.name.Contains("white")) {
				iRank = 1;
			} else {
				iRank = 8;
			}
			
			string sRankAndFile = string.Empty;
			
			if (chessPieceObject.name.Contains("pawn")) {
				// A pawn's file is the single letter after "_pawn_". For example, "_pawn_c" on a
				// white pawn gives "c2".
				sRankAndFile = chessPieceObject.name.Substring(chessPieceObject.name.IndexOf("_pawn_")+"_pawn_".Length, 1)+iRank;
			} else if (chessPieceObject.name.Contains("knight")) {
				if (chessPieceObject.name.Contains("king")) {
					sRankAndFile = "g"+iRank;
				} else {
					sRankAndFile = "b"+iRank;
				}
			} else if (chessPieceObject.name.Contains("rook")) {
				if (chessPieceObject.name.Contains("king")) {
					sRankAndFile = "h"+iRank;
				} else {
					sRankAndFile = "a"+iRank;
				}
			} else if (chessPieceObject.name.Contains("bishop")) {
				if (chessPieceObject.name.Contains("king")) {
					sRankAndFile = "f"+iRank;
				} else {
					sRankAndFile = "c"+iRank;
				}
			} else if (chessPieceObject.name.Contains("king")) {
				sRankAndFile = "e"+iRank;
			} else if (chessPieceObject.name.Contains("queen")) {
				sRankAndFile = "d"+iRank;
			}

			if (chessPieceObject.name.Contains("promoted")) {
				DestroyImmediate(chessPieceObject);
			} else {
				// Init glides pass only the target square, so the piece itself is handed in.
				StartCoroutine(MoveChessPieceOnChessBoard(chessPieceObject.transform, sRankAndFile, true));
			}
		}
		bBoardBeingArranged = false;
	}
	
	/// <summary>
	/// Same reset for checkers. Each stone's start square is the last "_" part of its name, so a
	/// name ending "_a7" glides to "a7".
	/// </summary>
	void ArrangeInitialCheckersBoard() {
		iWhitePiecesTaken = 0; iBlackPiecesTaken = 0;
		bBoardBeingArranged = true;
		// hide the other game pieces
		foreach (ChessPieceObject chessPieceObject in ChessPieces) {
			chessPieceObject.gameObject.SetActive(false);
		}
		
		// show the right game pieces and move them to their starting squares
		foreach (CheckersPieceObject chessPieceObject in CheckersPieces) {
			chessPieceObject.gameObject.SetActive(true);
			chessPieceObject.bTaken = false;
			
			if (chessPieceObject.name.Contains("promoted")) {
				DestroyImmediate(chessPieceObject);
			} else {
				string[] sSplit = chessPieceObject.name.Split('_');
				StartCoroutine(MoveCheckersPieceOnChessBoard(chessPieceObject.transform, sSplit[sSplit.Length-1], true));
			}
		}
		bBoardBeingArranged = false;
	}
	
	/// <summary>
	/// Menu values are the atlas index minus 8, the shift ChessCheckersMenuChoices applies.
	/// </summary>
	public enum ChessMenuOptions {
		WhitePawn,
		WhiteRook,
		WhiteKnight,
		WhiteBishop,
		WhiteQueen,
		WhiteKing,
		BlackPawn = 8,
		BlackRoom = 9,
		BlackKnight = 10,
		BlackBishop = 11,
		BlackQueen = 12,
		BlackKing = 13,
		StepAway = 16,
		EndGame = 17
	}
	
	/// <summary>
	/// Choice 0 is white, 1 is black, and anything else cancels. Only a side choice resets the
	/// board and the game state.
	/// </summary>
	void BoardGameColorChoice (MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null) {
		// Picking white gives the player's avatar the white side and the AI the black side, and
		// switches to the white camera when one exists. Picking black mirrors this.
		if (iChoice == 0) {
			goWhitePlayer = GameObject.Find("Avatars/"+Hotspot.SurrealPlayerName);
			WhiteByAI = false;
			BlackByAI = true;	
			if (WhiteCamera != null) {
				WhiteCamera.gameObject.SetActive(true);
				currentCamera = WhiteCamera;
				if (BlackCamera != null) {
					BlackCamera.gameObject.SetActive(false);
				}
			}
		} else if (iChoice == 1) {
			goBlackPlayer = GameObject.Find("Avatars/"+Hotspot.SurrealPlayerName);
			BlackByAI = false;
			WhiteByAI = true;
			if (BlackCamera != null) {
				BlackCamera.gameObject.SetActive(true);
				currentCamera = BlackCamera;
				if (WhiteCamera != null) {
					WhiteCamera.gameObject.SetActive(false);
				}
			}
		} else {
			currentCamera = Camera.main;
		}
		
		// Rebuilds the state and the pieces for whichever game is current.
		if (iChoice <= 1) {
			switch(defaultGame) {
				case BoardGameType.chess:
					chessGameState = new ChessGameState(true);
					ArrangeInitialChessBoard();
					break;
				case BoardGameType.checkers:
					checkersGameState = new CheckersGameState();
					ArrangeInitialCheckersBoard();
					break;
				default:
					break;
			
			}
		}
		// Clearing the flag lets the AI loop take the AI side's turns again.
		bGameBeingChosen = false;
		Surreal.CloseMessageBox(BoardGameColorChoice, mbLevel);
	}
	
	/// <summary>
	/// Adds 8 so that the menu handler's subtraction lands on EndGame: 17 + 8 = 25, and 25 - 8 =
	/// 17.
	/// </summary>
	void ChessEndGameChoice() {
		ChessCheckersMenuChoices(null, (int)ChessBoardHandler.ChessMenuOptions.EndGame + 8);
	}
	
	/// <summary>
	/// Both options turn off the side cameras. EndGame also reactivates the main camera and clears
	/// both players, so the next click opens the game chooser again.
	/// </summary>
	void ChessCheckersMenuChoices (GameObject go, int iAtlasIndex) {
		ChessMenuOptions eChessMenuChoice = ((ChessMenuOptions)(iAtlasIndex-8));
		switch (eChessMenuChoice) {
			case ChessMenuOptions.StepAway:
				if (BlackCamera != null && BlackCamera.gameObject.activeSelf) {
					BlackCamera.gameObject.SetActive(false);
				}
				if (WhiteCamera != null && WhiteCamera.gameObject.activeSelf) {
					WhiteCamera.gameObject.SetActive(false);
				}
				break;
			case ChessMenuOptions.EndGame:
				if (BlackCamera != null && BlackCamera.gameObject.activeSelf) {
					BlackCamera.gameObject.SetActive(false);
				}
				if (WhiteCamera != null && WhiteCamera.gameObject.activeSelf) {
					WhiteCamera.gameObject.SetActive(false);
				}
				Camera.main.gameObject.SetActive(true);
				goBlackPlayer = goWhitePlayer = null;
				break;
			default:
				break;
		}
		// Every choice except EndGame reopens the menu.
		if (eChessMenuChoice != ChessMenuOptions.EndGame) {
		    Surreal.menu.OpenMenu( gameObject, null, "UI/Menu/ChessCheckersAtlas", aiMenuChessCheckers, ChessCheckersMenuChoices, string.Empty );
		}
	}
	
	/// <summary>
	/// Choice 0 picks chess and choice 1 picks checkers. Choice 2 (Cancel) closes the box and does
	/// nothing more.
	/// </summary>
	void BoardGameChoice (MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null) {
		Surreal.CloseMessageBox(BoardGameChoice, mbLevel);
		if (iChoice < 2) {
			Surreal.menu.OpenMenu( gameObject, null, "UI/Menu/ChessCheckersAtlas", aiMenuChessCheckers, ChessCheckersMenuChoices, string.Empty );
			
			BoardGameType previousGame = defaultGame;
			if (iChoice == 0) {
				defaultGame = BoardGameType.chess;
			} else {
				defaultGame = BoardGameType.checkers;
			}
			// the previous game's AI loop ends with the change of game: the chosen game's starts
			if (defaultGame != previousGame) {
				StartCoroutine(defaultGame == BoardGameType.chess ? AutoChessMover() : AutoCheckersMover());
			}
			// The avatar's nav agent gets the game icon and an exit handler that ends the game
			// through ChessEndGameChoice.
			GameObject SURREALPlayerAvatar = GameObject.Find("Avatars/"+Hotspot.SurrealPlayerName);
			SurrealNavAgent surrealNavAgent = SURREALPlayerAvatar.GetComponent<SurrealNavAgent>();
			if (surrealNavAgent != null) {
				surrealNavAgent.CurrentGameIcon = (Texture2D)AssetBundleLoader.Load("bundle0/UI/Menu/ChessCheckersAtlas");
				surrealNavAgent.CurrentGameExitHandler = ChessEndGameChoice;
			}
			// The side chooser is next. Its answer arrives in BoardGameColorChoice.
			Surreal.ShowMessageBox(BoardGameColorChoice, "Choose a Side:", "Which side do you want to play?", Hotspot.SurrealRoomName, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Normal, MessageBox.MessageBoxIcon.Question, "White, Black, Cancel", "#736c40");
		}
	}
	
	/// <summary>
	/// With no players assigned, opens the game chooser and pauses the AI through bGameBeingChosen.
	/// Otherwise it shows the camera for the clicking avatar's side, reopens the menu and tries a
	/// move to the clicked square.
	/// </summary>
	private void OnSurrealClick (GameObject goTarget = null) {
		if (goWhitePlayer == null && goBlackPlayer == null) {
			bGameBeingChosen = true;
			Surreal.ShowMessageBox(BoardGameChoice, "Pick game type:", "Which game would you like to play?  You can play against our powerful AI or other players.", Hotspot.SurrealRoomName, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Normal, MessageBox.MessageBoxIcon.Question, "Chess, Checkers, Cancel", "#736c40");
		} else {
			GameObject SURREALPlayerAvatar = GameObject.Find("Avatars/"+Hotspot.SurrealPlayerName);
			if (goWhitePlayer == SURREALPlayerAvatar) {
				currentCamera = WhiteCamera;
			} else if (goBlackPlayer == SURREALPlayerAvatar) {
				currentCamera = BlackCamera;
			} else {
				currentCamera = Camera.main;
			}
			if (currentCamera != null) {
				currentCamera.gameObject.SetActive(true);
			}
			SurrealNavAgent surrealNavAgent = SURREALPlayerAvatar.GetComponent<SurrealNavAgent>();
			if (surrealNavAgent != null) {
				surrealNavAgent.CurrentGameIcon = (Texture2D)AssetBundleLoader.Load("bundle0/UI/Menu/ChessCheckersAtlas");
			}
			Surreal.menu.OpenMenu( gameObject, null, "UI/Menu/ChessCheckersAtlas", aiMenuChessCheckers, ChessCheckersMenuChoices, string.Empty );
			
			// work out the clicked square from the hit point
			Vector3 vHitPoint = Vector3.zero;
			if (gameObject.GetComponent<Interactor>()) {
				vHitPoint = gameObject.GetComponent<Interactor>().hitPoint;
			}
			// Same mapping as FileAndRankFromPoint with the axes named the other way round. i1Adj
			// comes from x and gives the file 'a' + 8 - i1Adj, and i2Adj comes from z and gives
			// rank 9 - i2Adj. Example: local x = -0.5 squares gives i1Adj 4, which is file 'e'.
			Vector3 vPositionLocal = vHitPoint - this.transform.position;
			float f1 = vPositionLocal.x / ChessRankSize;
			float f2 = vPositionLocal.z / ChessFileSize;
			int i1 = Mathf.CeilToInt(f1);
			int i2 = Mathf.CeilToInt(f2);
			
			int i1Adj = 4 + i1;
			if (i1Adj < 1) {
				i1Adj = 1;
			} else if (i1Adj > 8) {
				i1Adj = 8;
			}
			
			int i2Adj = 4 + i2;
			if (i2Adj < 1) {
				i2Adj = 1;
			} else if (i2Adj > 8) {
				i2Adj = 8;
			}
			
			Vector3 vCollider1, vCollider2, vCollider3, vCollider4;
			float fX, fZ;
			// As in SquarePositionByRankAndFile, both branches reduce to centre + size * (index -
			// 4), and the corner average is the square's centre.
			if (i2Adj < 5) { // bottom half
				fX = this.transform.position.x - ChessRankSize * (4-i1Adj);
			} else { // 5+
				fX = this.transform.position.x + ChessRankSize * (i1Adj-4);
			}
			if (i1Adj < 5) { // bottom half
				fZ = this.transform.position.z - ChessFileSize * (4-i2Adj);
			} else { // 5+
				fZ = this.transform.position.z + ChessFileSize * (i2Adj-4);
			}
			vCollider1 = new Vector3(fX, this.transform.position.y, fZ);
			vCollider2 = new Vector3(fX, this.transform.position.y, fZ-ChessRankSize);
			vCollider3 = new Vector3(fX-ChessFileSize, this.transform.position.y, fZ);
			vCollider4 = new Vector3(fX-ChessFileSize, this.transform.position.y, fZ-ChessRankSize);	
			SelectedDestinationSquarePosition = (vCollider1+vCollider2+vCollider3+vCollider4)/4;
			
			int iFile = 8-i1Adj+97;
			char cFile = (char)iFile;
			string sPosition = cFile+(9-i2Adj).ToString();
			SelectedDestinationSquare = sPosition;
			
			// TryTheMove only moves something if a piece was selected beforehand.
			TryTheMove(SelectedDestinationSquare);
		}
	}
}

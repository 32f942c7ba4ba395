/*
 * Handles one board piece. Hovering moves a shared highlight square under it and swaps in the
 * board's selected material, and leaving restores the cached material. Clicks come through the
 * Interactor callback set in Start. A click on a piece of the clicker's own colour selects it on
 * the parent ChessBoardHandler; any other click marks it as the target and asks the board to try
 * the move.
 */
using System;
using UnityEngine;

public class CheckersPieceObject : UsableObjectHandler
{
	public bool bLifeSize = false;
	public bool bTaken;
	public int iRank = 0;
	public int iFile = 0;

	private UsableObjectHandler usi;
	
	// Highlight square geometry that emulates a sprite decal
	Transform trHighlightObject;
	ChessBoardHandler myBoard;
	Material defaultMaterial;

	/// <summary>
	/// Hides the base property, so a new owner is also copied to the UsableObjectHandler component
	/// found on this game object, which is looked up once and cached in usi.
	/// </summary>
	public new GameObject goObjectOwner
	{
		get
		{
			return base.goObjectOwner;
		}
		set
		{
			base.goObjectOwner = value;
			
			if (null == usi)
				usi = (UsableObjectHandler) this.gameObject.GetComponent<UsableObjectHandler>();
			
			if (null != usi)
				usi.goObjectOwner = value;
		}
	}
	// Use this for initialization
	void Start ()
	{
		GameObject goHighlightSquare = GameObject.Find("HighlightSquare");
		
		if(goHighlightSquare != null)
		{
			trHighlightObject = goHighlightSquare.transform;
		}
		
		// The piece is expected to be a child of an object carrying ChessBoardHandler. OnMouseOver
		// reads that board's selected material without a null check.
		myBoard = (ChessBoardHandler)transform.parent.GetComponent<ChessBoardHandler>();

		Interactor myInteractor = GetComponent<Interactor>();
		if (myInteractor != null)
		{
			myInteractor.ClickHandlerCallback = OnSurrealClick;
		}

		// Cached so that OnMouseExit can undo the hover material while nobody holds the piece.
		defaultMaterial = this.GetComponent<Renderer>().material;
	}

	// Update is called once per frame
	void Update ()
	{
	}
	
	// Restores the piece's material when it is not held and shows the highlight square again.
	void OnMouseExit()
	{
		if(goObjectOwner == null)
		{
			this.GetComponent<Renderer>().material = defaultMaterial;
		}
		
		if(trHighlightObject != null)
		{
			trHighlightObject.GetComponent<Renderer>().enabled = true;	
		}
	}

	// Moves the highlight square under this piece, hides it and shows the piece with the selected material.
	void OnMouseOver()
	{
		if(trHighlightObject != null)
		{
			trHighlightObject.position = this.transform.position;
			trHighlightObject.GetComponent<Renderer>().enabled = false;
		}
		
		GetComponent<Renderer>().material = myBoard.selectedStone;
	}
	
	public void PutChessPieceDown(Transform trFound, Vector3 hitPoint)
	{
		gameObject.transform.parent = null;
		
		Vector3 vDest = hitPoint;
		// Raising the piece by half the height of its renderer bounds keeps it from sinking into
		// the surface at the hit point.
		vDest.y += gameObject.GetComponent<Renderer>().bounds.extents.y;
		
		gameObject.transform.position = vDest;
		gameObject.transform.rotation = trFound.rotation;
	}
	
	public bool IsCheckersPieceInHand(GameObject goPlayer)
	{
		bool bRet = false;
		
		if (!bLifeSize)
			bRet = IsCheckersPieceInLeftHand(goPlayer) || IsCheckersPieceInRightHand(goPlayer);
		else
			bRet = IsCheckersPieceInBothHands(goPlayer);

		return bRet;
	}
	
	public bool IsCheckersPieceInBothHands(GameObject goPlayer)
	{
		bool bRet = false;
		
		if (null != goPlayer)
		{
			Animator animator = goPlayer.GetComponent<Animator>();
			
			if (null != animator)
			{
				Transform trHips = animator.GetBoneTransform(HumanBodyBones.Hips);
				
				if (null != trHips)
				{
					// More than two children under the hips bone counts as carrying a life-size
					// piece. A missing player, Animator or hips bone gives false.
					bRet = trHips.childCount > 2;
				}
			}
		}
		
		return bRet;
	}
	
	public bool IsCheckersPieceInLeftHand(GameObject goPlayer)
	{
		return IsObjectInPlayerLeftHand(goPlayer);
	}
	
	public bool IsCheckersPieceInRightHand(GameObject goPlayer)
	{
		return IsObjectInPlayerRightHand(goPlayer);
	}
	
	public new void OnSurrealClick(GameObject goPlayer)
	{
		SurrealNavAgent localPlayerNavAgent = null;
		
		if (null != goPlayer)
		{
			Debug.LogWarning("clicking player was " + goPlayer.name);
			
			localPlayerNavAgent = goPlayer.GetComponent<SurrealNavAgent>();
		}
		
		if (   null == goObjectOwner
			&& null != localPlayerNavAgent)
		{
			bool bLeft = IsObjectInPlayerLeftHand(goPlayer);
			bool bRight = IsObjectInPlayerRightHand(goPlayer);
			// Both hands already occupied means no pickup mode is chosen.
			bool bEmbeded = bLeft && bRight;

			if (!bEmbeded)
			{
				SurrealNavAgent.PickupObjectMode PickupMode = SurrealNavAgent.PickupObjectMode.NoHands;
				
				// Life-size pieces need both hands; otherwise the right hand is preferred, then
				// the left.
				if (bLifeSize)
					PickupMode = SurrealNavAgent.PickupObjectMode.BothHands;
				else if (!bRight)
					PickupMode = SurrealNavAgent.PickupObjectMode.RightHand;
				else if (!bLeft)
					PickupMode = SurrealNavAgent.PickupObjectMode.LeftHand;
			}
		}
		
		//Now in move checkers movement
		if (myBoard != null)
		{
			// Names are expected in the form prefix_colour, so the colour is the second token
			// after splitting on '_'. A name without '_' would throw here.
			string[] parcedName = this.gameObject.name.Split('_');
			string pieceColor = parcedName[1];
			
			// With no players assigned yet, whoever clicks first becomes the white player,
			// whatever the colour of the clicked piece.
			if(myBoard.goWhitePlayer == null && myBoard.goBlackPlayer == null)
			{
				myBoard.goWhitePlayer = goPlayer;
			}
			
			if ((pieceColor == "white" && goPlayer == myBoard.goWhitePlayer) ||
				(pieceColor == "black" && goPlayer == myBoard.goBlackPlayer))
			{
				//We're selecting a piece to move
				myBoard.trSelectedPiece = transform;
				
			}
			else
			{
				// A piece not of the clicker's side becomes the move target, and the board then
				// tries the move with an empty argument.
				myBoard.trTargetPiece = transform;
				myBoard.TryTheMove(string.Empty);
			}
		}
	}
}

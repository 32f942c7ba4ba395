/*
 * Lets a player pick chess pieces on a board by clicking them, and highlights the piece under the
 * mouse. A click goes to the ChessBoardHandler on the piece's parent. A piece whose colour matches
 * the clicking player's side becomes the board's selected piece; any other piece becomes the
 * target, and the board is asked to try the move. Hovering moves the shared HighlightSquare object
 * onto the piece and swaps in the board's selected material. Leaving the piece puts the default
 * material back unless the piece has an owner.
 */
using UnityEngine;

public class ChessPieceObject : UsableObjectHandler {

public bool bLifeSize=false; //if it's a 2m object with an animation that needs him to not pick it up
public bool bTaken = false;
public int iRank;
public int iFile;
	UsableObjectHandler usi=null;
	Transform trHighlightObject;
	ChessBoardHandler myBoard;
	Material defaultMaterial;
	Renderer defaultRenderer;
    
	// Use this for initialization
	void Start () {
		UsableObjectHandler osi=GetComponent<UsableObjectHandler>();
		GameObject goHighlightObject=GameObject.Find("HighlightSquare");
		if(goHighlightObject !=null) {
			trHighlightObject=goHighlightObject.transform;
		}
		
		if(transform.parent!=null) {
			myBoard=transform.parent.GetComponent<ChessBoardHandler>();
		}
		Interactor myInteractor=GetComponent<Interactor>();
		if(myInteractor!=null) {
			// Clicks reported by the Interactor reach OnSurrealClick only through this callback,
			// so a piece without an Interactor ignores clicks.
			myInteractor.ClickHandlerCallback=OnSurrealClick;
		}
		// The first Renderer among the children supplies the material that hovering swaps out and
		// leaving restores.
		defaultRenderer=GetComponentInChildren<Renderer>();
			defaultMaterial=defaultRenderer.material;

	}

	public new GameObject goObjectOwner {
		get {
return base.goObjectOwner;
}
// Writing the owner also copies it to the UsableObjectHandler returned by GetComponent, which is
// cached in usi on first use.
set {
		base.goObjectOwner=value;
	if(usi==null) {
		usi=GetComponent<UsableObjectHandler>();
	}
	if(usi!=null) {
		usi.goObjectOwner=value;
	}
		}
}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnMouseOver () {
		if(trHighlightObject!=null) {
		trHighlightObject.position=transform.position;
		trHighlightObject.gameObject.GetComponent<Renderer>().enabled=false;
		}
if(myBoard!=null) {
		defaultRenderer.material=myBoard.selectedStone;
}
	}

	void OnMouseExit () {
if(goObjectOwner==null) {
		defaultRenderer.material=defaultMaterial;
}
		if(trHighlightObject!=null) {
		if(trHighlightObject.gameObject!=null) {
		trHighlightObject.gameObject.GetComponent<Renderer>().enabled=true;
		}
		}
	}

    public void PutChessPieceDown(Transform trFound,Vector3 hitPoint)
    {
		gameObject.transform.parent=null;
		Vector3 vPosition=hitPoint;
		// Raises the piece by half its renderer height so its bottom rests on the hit point, e.g.
		// a hit y of 1.0 and extents.y of 0.05 give y 1.05.
		vPosition.y=vPosition.y+gameObject.GetComponent<Renderer>().bounds.extents.y;
        gameObject.transform.position=vPosition;
	gameObject.transform.rotation=trFound.rotation;
	}

public bool IsChessPieceInHand(GameObject goPlayer) {
	if(!bLifeSize) {return IsChessPieceInLeftHand(goPlayer) || IsChessPieceInRightHand(goPlayer);}
	else {return IsChessPieceInBothHands(goPlayer);}
}

public bool IsChessPieceInBothHands(GameObject goPlayer) {
	bool bRet=false;
	if(goPlayer !=null) {
		Animator playernav=goPlayer.GetComponent<Animator>();
		if(playernav!=null) {
		Transform tr=playernav.GetBoneTransform(HumanBodyBones.Hips);
		if(tr != null) {
			// More than two children under the hips bone counts as held in both hands: three
			// children give true, two give false.
			bRet=(tr.childCount>2);
		}
		}
	}
	
return bRet;
}
public bool IsChessPieceInLeftHand(GameObject goPlayer) {

		return IsObjectInPlayerLeftHand(goPlayer);
}

public bool IsChessPieceInRightHand(GameObject goPlayer) {

		return IsObjectInPlayerRightHand(goPlayer);
}
	

public void OnSurrealClick(GameObject goPlayer) {
	SurrealNavAgent playernav=null;
	if(goPlayer!=null) {
		Debug.LogWarning("clicking player was "+goPlayer.name);
		playernav=goPlayer.GetComponent<SurrealNavAgent>();
	}

	
	if(goObjectOwner==null && playernav != null) {
		bool bObjectInLeftHand=IsObjectInPlayerLeftHand(goPlayer);
		bool bObjectInRightHand=IsObjectInPlayerRightHand(goPlayer);
		if(!bObjectInLeftHand || !bObjectInRightHand) { //one hand or more is free
			SurrealNavAgent.PickupObjectMode hand=SurrealNavAgent.PickupObjectMode.NoHands;
			if(bLifeSize) {
			hand=SurrealNavAgent.PickupObjectMode.BothHands;
		}
		else if(!bObjectInRightHand) { //right preferred over left
		hand=SurrealNavAgent.PickupObjectMode.RightHand;
}
else if(!bObjectInLeftHand) {
		hand=SurrealNavAgent.PickupObjectMode.LeftHand;
}
}
	}

if(myBoard!=null) { //so this is a chess piece; see where it's being posted
	// The colour is the second underscore-separated part of the name, e.g. "pawn_white_3" gives
	// "white"; a name without an underscore throws here.
	string [] ens=transform.name.Split('_');
string sColor=ens[1];
if(myBoard.goWhitePlayer==null && myBoard.goBlackPlayer==null) { //first use of the chess set
myBoard.goWhitePlayer=goPlayer;
}
if((sColor=="white" && goPlayer==myBoard.goWhitePlayer) || (sColor=="black" && goPlayer==myBoard.goBlackPlayer) ) {
	myBoard.trSelectedPiece=transform;
}
else {
	myBoard.trTargetPiece=transform;
	myBoard.TryTheMove(string.Empty);
}
}
}
}

/*
 * Copies the click callback from the Interactor on ActualChessBoard onto this object's own
 * Interactor at startup, so clicks here run the same handler.
 */
using Leap;


using UnityEngine;

public class ChessWideBoardHandler : MonoBehaviour {

	// Use this for initialization
	void Start () {
        ChessBoardHandler attach = ActualChessBoard.gameObject.GetComponent<ChessBoardHandler>();

        Interactor simpleInteraction = gameObject.GetComponent<Interactor>();
        Interactor actualChessInteraction = ActualChessBoard.gameObject.GetComponent<Interactor>();

        // Copied once, so a later reassignment on the board's Interactor is not picked up.
        simpleInteraction.ClickHandlerCallback = actualChessInteraction.ClickHandlerCallback;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    public Transform ActualChessBoard;



}

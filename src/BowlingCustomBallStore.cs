/*
 * Turns a click on this object into a one-button information box about balls or shoes, chosen by
 * bowlingStoreType. Start hooks the click handler, and OnSurrealClick opens the box with
 * BowlingStoreStub as its callback, which closes that same box.
 */
using UnityEngine;

public class BowlingCustomBallStore : MonoBehaviour 
{
    public enum BowlingStoreType
    {
        ShowBalls,
        ShowShoes,
    };
    
    public BowlingStoreType bowlingStoreType;
    
	// Use this for initialization
	void Start () {
	    Interactor interactor = this.gameObject.GetComponent<Interactor>();
        // Without an Interactor on the same object no handler is set, so clicks never open the
        // box.
        if (interactor != null)
	        interactor.ClickHandlerCallback = OnSurrealClick;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Whatever choice or entered text comes back, the box at the given level is simply closed.
    /// </summary>
    void BowlingStoreStub(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(BowlingStoreStub, mbLevel);
    }

    private void OnSurrealClick(GameObject goTarget = null)
    {
        string strMessage, strCaption;

        if (bowlingStoreType == BowlingStoreType.ShowBalls)
        {
            strCaption = "Pin Drop Got Balls!";
            strMessage = "But, you can't have them yet.  Soon, we promise!";
        }
        else
        {
            strCaption = "Pin Drop Got Shoes!";
            strMessage = "But, you can't have them yet.  Really soon, we promise!";
        }

        Surreal.ShowMessageBox(BowlingStoreStub, strCaption, strMessage,
                               Hotspot.SurrealPlayerName, null, MessageBox.MessageBoxType.OK,
                               MessageBox.MessageBoxLevel.Normal, MessageBox.MessageBoxIcon.Information, null,
                               "#736c40");
    }
}

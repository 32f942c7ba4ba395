using UnityEngine;

// 	Handles a stack of message boxes, each with a different MessageBox.MessageBoxLevel
//	Call Show() with a delegate, and then call MessageBox.Render() when you're ready to display the messages.
public class MessageBox {
	/// <summary>
	/// Must stay at least the number of MessageBoxLevel values, since a level is used directly as
	/// the slot index.
	/// </summary>
	private	const int ciMaxBoxes = 5;// One box per MessageBoxLevel
	
	// Result strings direct the messagebox to one of the following types.
	public enum MessageBoxType {OK, OKCancel, YesNo, YesNoCancel, AcceptIgnore, AcceptRejectIgnore, Freeform};
	public enum MessageBoxIcon {None, Stop, Attention, Information, Question};		// Equivalent to the typical mbType's bundled image choices
	public enum MessageBoxLevel {Normal, Confirm, Error, Important, System};
	public delegate void MessageBoxDelegate( MessageBoxLevel mbLevel, string strKey, int iChoice, string strTextEnteredByUser = null);

	
	int iBoxesVisible,	// Just a handy stored total of visible boxes
		iBoxWithFocus = -1;
	/// <summary>
	/// The slot index is the level, and a higher level draws later, so it appears on top.
	/// </summary>
	MessageBoxInstance[] boxes;	// Array of boxes in rendering order

	public MessageBox() {	// Prepare all box slots as empty
		boxes = new MessageBoxInstance[ciMaxBoxes];
		for( int ii=0; ii<boxes.Length; ii++) {
			boxes[ii] = null;
		}		
	}
	
	public int GetOpenMessageBoxCount() {
		return iBoxesVisible;
	}
	
	void RemoveBox( int iLevel) {
		boxes[iLevel] = null;
		FindBoxWithFocus();
	}
	
	// Return true if the box is available to host a new message
	//  Side effect: if the box is done animating (updated by Render), remove its remains
	bool BoxIsAvailable( int iLevel) {
		// A closing box still holds its slot, but it can be replaced at once by a new message at
		// that level.
		bool bIsAvailable = boxes[iLevel] == null;
		if( !bIsAvailable) {
			bIsAvailable = boxes[iLevel].IsClosing();
			if( bIsAvailable) {
				RemoveBox( iLevel);
			}
		}
		return bIsAvailable;
	}
	
	void FindBoxWithFocus() {
		iBoxWithFocus = -1;
		iBoxesVisible = 0;
		for( int ii = 0; ii < boxes.Length; ii++) {
			if( boxes[ii] != null) {
				iBoxesVisible++;
				// Scanning upwards, the last assignment is the highest open slot, as Show focuses the
				// highest new level.
				if( !boxes[ii].IsClosing()) {
					iBoxWithFocus = ii;
				}
			}
		}
	}
	
	public const int ciReturnOK = 0;
	public const int ciReturnFnNull = 1;		// Calling function was null (no delegate caller)
	public const int ciReturnBadLevel = 2;		// Invalid enum value for MessageBoxLevel
	public const int ciReturnLevelInUse = 3;	// There is already a box in the desired messagebox level (no queueing is supported)
	public const int ciReturnMissingFreeformOptions = 4;		// MessageBoxType was freeform, but strOptions was not provided
	public const int ciReturnUnspecifiedError = 999;		// This should never return, but if it does, we can know that we missed specifying a return code
	// Display a message box along with the specified parameters if a free box level is available for the message
	//	Call Render() to display all the queued, shown messages
	public int Show( MessageBoxDelegate fnNotify, string strTitle, string strMessage, string strKey, Texture2D t2d,
					 MessageBoxType mbType = MessageBoxType.OK,
				 	 MessageBoxLevel mbLevel = MessageBoxLevel.Normal,
					 MessageBoxIcon mbIcon = MessageBoxIcon.None,
					 string strOtherOptions = null,
					 string strButtonColor = null,
					 string strPromptText = null) {
		int	iRetVal = ciReturnUnspecifiedError;
		int	iLevel = ( int) mbLevel;
		// Only a lone OK box may omit the delegate; a freeform box showing just "OK" still needs
		// one.
		if( ( fnNotify == null) && ( mbType != MessageBoxType.OK)) {// No delegate is needed for a lone OK button
			iRetVal = ciReturnFnNull;
		} else if( iLevel >= boxes.Length || iLevel < 0) {
			iRetVal = ciReturnBadLevel;
		} else {		// See if we can fit the message in the given message box level
			if( !BoxIsAvailable( iLevel)) {
				iRetVal = ciReturnLevelInUse;
			} else if( mbType == MessageBoxType.Freeform && ( strOtherOptions == null || strOtherOptions == string.Empty)) {
				// Do final options validation
				iRetVal = ciReturnMissingFreeformOptions;
			} else {
				boxes[iLevel] = new MessageBoxInstance( fnNotify, strTitle, strMessage, strKey, t2d, mbType, mbLevel, mbIcon, strOtherOptions, strButtonColor, strPromptText);
				// This is a running count; FindBoxWithFocus rebuilds it from the slots after
				// removals and closes.
				iBoxesVisible++;
				if( iBoxWithFocus < iLevel) {
					iBoxWithFocus = iLevel;
				}
				iRetVal = ciReturnOK;	// We made it
			}
		}
		return iRetVal;
	}
	
	// Close the message box
	public void Close( MessageBoxDelegate fnNotify, MessageBoxLevel mbLevel = MessageBoxLevel.Normal) {
		int	iLevel = ( int) mbLevel;
		// mbLevel is not range-checked here, so an out-of-range value fails on the array access.
		if( iBoxesVisible > 0 && boxes[iLevel] != null && boxes[iLevel].Close( fnNotify)) {
			FindBoxWithFocus();
		}
	}
	
	// This should be called AFTER the main rendering in OnGUI(), as we do whatever we need to display on the GUI surface
	public void Render() {
		if( iBoxesVisible > 0) {
			for( int ii=0; ii<boxes.Length; ii++) {
				// The focused box is drawn unshaded and the others get the sunken overlay.
				if( boxes[ii] != null && boxes[ii].Render( ii == this.iBoxWithFocus)) {	// i.e. "time to remove it..."
					RemoveBox( ii);
				}
			}
		}
	}
	
	// Return true if the call had box messaging (so game input should be masked out)
	public bool ManageInput( PointingInput opi) {
		bool	bBlockInput = false;
		if( iBoxesVisible > 0) {
			// Only new events of type 3 reach the focused box; any other input is still swallowed
			// while boxes are visible.
			if( opi.bNewEvent && opi.iEventType == 3 && iBoxWithFocus >= 0 && iBoxWithFocus < boxes.Length) {
				boxes[ iBoxWithFocus].ManageInput( opi);
			}
			opi.ResetNewEventFlag();
			bBlockInput = true;
			// GetKeyDown is true only in the frame the key goes down, so a held Escape notifies once.
			if( Input.GetKeyDown( KeyCode.Escape) && iBoxWithFocus >= 0 && iBoxWithFocus < boxes.Length) {
				boxes[ iBoxWithFocus].ManageEscape();
			}
		}
		return bBlockInput;
	}
}

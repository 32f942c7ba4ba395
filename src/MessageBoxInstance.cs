using UnityEngine;

// A bit clunky compared to a typical Unity-style design, but I wanted to make one composite
//  object (with a configurable set of buttons) because popping up a different box for each button
//  set was too burdensome.
//
public class MessageBoxInstance {
	private const int ciBackgroundEdgeX = 32, ciBackgroundEdgeY = 18;	// The square parts of the pieces of the 9-pt background image that make up the borders
	private const float cfScreenMaxPct = 0.85f;
	int iDesperate;	// For testing
	
	MessageBox.MessageBoxType mbType;		// Which buttons to use (or none, with just an icon and an OK button)
	MessageBox.MessageBoxLevel mbLevel;		// Which level is this? (for identification purposes)
	MessageBox.MessageBoxDelegate fnNotify;	// Function to notify when a button is pressed
	bool bIsFreeform,		// Is this a custom MessageBox?
		 bIsTextPrompt;		// Is this box used for entering text, rather than just messages? (Hence displayed below the page)
	
	// For freeforms:
	string strTitle,		// Text for optional header
		   strMessage,		// Required "dialog" text
		   strKey,			// Identifier for the type of message box to return with the user's answer
		   strEnteredText;	// Text the user entered into a PromptBox, if that option was configured upon Show()
	Texture2D t2d,			// A Texture2D if an hue/texture needs to be overridden (e.g. a thumbnail instead of an icon)
			  t2dAtlas;		// The default "texture atlas" (list) of button/icon images
	string[] astrOptions;	// Configured list of options to present (maps to the ways the user can respond)
	Rect[] arButtons;		// Location of the configured possible buttons
	Color colorButton;		// Color of the various buttons
	
	// Computed layout details
	int iFullImageSize;		// Size of the dialog's icon or texture
	float iButtonWidth,		// Computed width of the buttons
		  fButtonHeight,	// Computed height of the buttons
		  fPct;				// Computed current percentage of the dialog's width/height based on the opening/closing animation
	Rect rWindow;			// Computed size of the dialog
	
	enum State {Closed, Opening, OpeningRollback, Open, ClosingRollback, Closing};
	State iState = State.Opening;		// Current position in the opening/closing animation
	/// <summary>
	/// Opening grows from 0 to 1.1x, then rolls back to 1.0x; closing swells to 1.1x, then shrinks
	/// to 0.
	/// </summary>
	float fStartPct, fCurrentPct, fTargetPct = 1.1f,
		  fWindowEventStartTime = Time.time;
	int iIconIndex = -1;	// The index would be MessageBox.MessageBoxIcon or -1 for none
	GUIStyle ccStyleDialog,
			 ccTextPromptStyleDialg;
	Rect rAtlasCrop;

	float fMaxLabelHeight;
	float[] afLabelWidths;
	float fMargin,			// Default gap to use between elements
		  fDialogWidth, fDialogHeight,
		  fTitleY, fMessageY,
		  fImageY, fPromptY;
	float fInnerDialogWidth,	// Avail text area for message or title, hence smaller
		  fImageOffset;		// Should be 0 unless we can place text next to the dialog image (e.g. on large displays)
	const float cfOpenInterval = 0.3f, cfRollbackInterval = 0.1f, cfRollbackPct = 0.1f;
	public MessageBoxInstance( MessageBox.MessageBoxDelegate fnNotify, string strTitle, string strMessage, string strKey, Texture2D t2d,
							   MessageBox.MessageBoxType mbType,
							   MessageBox.MessageBoxLevel mbLevel,
							   MessageBox.MessageBoxIcon mbIcon,
							   string strOptions = null,
							   string strButtonColor = null,
							   string strDefaultPromptText = null
							 ) {
		this.mbType = mbType;
		this.mbLevel = mbLevel;
		this.fnNotify = fnNotify;
		this.strKey = strKey;
		this.strTitle = strTitle;
		this.strMessage = strMessage;
		this.strEnteredText = strDefaultPromptText;
		if( mbType == MessageBox.MessageBoxType.Freeform && !Surreal.IsAColor( strButtonColor) ) {
			strButtonColor = "#736c40";
		}
		if( Surreal.IsAColor( strButtonColor) ) {
			colorButton = Surreal.ColorFromString( strButtonColor);
		}
		this.t2d = t2d;
		iIconIndex = ( int) mbIcon;
		
		// Load button/icon atlas into memory
		t2dAtlas = ( Texture2D) Surreal.ResourcesLoad( "bundle0/UI/DialogsAtlas");
		// Each preset type overwrites any caller-supplied strOptions; only the freeform branch
		// keeps them, falling back to a lone "OK" when empty.
		switch( mbType) {
		  case MessageBox.MessageBoxType.OK:
			strOptions = "OK";
			break;
		  case MessageBox.MessageBoxType.OKCancel:
			strOptions = "OK,Cancel";
			break;
		  case MessageBox.MessageBoxType.YesNo:
			strOptions = "Yes,No";
			break;
		  case MessageBox.MessageBoxType.YesNoCancel:
			strOptions = "Yes,No,Cancel";
			break;
		  case MessageBox.MessageBoxType.AcceptIgnore:
			strOptions = "Accept,Ignore";
			break;
		  case MessageBox.MessageBoxType.AcceptRejectIgnore:
			strOptions = "Accept,Reject,Ignore";
			break;
		  default:// freeform
			bIsFreeform = true;
			if( strDefaultPromptText != null) {
				bIsTextPrompt = true;// Even if left blank by user
			}
			if( (strOptions == null) || (strOptions == string.Empty) ) {
				strOptions = "OK";
			}
			break;
		}
		
		// Determine icon id to render
		if( t2d != null) {
			iFullImageSize = t2d.width;
		} else {
			// Preset multi-button boxes get the Information icon when none is requested; OK and
			// Freeform boxes stay iconless.
			if( iIconIndex == ( int) MessageBox.MessageBoxIcon.None) {
				if( mbType != MessageBox.MessageBoxType.OK &&
					mbType != MessageBox.MessageBoxType.Freeform)
					
					iIconIndex = ( int) MessageBox.MessageBoxIcon.Information;
			}
			// Atlas icons are a quarter of the atlas width, e.g. a 512-pixel atlas gives 128-pixel
			// icons.
			if( iIconIndex > ( int) MessageBox.MessageBoxIcon.None) {
				iFullImageSize = t2dAtlas.width / 4;
			}
		}
		// The option order here fixes the choice index reported to fnNotify, so "OK,Cancel"
		// reports 0 for OK and 1 for Cancel.
		astrOptions = strOptions.Split( ',');
		
		// Prepare (not display) data structures to render messagebox
		rAtlasCrop = new Rect( 0f, 0f, 0f, 0f);
		DetermineLayout();
	}
	
	void DetermineLayout() {
		float fMaxWidth = Screen.width * cfScreenMaxPct,
			  fMaxHeight = Screen.height * cfScreenMaxPct;
		fMargin = Screen.width / 40f;

		// Derive the button positions and base sizes as much as possible (i.e. caption text is accounted for)
		iButtonWidth = t2dAtlas.width / 4;
		fButtonHeight = iButtonWidth;	// They're true squares--both auto-scale in width to fit the text.
		
		afLabelWidths = new float[ astrOptions.Length];
		arButtons = new Rect[ astrOptions.Length];
		ccStyleDialog = new GUIStyle();
		ccStyleDialog.font = Surreal.fontMain;
		ccStyleDialog.fontSize = 16;
		ccStyleDialog.wordWrap = true;// NOT a SelectableLabel: dialog should act like a modal dialog
		ccStyleDialog.fontStyle = FontStyle.Bold;
		ccTextPromptStyleDialg = new GUIStyle();
		ccTextPromptStyleDialg.font = Surreal.fontMain;
		ccTextPromptStyleDialg.fontSize = 24;
		
		// Each option adds its label width, one button width and a margin, so three buttons with
		// 40-pixel labels on a 512 atlas (128-pixel buttons) and a 20-pixel margin add
		// 3*(40+128+20) = 564.
		for( int ii=astrOptions.Length; --ii >= 0;) {
			GUIContent gic = new GUIContent( astrOptions[ ii]);
			Vector2 vCalcSize = ccStyleDialog.CalcSize( gic);
			afLabelWidths[ ii] = vCalcSize.x;
			
			// Width is limited (all the buttons have to fit), so labels wrap instead of widening each button
			fDialogWidth += vCalcSize.x + iButtonWidth + fMargin;
			if( fMaxLabelHeight < vCalcSize.y) {
				fMaxLabelHeight = vCalcSize.y;
			}
		}
		fDialogWidth += fMargin + 64f;	// Extra margin on back end to avoid cramming the last button into the corner

		fDialogHeight = Screen.height * 0.66f;
		if( fDialogWidth < Screen.width / 4) {
			fDialogWidth = Screen.width / 4;
		}
		// 64 is the two 32-pixel background edges; the rest of the inner width leaves a margin on
		// each side.
		fInnerDialogWidth = fDialogWidth - 64f - 2 * fMargin;
		
		float	fTitleHeight = 0f;
		if( strTitle != null) {
			GUIContent gic = new GUIContent( strTitle);
			fTitleHeight = ccStyleDialog.CalcHeight( gic, fInnerDialogWidth);
		}
		// The title is measured in bold before this switch; the message is measured in the normal
		// style it renders with.
		ccStyleDialog.fontStyle = FontStyle.Normal;
		float	fImageHeight = 0f;
		if( iFullImageSize > 0) {
			if( ( iFullImageSize + fMargin) < fInnerDialogWidth / 2) {
				fImageOffset = iFullImageSize + fMargin;
			}
			fImageHeight = iFullImageSize;
		}
		GUIContent gic2 = new GUIContent( strMessage);
		float	fMessageHeight = ccStyleDialog.CalcHeight( gic2, fInnerDialogWidth - fImageOffset),
				fWidthToHeightRatio = fMessageHeight / ( fInnerDialogWidth - fImageOffset);

		// If text is cut off, need to expand the original (unchangeable) width and then recompute (unchangeable) height
		if( fWidthToHeightRatio > 1f) {// Height exceeds width? That can't be naturally pretty
			fDialogWidth *= Mathf.Sqrt( fWidthToHeightRatio) * 1.5f;// Full sqrt is too much, and this is not a closed-form solution, but close enough...
			
			// Decided against the widened width, so the icon moves beside the text only when that
			// still fits the screen cap.
			bool bGoHorizontal = fDialogWidth + iFullImageSize + fMargin < fMaxWidth;
			if( bGoHorizontal) {
				fDialogWidth += iFullImageSize + fMargin;
				fImageOffset = iFullImageSize + fMargin;
			}
			if( fDialogWidth > fMaxWidth) {
				fDialogWidth = fMaxWidth;
			}
			fInnerDialogWidth = fDialogWidth - 64f - 2 * fMargin;

			// A new width changes wrapping, so both title and message heights must be measured
			// again.
			if( strTitle != null) {// As above, with longer width change wrapping occurs sooner
				GUIContent gic = new GUIContent( strTitle);
				fTitleHeight = ccStyleDialog.CalcHeight( gic, fInnerDialogWidth);
			}
			gic2 = new GUIContent( strMessage);
			fMessageHeight = ccStyleDialog.CalcHeight( gic2, fInnerDialogWidth - fImageOffset);	// As above, accounting for icon
		}
		
		// Determine page section Y positions
		fDialogHeight = 18 + fMargin;	// Top step relative to title bar
		fTitleY = fDialogHeight;
		if( fTitleHeight > 0f) {
			fDialogHeight += fTitleHeight + fMargin;
		}
		fImageY = fDialogHeight;
		// With fImageOffset zero the icon sits in its own row above the message and takes vertical
		// space here.
		if( ( iFullImageSize > 0) && ( fImageOffset == 0)) {// Image needs to go above the message text?
			fDialogHeight += iFullImageSize + fMargin;
		}
		fMessageY = fDialogHeight;
		fDialogHeight += fMargin;
		if( fImageHeight > fMessageHeight && 0 < fImageOffset) {
			// Should be 0 unless we placed the icon side-by-side w/ the message
			fDialogHeight += fImageHeight;
		} else {	// Image is no larger than text, or is sharing vertical space with the text
			fDialogHeight += fMessageHeight;
		}
		
		// Do button layout horizontally--based on actual label widths
		float	fButtonY = fDialogHeight,
				x = fDialogWidth - 32f,// Start with 1/2-button off the right side
				h = fButtonHeight + fMaxLabelHeight;
		fPromptY = fButtonY;	// The text prompt, if any, takes the buttons' row and drops them below it
		// Buttons are laid out right to left from half a button inside the right edge, each
		// shifted left by its width plus a margin.
		for( int ii=astrOptions.Length; --ii >= 0;) {
			arButtons[ ii].width = iButtonWidth + afLabelWidths[ ii];
			x -= (arButtons[ii].width + fMargin);
			arButtons[ ii].x = x;
			arButtons[ ii].y = fButtonY + ( bIsTextPrompt ? 48f : 0f);	// Buttons drop below the prompt field, which sits under the message
			arButtons[ ii].height = h;
		}
		fDialogHeight += h + fMargin + 18;	// 18 accounts for the top bar of the dialog
		// Set height for text prompt, if that is enabled
		if( bIsTextPrompt) {
			fDialogHeight += 24;	// No "margin" is added
		}
	}
	
	// Determine the actual window size for this time (range [0-1] multiplies the actual size computed above)
	void ComputeWindowRect() {
		// Open is idle and Closed is waiting for removal, so fPct is not advanced in those states.
		if( iState != State.Open && iState != State.Closed) {// State.Open is idle, State.Closed means we should already be removed
			float fTime = cfOpenInterval;
			if( iState == State.ClosingRollback || iState == State.OpeningRollback) {
			  fTime = cfRollbackInterval;
			}
			// fPct is elapsed time over the phase length: 0.3 s for the main phases, 0.1 s for
			// rollbacks.
			fPct = ( Time.time - fWindowEventStartTime) / fTime;
		}
		// Interpolates from fStartPct to fTargetPct; once the phase ends, the switch below moves
		// to the next state.
		if( fPct < 1f) {
			fCurrentPct = fStartPct + ( fTargetPct - fStartPct) * fPct;
		} else {
			switch( iState) {
			  case( State.Opening):
				// Resetting the start time begins the next phase timing from this frame.
				fWindowEventStartTime = Time.time;
				fStartPct = fTargetPct;		// We had the first-frame 1.1x thing goin on...
				fTargetPct = 1f;			// ..so now it's 100%
				iState = State.OpeningRollback;
				break;
			  case( State.OpeningRollback):
				fWindowEventStartTime = Time.time;
				iState = State.Open;	// Idle, and no more work to do
				fStartPct = fTargetPct = 1f;
				break;
			  case( State.ClosingRollback):
				fWindowEventStartTime = Time.time;
				fStartPct = fTargetPct;
				fTargetPct = 0f;
				iState = State.Closing;
				break;
			  case( State.Closing):
				iState = State.Closed;
				break;
			}
		}
		// Scaled about the screen centre so the box grows and shrinks in place.
		rWindow.x = ( Screen.width - fDialogWidth * fCurrentPct) / 2f;
		rWindow.y = ( Screen.height - fDialogHeight * fCurrentPct) / 2f;
		rWindow.width = fDialogWidth * fCurrentPct;
		rWindow.height = fDialogHeight * fCurrentPct;
		if( bIsTextPrompt) {
			rWindow.height += ccTextPromptStyleDialg.fontSize * 1.5f;
		}
	}
	
	void StartCloseCycle() {
		fWindowEventStartTime = Time.time;
		fStartPct = 1f;
		fTargetPct = cfRollbackPct + 1f;	// The window swells slightly before shrinking away
		iState = State.ClosingRollback;
	}
	
	public bool IsClosing() {
		return iState == State.Closed || iState == State.Closing || iState == State.ClosingRollback;
	}
	
	public bool Close( MessageBox.MessageBoxDelegate fnNotify) {
		// Only the delegate that opened the box can close it; a different delegate leaves it
		// alone.
		bool bIsOurBox = fnNotify == this.fnNotify;
		if( bIsOurBox) {
			StartCloseCycle();
		}
		return bIsOurBox;
	}
	
	// Returns true if the box is prepared to be removed by its containing MessageBox
	public bool Render( bool bBoxHasFocus) {
		ComputeWindowRect();
		GUI.BeginGroup( rWindow);

		// Prepare to display dialog background and temporarily set colors of text
		Rect r = new Rect( 0f, 0f, rWindow.width, rWindow.height);
		int	ii,
			iPixelsRendered = 63;
		// The 9-slice border is capped at half the window width so opposite borders never overlap
		// while the box is tiny.
		if( rWindow.width / 2 < iPixelsRendered) {
			iPixelsRendered = ( int) rWindow.width / 2;
		}
		if( bBoxHasFocus) {
			Surreal.ComputeAtlasRect( ref rAtlasCrop, 0f, 0f, 128, 128, t2dAtlas);// 128/512 is entire image (slightly non-native size)
			// Graphics.DrawTexture only paints correctly during Repaint, and OnGUI runs once per
			// GUI event.
			if( Event.current.type == EventType.Repaint) {	// non-native requires scaling UI (default) shader
				Graphics.DrawTexture( r, t2dAtlas, rAtlasCrop, iPixelsRendered, iPixelsRendered, iPixelsRendered, iPixelsRendered);
			}
		}
		// Initialize variables for rendering the dialog
		float	fTextMargin = (2 * ciBackgroundEdgeX + afLabelWidths[ 0])* fCurrentPct,
				fTextPaddingX = 2 * ciBackgroundEdgeX * fCurrentPct;
		// The font scales with the animation; the int cast gives 0 for very small scales.
		ccStyleDialog.fontSize = ( int) ( 16f * fCurrentPct);	// Tiny dialogs size text to nothing
		Rect r2 = new Rect(	( ciBackgroundEdgeX + fMargin) * fCurrentPct,
							fMessageY * fCurrentPct,
							fInnerDialogWidth * fCurrentPct,
							Screen.height);
		// Add title if given
		if( strTitle != null) {
			ccStyleDialog.fontStyle = FontStyle.Bold;
			ccStyleDialog.normal.textColor = Color.yellow;// Title appears yellow
			r2.y = fTitleY * fCurrentPct;
			GUI.Label( r2, strTitle, ccStyleDialog);
		}
		// Render message icon or texture
		if( t2d != null || iIconIndex > ( int) MessageBox.MessageBoxIcon.None) {
			Rect r3 = new Rect( ( ciBackgroundEdgeX + fMargin) * fCurrentPct, fImageY * fCurrentPct, iFullImageSize * fCurrentPct, iFullImageSize * fCurrentPct);
			if( t2d != null) {
				if( Event.current.type == EventType.Repaint) {	// non-native requires scaling UI (default) shader
					Graphics.DrawTexture( r3, t2d);
				}
			} else {
				
				// Only do actual icons
				Surreal.ComputeAtlasRect( ref rAtlasCrop, 64 * ( iIconIndex - 1), 192, 64, 64, t2dAtlas);
				if( Event.current.type == EventType.Repaint) {	// non-native requires scaling UI (default) shader
					Graphics.DrawTexture( r3, t2dAtlas, rAtlasCrop, 0, 0, 0, 0);
				}
			}
			// Move over for text
			if( fImageOffset > 0f) {
				r2.x += fImageOffset * fCurrentPct;
				r2.width -= fImageOffset * fCurrentPct;
			}
		}
		ccStyleDialog.normal.textColor = Color.white;
		ccStyleDialog.fontStyle = FontStyle.Normal;
		r2.y = fMessageY * fCurrentPct;
		GUI.Label( r2, strMessage, ccStyleDialog);
		
		if( bIsTextPrompt) {
			// Calculate the position and area to reserve for the text prompt box
			Rect rPrompt = new Rect( ( ciBackgroundEdgeX + fMargin) * fCurrentPct,
									  fPromptY * fCurrentPct,
									  fInnerDialogWidth * fCurrentPct,
									  Screen.height);
			rPrompt.height = 32;
			// This takes the skin's own textField style, so the font settings below also change
			// every other text field drawn with it.
			ccTextPromptStyleDialg = GUI.skin.textField;
			ccTextPromptStyleDialg.fontSize = 24;
			ccTextPromptStyleDialg.font = Surreal.fontMain;
			ccTextPromptStyleDialg.normal.textColor = Color.white;
			this.strEnteredText = GUI.TextField( rPrompt, strEnteredText, ccTextPromptStyleDialg);
		}
		// Draw the buttons
		int iButtonPixelsRendered = 31;// Backdrop frame size for each button
		if( rWindow.width / 6 < iButtonPixelsRendered) {
			iButtonPixelsRendered = ( int) rWindow.width / 6;
		}
		ccStyleDialog.fontStyle = FontStyle.Bold;
		ccStyleDialog.normal.textColor = Color.black;
		for( ii=astrOptions.Length; --ii >= 0;) {
			// First render the backdrops (fancy alpha'd area)
			int	iAtlas = 0;
			// Freeform buttons all use atlas column 3, tinted with colorButton; preset buttons use
			// the column matching their index.
			if( bIsFreeform) {
				iAtlas = 3;
			} else {
				iAtlas = ii;	// Map array offset to the atlas column
			}
			int iButtonMaster = 128;
			Surreal.ComputeAtlasRect( ref rAtlasCrop, 64 * iAtlas, iButtonMaster, 64, 64, t2dAtlas);
			Rect rButton = new Rect( arButtons[ ii].x * fCurrentPct,
						             arButtons[ ii].y * fCurrentPct,
									 arButtons[ ii].width * fCurrentPct,
									 arButtons[ ii].height * fCurrentPct);
			
			if( Event.current.type == EventType.Repaint) {	// non-native requires scaling UI (default) shader
				if( bIsFreeform) {
					Graphics.DrawTexture( rButton, t2dAtlas, rAtlasCrop,
										iButtonPixelsRendered, iButtonPixelsRendered, iButtonPixelsRendered, iButtonPixelsRendered, colorButton);
				} else {
					Graphics.DrawTexture( rButton, t2dAtlas, rAtlasCrop,
										iButtonPixelsRendered, iButtonPixelsRendered, iButtonPixelsRendered, iButtonPixelsRendered, Color.gray);
				}
			}
			rButton.x += iButtonWidth / 2f * fCurrentPct;
			rButton.y += fTextPaddingX / 2f * fCurrentPct;
			// Now the label
			GUI.Label( rButton, astrOptions[ ii], ccStyleDialog);
		}
		if( !bBoxHasFocus) {// Sunken texture atop the backdrops for an inactive box
			Surreal.ComputeAtlasRect( ref rAtlasCrop, 0, 0, t2dAtlas.width / 2, t2dAtlas.height / 2, t2dAtlas);
			if( Event.current.type == EventType.Repaint) {	// non-native requires scaling UI (default) shader
				Graphics.DrawTexture( r, t2dAtlas, rAtlasCrop, iPixelsRendered, iPixelsRendered, iPixelsRendered, iPixelsRendered);
			}
		}
		GUI.EndGroup();
		// True only after the closing animation ends; the owning MessageBox then drops this
		// instance.
		return iState == State.Closed;
	}
	
	// Check for a successful button hit
	public bool ManageInput( PointingInput opi) {
		bool bInbounds = rWindow.Contains( opi.v2Current);
		if( bInbounds) {
			for( int ii = astrOptions.Length; --ii >= 0;) {
				if( opi.Button( rWindow, arButtons[ ii]) || ( iDesperate > 3)) {
Debug.LogWarning( "fnotify is " + this.fnNotify + " and desparate is " + iDesperate);
					if( iDesperate > 3) {
						StartCloseCycle();
					} else {
						if( fnNotify == null || iDesperate > 3) {
							StartCloseCycle();
						} else {
							// The text overload is used only when a prompt default was given, so
							// plain boxes report no entered text.
							if( strEnteredText == null) {
								fnNotify( mbLevel, strKey, ii);
							} else {
								fnNotify( mbLevel, strKey, ii, strEnteredText);
							}
						}
					}
				}
			}
		}
		// True when the press fell inside the window, whether or not a button was hit.
		return bInbounds;
	}
	
	// Handle the ESC hotkey
	public void ManageEscape() {
		for( int ii = astrOptions.Length;--ii >= 0;) {
			// Escape reports every Cancel or Ignore button, so a box with both notifies twice.
			if( this.astrOptions[ ii] == "Cancel" || this.astrOptions[ ii] == "Ignore") {
				fnNotify( mbLevel, strKey, ii);
			}
		}
	}
}

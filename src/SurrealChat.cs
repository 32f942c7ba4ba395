/*
 * Draws a scrolling chat panel with immediate-mode GUI calls and handles typing, pointer drags and
 * the edit box. Messages go into a fixed ring buffer through AddChatMessage. ManageChatInput
 * consumes keys and gestures, moving the panel top fChatY and the edit-box state, and
 * RenderChatWindow draws the bar, the edit line and as many newest-first messages as fit. The
 * class is not a component, so its Awake and Start run only when its owner calls them.
 */
using UnityEngine;
using System;


public class SurrealChat
{
	/// <summary>
	/// Closed shows only the input button, Open shows the edit line, and Opening and Closing are
	/// the animated steps between them, finished by DrawTransitionRect.
	/// </summary>
	private const int	ciEditBoxStateClosed = 0;
	private const int	ciEditBoxStateClosing = 1;
	private const int	ciEditBoxStateOpen = 2;
	private const int	ciEditBoxStateOpening = 3;

	private const int	ciMaxChatItems = 50;
	/// <summary>
	/// When no eased move is running, ManageChatInput keeps the panel top at or above Screen.height
	/// - 80; GetClosedHeight reports this gap.
	/// </summary>
	private const int	ciThumbExtension = 80;
    private const int   ciChatYMin = 50;

	private const float	cfTransitionTime = 0.15f;

	/// <summary>
	/// Top edge of the panel in GUI pixels with y growing downward, so a smaller value shows more
	/// chat.
	/// </summary>
	float				fChatY = (float)Screen.height;
	/// <summary>
	/// -1 means no eased move is in progress; otherwise fChatY eases toward this value.
	/// </summary>
	float				fChatYTarget = -1;
	int					iChatItemCount;
	/// <summary>
	/// Slot the next message goes into; the newest message sits in the slot before it.
	/// </summary>
	int					iChatItemPointer;
	/// <summary>
	/// Never decreases; it numbers rows so each message keeps its stripe colour.
	/// </summary>
	int					iChatMessagesTotal;
	/// <summary>
	/// Set when a press starts inside the panel; later drag and release events apply only while it
	/// holds.
	/// </summary>
	bool				bEventStartedInChat = false;

	string[]			astrChatMessages;
	string[]			astrChatters;

	bool				bNeedKeyboard = false;
	bool				bSimulation = false;
	int					iEditBoxState = ciEditBoxStateClosed;
	/// <summary>
	/// Far in the past, so nothing animates until a state change restarts it.
	/// </summary>
	float				fButtonClickTime = -100;
	Rect				rEditBoxOpen;
	Rect				rEditBoxMoving;
	Rect				rEditBoxClosed;

	string				strEditBox = string.Empty;
	Color				colorFontShadow = Color.black;
	Color				colorFontSystem = Color.black;
	Color				colorFontEdit = Color.black;
	float				fChatMarginX = Screen.width / 150;
	float				fChatMarginY = Screen.width / 150;

	float				fStandardLineHeight;

	string[]			astrSimulatedChatMessages;
	string[]			astrSimulatedChatters;
	int					iLastSimulationTime = -1;

	Texture2D			t2dChatBar;
	Texture2D			t2dChatBG1;
	Texture2D			t2dChatBG2;
	Texture2D			t2dChatBGEdit;
	Texture2D			t2dChatBGLine;
	Texture2D			t2dChatInputButton;

	GUIStyle			ccStyleChat;

    bool                bHasChatted;
    bool                bHaveBeenNotifiedAboutChat;

	public SurrealChat (Font font)
	{
		astrChatMessages = new string[ciMaxChatItems];
		astrChatters	 = new string[ciMaxChatItems];

		ccStyleChat = new GUIStyle ();
		ccStyleChat.font = font;
		ccStyleChat.fontSize = 16;
		ccStyleChat.wordWrap = true;

		colorFontShadow = new Color (0.2f, 0.16470589f, 0.09803922f, 1); 
		colorFontSystem = new Color (0.0f, 0.40392157f, 0.31764707f, 1); 
		colorFontEdit   = new Color (0.8156863f, 0.7372549f , 0.60784316f, 1);

		t2dChatBar = (Texture2D)Surreal.ResourcesLoad ("bundle0/ui/chat/ChatBar");
		t2dChatBG1 = (Texture2D)Surreal.ResourcesLoad ("bundle0/ui/chat/ChatBg1");
		t2dChatBG2 = (Texture2D)Surreal.ResourcesLoad ("bundle0/ui/chat/ChatBg2");
		t2dChatBGEdit = (Texture2D)Surreal.ResourcesLoad ("bundle0/ui/chat/ChatBgEdit");
		t2dChatBGLine = (Texture2D)Surreal.ResourcesLoad ("bundle0/ui/chat/ChatBgLine");
		t2dChatInputButton = (Texture2D)Surreal.ResourcesLoad ("bundle0/ui/chat/ChatInputButton");

		rEditBoxClosed = new Rect (0, 0, 0, 0);
		GUIContent gc = new GUIContent ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqurtuvwxyz");
		// One line of the chat font measured at full screen width; the open edit box is one such
		// line plus top and bottom margins.
		fStandardLineHeight = ccStyleChat.CalcHeight (gc, Screen.width);
		rEditBoxOpen = new Rect (0, 0, Screen.width, fStandardLineHeight + (fChatMarginY * 2.0f));

	}

	public void ResetChat()
	{
		// Moves the panel to its highest position, which IsOpen reports as open.
		fChatY = ciChatYMin;
	}

	public void AddChatMessage (string strSpeaker, string strText)
	{
		// Null or empty text is dropped; a null speaker becomes empty, which DrawChatItem renders
		// as a system message.
		if ((strText != null) && (strText != string.Empty))
		{
			if (strSpeaker == null)
			{
				strSpeaker = string.Empty;
			}
			astrChatMessages[iChatItemPointer] = strText;
			astrChatters[iChatItemPointer] = strSpeaker;

			// After 52 messages the pointer is 2 and the count stays 50, so slot 1 holds the
			// newest message and slot 2 the oldest kept.
			if (++iChatItemPointer >= ciMaxChatItems)
			{
				iChatItemPointer = 0;
			}
			if (iChatItemCount < ciMaxChatItems)
			{
				iChatItemCount ++;
			}
			iChatMessagesTotal ++;
		}
	}

	public void AddSystemMessage (string strText)
	{
		AddChatMessage (null, strText);
	}

	/// <summary>
	/// Loads canned speakers and messages; RenderChatWindow then injects one on each simulated
	/// tick.
	/// </summary>
	public void Simulate()
	{
		astrSimulatedChatMessages = new string[]
		{
			"Sed iure Mucius.",	
			"Ego autem mirari non queo unde hoc sit tam insolens domesticarum rerum fastidium.  Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.",
			"Non est omnino hic docendi locus",
			"Sed ita sentio et saepe disserui",
			"Latinam linguam non modo non inopem",
			"Ut vulgo putarent, sed locupletiorem etiam esse quam Graecam",
			"Quando enim nobis, vel dicam aut oratoribus bonis aut poetis",
			"Postea quidem quam fuit quem imitarentur",
			"Ullus orationis vel copiosae vel elegantis ornatus defuit?",
			"Ego vero, quoniam forensibus operis",
			"Laboribus, periculis non deseruisse mihi videor praesidium",
			"In quo a populo Romano locatus sum, debeo profecto, quantumcumque possum.  Ut wisi enim ad minim veniam, quis nostrud exerci tation ullamcorper suscipit lobortis nisl ut aliquip ex ea commodo consequat. Duis autem vel eum iriure dolor in hendrerit in vulputate velit esse molestie consequat, vel illum dolore eu feugiat nulla facilisis at vero eros et accumsan et iusto odio dignissim qui blandit praesent luptatum zzril delenit augue duis dolore te feugait nulla facilisi.  Nam liber tempor cum soluta nobis eleifend option congue nihil imperdiet doming id quod mazim placerat facer possim assum.",
			"In eo quoque elaborare, ut sint opera, studio",
			"Labore meo doctiores cives mei",
			"Nec cum istis tantopere pugnare, qui Graeca legere malint",
			"Modo legant illa ipsa, ne simulent",
			"Et iis servire, qui vel utrisque litteris uti velint vel",
			"Si suas habent, illas non magnopere desiderent."
		};

		astrSimulatedChatters = new string[]
		{
			"cicero",
			"atticus",
			"servius",
			"rufus",
			"sulpicius",
			"gaius",
			"quintus",
			"lucius",
			"cornelius",
			"sulla",
			"apollonius",
			"marcus",
			"acilius",
			"glabrio"
		};

		bSimulation = true;
	}

	public void Awake()
	{
		// Screen.height puts the panel below the screen until ManageChatInput clamps it to the
		// lowered position.
		fChatY = (float)Screen.height;
        bHasChatted = PlayerPrefs.HasKey("HasChatted");
    }

    public void Start()
    {
        bHasChatted = PlayerPrefs.HasKey("HasChatted");
    }

    /// <summary>
    /// Draws one row at fY and advances fY past it. iLine -1 is the edit line, otherwise its parity
    /// picks the stripe texture; an empty name marks a system message with no bold prefix.
    /// </summary>
    private void DrawChatItem (ref float fY, int iLine, string strNameText, string strBodyText, bool bDrawButton)
	{
		float fNameWidth = 0;
		float fWidth = Screen.width - (fChatMarginX * 2);
		float fRectHeight = 0;
		bool bSystemMessage = true;

		if (bDrawButton)
		{
			fWidth -= t2dChatInputButton.width + fChatMarginX;
		}

		if ((strNameText != null) && (strNameText != string.Empty))
		{
			bSystemMessage = false;
			strNameText += ": ";

			ccStyleChat.fontStyle = FontStyle.Bold;
			GUIContent gcName = new GUIContent (strNameText);
			Vector2 v2NameSize = ccStyleChat.CalcSize (gcName);
			fNameWidth = v2NameSize.x + fChatMarginX;
			fWidth -= fNameWidth;
			fRectHeight = v2NameSize.y;
			ccStyleChat.fontStyle = FontStyle.Normal;
		}


		GUIContent gcBody       = new GUIContent (strBodyText);
		// Row height is the taller of the name and the wrapped body, so a long message spans
		// several lines.
		float      fYIfSingleLine    = ccStyleChat.CalcHeight (gcBody, fWidth);
		if (fRectHeight < fYIfSingleLine)
			fRectHeight = fYIfSingleLine;
      
		Rect rLine = new Rect (0, fY, Screen.width, fRectHeight + (fChatMarginY * 2));
		Texture2D t2dBG;

		if (iLine == -1)
		{
			t2dBG = t2dChatBGEdit;
		}
		else
		{
			if ((iLine & 1) == 1)
			{
				t2dBG = t2dChatBG1;
			}
			else
			{
				t2dBG = t2dChatBG2;
			}

			// Odd rows get a 1-pixel separator under their rectangle, and fY moves one extra pixel
			// to leave room for it.
			if ((iLine & 1) == 1)
			{
				Rect rLineBorder = new Rect (0, rLine.y + rLine.height, Screen.width, 1);
				GUI.DrawTexture (rLineBorder, t2dChatBGLine);
				fRectHeight += 1;
			}
		}


		GUI.DrawTexture (rLine, t2dBG);
		if (bDrawButton)
		{
			// The input button sits at the right end of whichever row draws it, which
			// RenderChatWindow makes the newest message.
			rEditBoxClosed = new Rect (Screen.width - t2dChatInputButton.width - fChatMarginX, rLine.y, t2dChatInputButton.width, t2dChatInputButton.height);
		}

		rLine.x += fChatMarginX;
		rLine.y += fChatMarginY;

		if (!bSystemMessage)
		{
			ccStyleChat.fontStyle = FontStyle.Bold;
			ccStyleChat.normal.textColor = (iLine == -1) ? colorFontEdit : colorFontShadow;
			GUI.Label (rLine, strNameText, ccStyleChat);
			ccStyleChat.fontStyle = FontStyle.Normal;
			rLine.x += fNameWidth;
		}

		rLine.width = fWidth;
		if (bSystemMessage)
		{
			ccStyleChat.normal.textColor = colorFontSystem;
		}
		else if (iLine >= 0)
		{
			ccStyleChat.normal.textColor = colorFontShadow;
		}
		else
		{
			// floor(Time.time × 2) is even for half of each second, so the cursor shows for 0.5 s
			// and hides for 0.5 s.
			if (((int)(Time.time * 2) & 1) == 0)
			{
				strBodyText += "|";
			}
			ccStyleChat.normal.textColor = colorFontEdit;
		}
		GUI.Label (rLine, strBodyText, ccStyleChat);

		fY += fRectHeight + (fChatMarginY * 2);
	}	

	public void ManageChatInput (PointingInput opi)
	{
		int iLowerExtension = Screen.height - ciThumbExtension;

		char c;
		string strKeyboard = Input.inputString;
		for (int i = 0; i < strKeyboard.Length; ++i)
		{
			c = strKeyboard[i];
			// Backspace or delete removes the last character; any other non-newline character is
			// appended, opens the box at once without animation and records the first chat in
			// PlayerPrefs.
			if ((c == '\b') || (c == (char)0x7f))
			{
				if (strEditBox.Length != 0)
				{
					strEditBox = strEditBox.Substring (0, strEditBox.Length - 1);
				}
			}
			else if ((c != '\n') && (c != '\r'))
			{
				strEditBox += c;
				if (iEditBoxState != ciEditBoxStateOpen)
				{
					iEditBoxState = ciEditBoxStateOpen;
				}
                if (!PlayerPrefs.HasKey("HasChatted"))
                {
                    PlayerPrefs.SetString("HasChatted", "yes");
                    bHasChatted = true;
                }
			}
			else
			{
				// A newline acts only when opi.bEnter is set and clears it: non-blank text is sent
				// and cleared, then the box toggles. The clock restarts only from Closed or Open,
				// so a toggle mid-animation switches state without restarting it.
				if (opi.bEnter)
				{
					opi.bEnter = false;
					strEditBox = strEditBox.Trim ();
					if (strEditBox != string.Empty)
					{
						Hotspot.SendChatMessage (strEditBox);
						strEditBox = string.Empty;
					}
					if ((iEditBoxState == ciEditBoxStateClosed) || (iEditBoxState == ciEditBoxStateOpen))
					{
						fButtonClickTime = Time.time;
					}
					if ((iEditBoxState == ciEditBoxStateClosed) || (iEditBoxState == ciEditBoxStateClosing))
					{
						iEditBoxState = ciEditBoxStateOpening;
					}
					else
					{
						iEditBoxState = ciEditBoxStateClosing;
					}
				}
			}
		}
		// Escape discards the draft and starts closing; the clock restarts only if the box was
		// fully open.
		if (Input.GetKeyUp (KeyCode.Escape))
		{
			strEditBox = string.Empty;					
			if (iEditBoxState == ciEditBoxStateOpen)
			{
				fButtonClickTime = Time.time;
			}
			iEditBoxState = ciEditBoxStateClosing;
		}
		// The button is clickable only while closed, using the rectangle stored by the last
		// render.
		if ((iEditBoxState == ciEditBoxStateClosed) && (opi.UpdateButton (rEditBoxClosed)))
		{
			fButtonClickTime = Time.time;
			iEditBoxState = ciEditBoxStateOpening;
			bNeedKeyboard = true;
		}

		if (fChatYTarget != -1)
		{
            // Each frame covers deltaTime × 3 of the remaining gap, about 5% at 60 fps, and the
            // move ends within 1 pixel.
            fChatY = Mathf.Lerp(fChatY, (float)fChatYTarget, Time.deltaTime*3.0f);
			if (Mathf.Abs (fChatY - fChatYTarget) < 1.0f)
			{
				fChatYTarget = -1;
			}
		}
		else if (fChatY > iLowerExtension)
		{
			fChatY = iLowerExtension;
		}
		else if (fChatY < ciChatYMin)
		{
			fChatY = ciChatYMin;
		}

		Rect rChatWindow = new Rect (0, fChatY, Screen.width, Screen.height);

		// Type 1 records whether the press landed in the panel; while that holds, type 2 drags the
		// top by the truncated fDY and type 3 ends the gesture and picks a target.
		if (opi.NewEvent && !FBRouter.bInFacebookDialog)
		{
			if (opi.iEventType == 1)
			{
				bEventStartedInChat = rChatWindow.Contains (opi.v2Current);
			}
			else if (bEventStartedInChat)
			{
				if (opi.iEventType == 2)
				{
					fChatY += (int)opi.fDY;
				}
				else if (opi.iEventType == 3)
				{
					bEventStartedInChat = false;
					// Releases under one second are judged by the sign of fDYStart: positive
					// lowers the panel, negative raises it, and zero leaves it where it was
					// dragged. Slower releases below mid-screen lower the panel; all others raise
					// it.
					if (opi.fEventDuration < 1.0f)
					{
						if (opi.fDYStart > 0)
						{
							fChatYTarget = iLowerExtension;
						}
						else if (opi.fDYStart < 0)
						{
                            fChatYTarget = ciChatYMin;
						}
					}
					else
					{
						if (opi.v2Current.y > (Screen.height / 2))
						{
							fChatYTarget = iLowerExtension;
						}
						else
						{
                            fChatYTarget = ciChatYMin;
						}
					}
                }
				// Panel events are consumed and stop camera rotation, so a chat drag does not also
				// turn the view.
				opi.ResetNewEventFlag ();
				if ((Hotspot.hotSunavi != null) && (Hotspot.hotSunavi.ourStalkingCam != null))
				{
					Hotspot.hotSunavi.ourStalkingCam.allowRotation = false;
				}
			}
		}
	}

	/// <summary>
	/// fDegree 1 is the button rectangle and 0 the open line; Closing runs 0 to 1 and Opening 1 to
	/// 0 over 0.15 s, so at 0.075 s either is halfway. Once the time is up, Closing settles to
	/// Closed and any other state to Open.
	/// </summary>
	private void DrawTransitionRect ()
	{
		float fSeconds = Time.time - fButtonClickTime;
		if (fSeconds < cfTransitionTime)
		{
			float fDegree = fSeconds / cfTransitionTime;
			if (iEditBoxState == ciEditBoxStateOpening)
			{
				fDegree = 1.0f - fDegree;
			}
			rEditBoxMoving.x = rEditBoxClosed.x * fDegree;
			rEditBoxMoving.y = (rEditBoxClosed.y - rEditBoxOpen.y) * fDegree + rEditBoxOpen.y; 
			rEditBoxMoving.width = ((rEditBoxOpen.width - rEditBoxClosed.width) * (1.0f - fDegree)) + rEditBoxClosed.width;
			rEditBoxMoving.height = ((rEditBoxOpen.height - rEditBoxClosed.height) * (1.0f - fDegree)) + rEditBoxClosed.height;

			GUI.DrawTexture (rEditBoxMoving, t2dChatInputButton);
		}
		else if (iEditBoxState == ciEditBoxStateClosing)
		{
			iEditBoxState = ciEditBoxStateClosed;
		}
		else
		{
			iEditBoxState = ciEditBoxStateOpen;
		}
	}

	public void RenderChatWindow (PointingInput opi)
	{
		if (t2dChatBar != null)
		{
			Rect rChatBar = new Rect (0, fChatY, Screen.width, t2dChatBar.height);
			GUI.DrawTexture (rChatBar, t2dChatBar);
			rChatBar.y += t2dChatBar.height;
			rChatBar.height = Screen.height - rChatBar.y;

			float fChatTextY = rChatBar.y;

			if (opi.NewEvent && (Hotspot.hotSunavi != null) && (Hotspot.hotSunavi.ourStalkingCam != null))
			{
				// Rotation is allowed only when the new event falls outside the text area.
				Hotspot.hotSunavi.ourStalkingCam.allowRotation = !opi.IsInside (rChatBar);
			}
			rEditBoxOpen.y = fChatTextY;

			if (bNeedKeyboard)
			{
				bNeedKeyboard = false;
			}

            // Added once per instance, and only while bHasChatted is false.
            if (!bHasChatted && !bHaveBeenNotifiedAboutChat)
            {
                bHaveBeenNotifiedAboutChat = true;
                AddSystemMessage("Click here or start typing to chat...");
            }

			if (iEditBoxState == ciEditBoxStateOpen)
			{
				// chat edit text
				rEditBoxOpen.y = fChatTextY;
				DrawChatItem (ref fChatTextY, -1, Hotspot.SurrealPlayerName, strEditBox, false);
			}

			if (bSimulation)
			{
				// One tick every 4 s; the int cast truncates toward zero, so tick 0 covers real
				// time between 1 and 9 s. Ticks with remainder 3 modulo 9 are system messages, and
				// each array is indexed modulo its own length: tick 15 pairs message 15 with
				// speaker 1.
				int iCurrentTime = (int)((Time.realtimeSinceStartup - 5) / 4);

				if ((iCurrentTime != iLastSimulationTime) && (iCurrentTime >= 0))
				{
					iLastSimulationTime = iCurrentTime;
					if ((iCurrentTime % 9) == 3)
					{
						AddSystemMessage (astrSimulatedChatMessages[iCurrentTime % astrSimulatedChatMessages.Length]);
					}
					else
					{
						AddChatMessage (astrSimulatedChatters[iCurrentTime % astrSimulatedChatters.Length], astrSimulatedChatMessages[iCurrentTime % astrSimulatedChatMessages.Length]);
					}
				}
			}
			
			// Walks the ring backwards from the slot before iChatItemPointer, wrapping by adding
			// 50. i starts at the total, so each message keeps its row number and stripe as newer
			// ones arrive; only the first row drawn gets the button.
			int iIndex = iChatItemPointer;
			int i = iChatMessagesTotal;
			bool bNeedButton = true;
			int iPointer = iChatItemCount;
			while ((--iPointer >= 0) && (fChatTextY < Screen.height))
			{
				if (--iIndex < 0)
				{
					iIndex += ciMaxChatItems;
				}
				DrawChatItem (ref fChatTextY, i--, astrChatters[iIndex], astrChatMessages[iIndex], bNeedButton);
				bNeedButton = false;
			}
			// Space left below the last row is filled with the first stripe texture.
			if (fChatTextY < Screen.height)
			{
				rChatBar.y = fChatTextY;
				rChatBar.height = Screen.height - fChatTextY;
				GUI.DrawTexture (rChatBar, t2dChatBG1);
			}

			if (iEditBoxState == ciEditBoxStateClosed)
			{
				GUI.DrawTexture (rEditBoxClosed, t2dChatInputButton);
			}
			else if (iEditBoxState != ciEditBoxStateOpen)
			{
				DrawTransitionRect ();
			}
		}
	}

	public bool IsOpen()
	{
		// Returns true when the panel top is within 1 pixel of ciChatYMin, the highest position the
		// clamps in ManageChatInput allow; the eased move toward it stops within 1 pixel.
		return (fChatY < ciChatYMin + 1.0f);
	}

	public int GetClosedHeight()
	{
		return ciThumbExtension;
	}
}

/*
 * Draws a pop-down icon menu in the top-right screen corner with Unity's immediate-mode GUI, so
 * RenderMenu must run inside OnGUI. OpenMenu loads an icon atlas and splits an option list into
 * rows at each -1. RenderMenu draws a corner button that toggles the menu and, while the menu is
 * not Closed, slides the rows down from the top with an overshoot and a settle. fVerticalPosition
 * eases toward fVerticalTarget and drives the states Closed, Opening, OpenRollback and Open, then
 * Closing back to Closed. ManageMenuInput must see each press so that the item buttons are
 * enabled, and a clicked item's atlas index goes to the callback passed to OpenMenu.
 */
using UnityEngine;

public class SurrealMenu
{
	/// <summary>
	/// Overshoot fraction: opening eases the position toward 1.05, then OpenRollback settles it
	/// back to 1.0.
	/// </summary>
	private const float fRollbackPct = 0.05f;
	private const float fScreenHeightMultiplier = 0.2f;
	private const float fFrameWidth = 84.0f;
	private const int iCornerFrameBorderWidth = 20;
	private const int iFrameBorderWidth = 6;
	private const float fIconWidth = 64.0f;
	/// <summary>
	/// Pixel size of one atlas cell; OpenMenu divides it by the atlas size, e.g. 64 / 256 = 0.25,
	/// which gives four icons per row.
	/// </summary>
	private const float fPixelWidth = 64;
	private const float fPixelHeight = 64;
	/// <summary>
	/// Static, so every instance shares it; OpenMenu sets it, CloseMenu clears it, and RenderMenu
	/// draws it left of the corner frame when it is non-empty.
	/// </summary>
	public static string MenuLabelString = string.Empty;
	//***CONSTANTS
	/// <summary>
	/// Atlas indices of the bowling menu icons; Invalid (-1) ends a row in an option array.
	/// </summary>
	public enum MenuIndex
	{
		Invalid = -1,
		StepAwayFromGame = 0,
		EndGame = 1,
		BowlingHighCameraView = 2,
		BowlingLowCameraView = 3,
		BowlingScoreboard = 4
	};
	private enum MenuState
	{
		Closed,
		Closing,
		Opening,
		OpenRollback,
		Open
	};
	/// <summary>
	/// Per-item animation states stored in aaiItemState; MoveItem only has a transition for
	/// Waiting.
	/// </summary>
	private const int ciItemStateAtRest=0;
	private const int ciItemStateWaiting=1;
	private const int ciItemStateOutbound=2;
	private const int ciItemStateRollback=3;
	private const int ciItemStateInbound=4;
	/// <summary>
	/// Set by ManageMenuInput from whether the press began inside rBounds; RenderMenu creates item
	/// buttons only while this is true.
	/// </summary>
	private bool bMenuOwnsTheClick=false;
	// State variables
	private int[] aiMenuItemsToShow = { 1, 2, 3, 4, 0, 5, 6, 7 };
	private int iMaxItemsAcross;
	private int iMaxItemsDown;
	private int iImagesPerRow = 1;
	
	/// <summary>
	/// Compared with each drawn atlas index to choose the highlighted frame; ChangeMenuState sets
	/// it to -1 on opening.
	/// </summary>
	private int iSelectedItem = 6;
	private GameObject goMenuFocus = null;
	private Texture2D t2dMenuCorner;
	private Texture2D t2dMenuAtlas;
	private Texture2D t2dFrameCorner;
	private Texture2D t2dFrameCornerSel;
	private Texture2D t2dFrameItem;
	private Texture2D t2dFrameItemSel;
	private MenuState menuState = MenuState.Closed;
	private const int iItemWidth = 128;
	private const float cfWaitingInterval = 0.05f;
	// Pre-calculated for speed
	private bool bInMotion = false;
	private float fAtlasDimensionX;
	private float fAtlasDimensionY;
	private Rect rAtlasCrop;
	/// <summary>
	/// Right-anchored hit rectangle covering the corner button and the drawn rows, rebuilt by each
	/// RenderMenu call.
	/// </summary>
	private Rect rBounds;
	/// <summary>
	/// Slide scale: 0 when closed, 1 when open, up to 1.05 while overshooting; row heights and item
	/// spread are multiplied by it.
	/// </summary>
	private float fVerticalPosition;
	private float fVerticalTarget;
	private Rect rIcon;
	private Rect rFrame;
	//***REFERENCE ARRAYS
	private int[] aiSubmenuStarts;
	private int[] aiSubmenuCount;
	//***ANIMATION TRACKING
	private float fMotionStartedTime;
	private float fMenuOpenTime;
	private int iMaxItemDistance;
	private Vector2[,] aav2Position;
	private Vector2[,] aav2Target;
	private int[,] aaiItemState;
	// Callback when an item is clicked on
	public delegate void Del(GameObject goMenuFocus, int iAtlasIndex);
	private Del delCallback;
	public SurrealMenu()
	{
		// The atlas dimensions are still zero here; OpenMenu fills in the crop size.
		rAtlasCrop = new Rect(0.0f, 0.0f, fAtlasDimensionX, fAtlasDimensionY);
		rBounds = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
		// Grid limits are fixed at construction at 128 px per item, e.g. 1080 px high gives 8
		// rows; a screen under 128 px high gives zero rows, so no items draw.
		iMaxItemsAcross = Screen.width / iItemWidth;
		iMaxItemsDown = Screen.height / iItemWidth;
		aiSubmenuStarts = new int[iMaxItemsDown];
		aiSubmenuCount = new int[iMaxItemsDown];
		aav2Position=new Vector2[iMaxItemsAcross, iMaxItemsDown];
		aav2Target=new Vector2[iMaxItemsAcross, iMaxItemsDown];
		aaiItemState=new int[iMaxItemsAcross, iMaxItemsDown];
		t2dFrameCorner = (Texture2D)Surreal.ResourcesLoad("bundle0/UI/Menu/SurrealMenuFrameCorner");
		t2dFrameCornerSel = (Texture2D)Surreal.ResourcesLoad("bundle0/UI/Menu/SurrealMenuFrameCornerSelected");
		t2dFrameItem = (Texture2D)Surreal.ResourcesLoad("bundle0/UI/Menu/SurrealMenuFrame");
		t2dFrameItemSel = (Texture2D)Surreal.ResourcesLoad("bundle0/UI/Menu/SurrealMenuFrameSelected");
		rIcon=new Rect(0f,0f,fIconWidth,fIconWidth);
		rFrame=new Rect(0f,0f,(float)iItemWidth,(float)iItemWidth);
		ResetMenu();
	}
	
	void Update()
	{
	}
	
	public void ResetMenu()
	{
		menuState = MenuState.Closed;
		bInMotion = false;
		rBounds.height = rBounds.width = rBounds.y = rBounds.x = 0.0f;
	}
	
	/// <summary>
	/// Opens from Closed or from mid-close, targeting 1.05 and clearing the highlight; otherwise
	/// closes. Either way it restarts the motion clock that MoveItem reads.
	/// </summary>
	void ChangeMenuState()
	{
		if(menuState == MenuState.Closed || menuState==MenuState.Closing)
		{
			Debug.Log("Opening menu");
			menuState = MenuState.Opening;
			fVerticalTarget = 1.0f+fRollbackPct;
			iSelectedItem = -1;
		}
		else
		{
			CloseMenu();
		}
		bInMotion = true;
		fMotionStartedTime = Time.time;
	}
	/// <summary>
	/// With the atlas null, RenderMenu draws nothing, and zeroed bounds make ManageMenuInput return
	/// false; menuState is left unchanged.
	/// </summary>
	public void HideMenu()
	{
		// This sets the texture to null, so nothing is drawn until a menu is opened again.
		t2dMenuAtlas = null;
		fVerticalTarget = fVerticalPosition = 0.0f;
		rBounds.height = rBounds.width = rBounds.y = rBounds.x = 0.0f;
	}
	/// <summary>
	/// Maps an atlas index to normalized texture coordinates, filling rows left to right from the
	/// top. Example: index 5 with 4 per row and cell 0.25 gives column 1, row 1, x 0.25, y = 1 - 2
	/// * 0.25 = 0.5. Width and height stay as OpenMenu set them.
	/// </summary>
	void CalculateAtlasRect(ref Rect rAtlasCrop, int iIndex, int iImagesPerRow, float fAtlasDimensionX, float fAtlasDimensionY)
	{
		int iAtlasLocX = iIndex % iImagesPerRow;
		int iAtlasLocY = iIndex / iImagesPerRow; // up to 1, starting from the bottom
		rAtlasCrop.x = (float)iAtlasLocX * fAtlasDimensionX;
		rAtlasCrop.y = 1.0f - ((float)(iAtlasLocY + 1) * fAtlasDimensionY);
	}
	/// <summary>
	/// Target 0 makes RenderMenu ease the rows back up; once within 0.01 of zero, RenderMenu calls
	/// ResetMenu.
	/// </summary>
	public void CloseMenu()
	{
		menuState = MenuState.Closing;
		fVerticalTarget = 0.0f;
		bInMotion = true;
		MenuLabelString = string.Empty;
		Debug.Log("Closing menu");
	}
	/// <summary>
	/// Loads the atlas by name under the bundle0 prefix, then hands off to the texture overload.
	/// </summary>
	public void OpenMenu(GameObject goFocus, Texture2D t2dCorner, string strAtlasName, int[] aiOptions, Del callback, string LabelName)
	{
		OpenMenu(goFocus, t2dCorner, (Texture2D)Surreal.ResourcesLoad("bundle0/"+strAtlasName), aiOptions, callback, LabelName);
	}

	public void OpenMenu(GameObject goFocus, Texture2D t2dCorner, Texture2D t2dAtlas, int[] aiOptions, Del callback, string LabelName)
	{
		MenuLabelString = LabelName;
		fMenuOpenTime = Time.time;
		// A focus object whose SurrealNavAgent has bIsAnNPC set gets "(NPC)" appended to its
		// label.
		SurrealNavAgent GetNPCFlag = goFocus.GetComponent<SurrealNavAgent>();

		if (GetNPCFlag != null) {

			if (GetNPCFlag.bIsAnNPC) { MenuLabelString = MenuLabelString + "(NPC)"; }
		}
		
		if (t2dAtlas==null)
		{
			Debug.Log("menu t2dAtlas is null :(");
		}
		// Reset atlas data
		fAtlasDimensionX = fPixelWidth / (float)t2dAtlas.width;
		fAtlasDimensionY = fPixelHeight / (float)t2dAtlas.height;
		// Truncates, e.g. a 200 px wide atlas gives 0.32, and 1 / 0.32 = 3.125 becomes 3 per row.
		iImagesPerRow = (int)(1.0f / fAtlasDimensionX);
		rAtlasCrop.x = rAtlasCrop.y = 0.0f;
		rAtlasCrop.width = fAtlasDimensionX;
		rAtlasCrop.height = fAtlasDimensionY;
		// Go about the business of setting up the new menu
		goMenuFocus = goFocus;
		delCallback = callback;
		t2dMenuCorner = t2dCorner;
		t2dMenuAtlas = t2dAtlas;
		aiMenuItemsToShow = aiOptions;
		int iMaxSubmenuVariable = 0;
		for(int count=0; count<aiSubmenuStarts.Length; count++)
			aiSubmenuStarts[count]=0;
		for(int count=0; count<aiSubmenuCount.Length; count++)
			aiSubmenuCount[count]=0;
		// Each -1 starts a new row and records its index; other entries count toward the current
		// row. {1,2,-1,3} gives row 0 with two icons and row 1, starting at index 2, with one.
		// Once the last row is reached, further -1 entries do not start rows.
		for(int count=0; count<aiMenuItemsToShow.Length && iMaxSubmenuVariable<iMaxItemsDown; count++)
		{
			if(aiMenuItemsToShow[count]==-1)
			{
				if(iMaxSubmenuVariable+1<iMaxItemsDown)
				{
					aiSubmenuStarts[++iMaxSubmenuVariable]=count;
					aiSubmenuCount[iMaxSubmenuVariable]=0;
				}
			}
			else
			{
				aiSubmenuCount[iMaxSubmenuVariable]++;
			}
		}
		iMaxItemDistance=0;
		for(int count=0; count<iMaxSubmenuVariable; count++)
		{
			int leftDistance = aiSubmenuCount[iMaxSubmenuVariable]+iMaxSubmenuVariable;
			if(leftDistance>iMaxItemDistance)
			{
				iMaxItemDistance=leftDistance;
			}
		}
		// The menu starts Closed, so only the corner button draws until it is pressed.
		ResetMenu();
	}
	/// <summary>
	/// Tests the press against the rBounds from the latest render; item buttons stay inactive
	/// unless this returned true for the current press.
	/// </summary>
	public bool ManageMenuInput(PointingInput opi)
	{
		// If you hit the corner button or one of the items, then our menu owns the click
		bMenuOwnsTheClick=rBounds.Contains(opi.v2Start);
		return bMenuOwnsTheClick;
	}
	
	/// <summary>
	/// A waiting item stays put until (iX + iY) * 0.05 s after fMotionStartedTime, e.g. (2,1) waits
	/// 0.15 s, then goes outbound toward (100,100). Every non-resting item eases toward its target,
	/// and indices past the array ends are ignored.
	/// </summary>
	void MoveItem(int iX, int iY, float fTimeMultiplier)
	{
		if(iX<aaiItemState.GetLength(0) && iY<aaiItemState.GetLength(1))
		{
			if(aaiItemState[iX,iY]!=ciItemStateAtRest)
			{
				switch(aaiItemState[iX,iY])
				{
				case ciItemStateWaiting:
					if(Time.time >= fMotionStartedTime+(iX+iY)*cfWaitingInterval)
					{
						aaiItemState[iX,iY]=ciItemStateOutbound;
						aav2Target[iX,iY].x = 100.0f;
						aav2Target[iX,iY].y = 100.0f;
					}
					break;
				}
				aav2Position[iX,iY].x=Mathf.Lerp(aav2Position[iX,iY].x, aav2Target[iX,iY].x, Time.deltaTime * fTimeMultiplier);
				aav2Position[iX,iY].y=Mathf.Lerp(aav2Position[iX,iY].y, aav2Target[iX,iY].y, Time.deltaTime * fTimeMultiplier);
			}
		}
	}
	
	/// <summary>
	/// Returns true on the frame an item is clicked, after the callback has run.
	/// </summary>
	public bool RenderMenu(PointingInput opi)
	{
		// This flag is returned to whatever calls this rendering function
		bool bValueUpdated=false;
		if(t2dMenuAtlas != null)
		{
			//Draw Menu Items
			float fOldWidth = rBounds.height = rBounds.width = 128;
			Rect rCornerFrame = new Rect();
			rCornerFrame.height = rCornerFrame.width = 64;
			if(menuState != MenuState.Closed)
			{
				// Update fVertical position if it's in motion
				if(bInMotion)
				{
					// Rollback like a rubberband
					float fLerpMultiplier = (menuState==MenuState.OpenRollback)?(16.0f):9.0f;
					// Lerp by deltaTime * 9 (16 while settling) approaches the target
					// exponentially; within 0.01 the state advances: Opening to OpenRollback with
					// target 1.0, OpenRollback to Open, Closing to Closed.
					fVerticalPosition = Mathf.Lerp(fVerticalPosition, fVerticalTarget, Time.deltaTime * fLerpMultiplier);
					if(Mathf.Abs(fVerticalPosition-fVerticalTarget)<0.01)
					{
						// Reached our target. 
						// Are we done opening?
						bInMotion=false;
						if(menuState==MenuState.Opening)
						{
							menuState = MenuState.OpenRollback;
							fVerticalTarget = 1.0f;
							bInMotion=true;
						}
						else if (menuState==MenuState.OpenRollback)
						{
							menuState=MenuState.Open;
						}
						else if(menuState==MenuState.Closing)
						{
							ResetMenu();
						}
					}
				}
				// During overshoot the frames and icons grow with the position; they return to
				// normal size after the rows are drawn.
				if(bInMotion && fVerticalPosition>1.0f)
				{
					float f = iItemWidth*fVerticalPosition;
					rFrame.height = rFrame.width = f;
					f = fIconWidth*fVerticalPosition;
					rIcon.height = rIcon.width = f;
				}
				for(int i=0; i<iMaxItemsDown; i++)
				{
					for(int j=0; j<aiSubmenuCount[i]; j++)
					{
						MoveItem(j,i,9.0f);
					}
				}
				// Cursor and frame
				float iAccumY=0.0f;
				int iMenuItemsToShow=0;
				for(int h=0; h<iMaxItemsDown; h++)
				{
					// Rows are 102.4 px apart (0.8 * 128) and slide with the position, so row h
					// sits at 102.4 * (h + 1) * fVerticalPosition.
					iAccumY+= (iItemWidth*0.8f);
					rFrame.y = (float)iAccumY * fVerticalPosition;
					rIcon.y=rFrame.y+iFrameBorderWidth;
					if(aiSubmenuCount[h]>0 && rFrame.y+rFrame.height>rBounds.height)
						rBounds.height=rFrame.y+rFrame.height;
					// Icons are 89.6 px apart; the offset starts at (count - 1) * 89.6 and drops
					// per item, so the first is leftmost and the last sits at Screen.width - 84.
					// Three items give offsets 179.2, 89.6 and 0.
					float iAccumulator=(float)(aiSubmenuCount[h]-1)*(float)iItemWidth*0.7f;
					if(iAccumulator*fVerticalPosition>rBounds.width)
						rBounds.width=iAccumulator*fVerticalPosition+fFrameWidth;
					for(int i=0; i<aiSubmenuCount[h]; i++)
					{
						rFrame.x = Screen.width - (float)fFrameWidth - (float)iAccumulator * fVerticalPosition;
						rIcon.x=rFrame.x+iFrameBorderWidth;
						// Walks the option list in step with the row counts; the increment after
						// each row skips that row's -1.
						int iImageToShow = aiMenuItemsToShow[iMenuItemsToShow++];
						CalculateAtlasRect(ref rAtlasCrop, iImageToShow, iImagesPerRow, fAtlasDimensionX, fAtlasDimensionY);
						GUI.DrawTextureWithTexCoords(rIcon, (Texture)t2dMenuAtlas, rAtlasCrop);
						// Highlighting matches by atlas index, so repeated indices all highlight.
						GUI.DrawTexture (rFrame, (Texture)((iSelectedItem == iImageToShow) ? t2dFrameItemSel : t2dFrameItem));
						if(bMenuOwnsTheClick)
						{
							// Clicks count while Open or Opening but not OpenRollback; the
							// empty-styled button is an invisible hit area over the icon.
							if(menuState== MenuState.Open || menuState == MenuState.Opening)
							{
								if(GUI.Button(rIcon, string.Empty, string.Empty))
								{
									bValueUpdated = true;
									iSelectedItem = iImageToShow;
									CloseMenu();
									opi.CancelEvent();
								}
							}
						}
						iAccumulator-=(float)iItemWidth * 0.7f;
					}
					iMenuItemsToShow++;
				}
			}
			if(bInMotion && fVerticalPosition>1.0f)
			{
				rFrame.height = rFrame.width = iItemWidth;
				rIcon.height = rIcon.width = fIconWidth;
			}
			rCornerFrame.height = rCornerFrame.width = 64;
			// The 64 px corner icon sits 6 px inside the frame's right column; without a corner
			// texture it uses atlas index 0.
			rCornerFrame.x = Screen.width - fFrameWidth + iFrameBorderWidth;
			rCornerFrame.y = 11;
			if(t2dMenuCorner != null)
				GUI.DrawTexture(rCornerFrame, (Texture)t2dMenuCorner);
			else
			{
				CalculateAtlasRect(ref rAtlasCrop, 0, iImagesPerRow, fAtlasDimensionX, fAtlasDimensionY);
				GUI.DrawTextureWithTexCoords(rCornerFrame, (Texture)t2dMenuAtlas, rAtlasCrop);
			}
			// Buttons following this one will have their frames "pop in" approximately behind the icons
			rCornerFrame.x -= iCornerFrameBorderWidth;
			rCornerFrame.y = 0.0f;
			rCornerFrame.height = rCornerFrame.width = 128;
			// Seconds since OpenMenu: the selected frame shows during 0–0.7, 1.2–1.9 and 2.4–3.1,
			// and the normal frame shows between and after.
			float fElapsedTime = (Time.time - fMenuOpenTime);
			// Probably better tied to an animation curve
			if(fElapsedTime<=0.7f)
				GUI.DrawTexture (rCornerFrame, (Texture)t2dFrameCornerSel);
			else if(fElapsedTime<=1.2f)
				GUI.DrawTexture (rCornerFrame, (Texture)t2dFrameCorner);
			else if(fElapsedTime<=1.9f)
				GUI.DrawTexture (rCornerFrame, (Texture)t2dFrameCornerSel);
			else if(fElapsedTime<=2.4f)
				GUI.DrawTexture (rCornerFrame, (Texture)t2dFrameCorner);
			else if(fElapsedTime<=3.1f)
				GUI.DrawTexture (rCornerFrame, (Texture)t2dFrameCornerSel);
			else
				GUI.DrawTexture (rCornerFrame, (Texture)t2dFrameCorner);
			
			Rect LabelRect = rCornerFrame;
			if (MenuLabelString != string.Empty) {
				GUIStyle myStyle;
				
				myStyle = new GUIStyle();
				myStyle.fontStyle = FontStyle.Bold;
				myStyle.normal.textColor = Color.green;
				GUIContent myContent;
				myContent = new GUIContent(MenuLabelString);
				float minWidth;
				float maxWidth;
				// The minimum width lets the label end at the frame's left edge.
				myStyle.CalcMinMaxWidth(myContent, out minWidth, out maxWidth);
				
				// Place where the text is drawn, to the left of the corner frame.
				LabelRect.x = LabelRect.x - minWidth;
				GUI.Label(LabelRect, MenuLabelString, myStyle);
			}
			if(opi.Button(rCornerFrame))
			{
				ChangeMenuState();
				opi.ResetNewEventFlag();
				opi.CancelEvent();
			}
			// Runs after the corner drawing, so the menu has already been told to close when the
			// callback fires.
			if(bValueUpdated && delCallback !=null)
			{
				delCallback(goMenuFocus, iSelectedItem);
			}
			// Anchors the bounds to the right screen edge at whatever width the rows reached.
			rBounds.x = Screen.width - rBounds.width;
			rBounds.y = 0.0f;
		}
		return bValueUpdated;
	}
	
	public bool IsOpen() 
	{
		// True for Opening, OpenRollback and Open.
		return ((menuState != MenuState.Closed) && (menuState != MenuState.Closing));
	}
	
	public bool IsInsideCornerButton(Vector2 point) 
	{
		// Tests all of rBounds, which includes the drawn rows while the menu is open.
		return rBounds.Contains(point);
	}
}

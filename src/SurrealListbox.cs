using UnityEngine;

// SurrealListbox

// Very similar to Dialog, but enforces a selection of a single option
// and notifies the client by calling a client-supplied delegate
// with an arbitrary string and the selected item number
public class SurrealListbox {
  public delegate void ListboxDelegate(string strKey, int iItemCount, int[] aiChoices);

  public enum ListBoxInit {
    None,
    First,
    All
  };

  private enum State {
    Closed,
    Opening,
    OpeningRollback,
    Open,
    ClosingRollback,
    Closing
  };

  // *** constants ***
  const float cfOpenInterval = 0.3f; // seconds to cycle from pop-up to over-expanded
  const float cfRollbackInterval = 0.1f; // seconds to cycle from over-expanded back to normal size
  const float cfRollbackPct = 0.10f; // how far to over-expand when opening
  const float cfScreenMaxPct = 0.85f; // how large is dialog (even before opening cycle) relative to screen?
  const int ciBackgroundEdgeX = 32;
  const int ciBackgroundEdgeY = 18;
  const float cfSliderbarWidth = 26;
  const int ciMaxLboxImgSize = 32;

  public const int ciReturnOK = 0;
  public const int ciReturnInUse = 1;
  public const int ciReturnFnNull = 2;
  public const int ciItemListNull = 3;
  public const int ciReturnUnspecifiedError = 999;

  // *** member variables ***
  ListboxDelegate fnNotify;
  string strTitle,
         strMessage,
         strKey;
  Texture2D t2d;
  int iImgSize, iImgLboxSize, iImgsPerLine = 1;
  float fImgOffset;
  Texture2D t2dDialogAtlas;
  Texture2D t2dListboxAtlas;
  string[] astrOptions;
  Rect[] arButtons;
  bool[] abButtonsEnabled;
  bool bMultiSelect;
  int iItemCount,
      iTopmostItem,
      iItemsVisible = 7,
      iSelectedCount,
      iSelectedItem;
  Rect rWindow,        // entire, partially transparent content area
       rTopItem,  // this is current LB item, others are rectangles of equal height directly below
       rSlider;
  bool[] abSelected;
  string[] astrItems;
  Color colorButton;

  // animation control
  State iState;
  float fStartPct,
        fTargetPct = 1 + cfRollbackPct,
        fCurrentPct,
        fWindowEventStartTime = Time.time;

  // dialog state
  GUIStyle ccStyleDialog;
  Rect rAtlasCrop;
  int iFullImageSize;
  float iButtonWidth,
        fButtonHeight,
        fMaxLabelHeight,
        fPct,
        fNextKeystrokeTime; // allows user to hold down delete key
  float[] afLabelWidths;

  // layout variables
  float fMargin,
        fDialogWidth,
        fDialogHeight,
        fTitleY,
        fMessageY,
        fImageY,
        fInnerDialogWidth,
        fImageOffset;

  /// <summary>
  /// Both atlases are loaded once at construction and reused by every Show.
  /// </summary>
  public SurrealListbox() {
    // could be called during loading screen
    // we can load here without Surreal.AtlasLoad due to atlas naming convention
    t2dDialogAtlas = (Texture2D)Surreal.ResourcesLoad("bundle0/UI/DialogsAtlas");
    t2dListboxAtlas = (Texture2D)Surreal.ResourcesLoad("bundle0/ui/ListboxAtlas");
  }

  /// <summary>
  /// This splits t2d into a grid of iImgsPerLine images per row. For example, a 256-pixel-wide
  /// atlas with 4 per line gives 64-pixel cells, a listbox icon capped at 32, and an item offset of
  /// 48. A texture no wider than the grid count is dropped as unusable.
  /// </summary>
  void DetermineAtlasParameters() {
    // determine atlas texture file coordinates
    if (t2d) {
      iImgsPerLine = Surreal.FindSquare(iItemCount);
      if (t2d.width <= iImgsPerLine) { // no atlas support, just a single image
        t2d = null;
      } else {
        // compute number of atlas images per row
        iImgSize = t2d.width / iImgsPerLine;
        // dialog image is scaled the same, but max limited
        iImgLboxSize = iImgSize;
        if (iImgLboxSize > ciMaxLboxImgSize)
          iImgLboxSize = ciMaxLboxImgSize;
        fImgOffset = iImgLboxSize * 1.5f;
      }
    }
  }
  /// <summary>
  /// Layout is computed once per Show at full scale, and rendering multiplies everything by
  /// fCurrentPct. Screen size is read here, so a resolution change needs a new Show.
  /// </summary>
  void DetermineLayout() {
    float fMaxScreenWidth = Screen.width * cfScreenMaxPct;
    float fMaxScreenHeight = Screen.height * cfScreenMaxPct;
    fMargin = Screen.width / 40f;
    DetermineAtlasParameters();
    fMaxLabelHeight = 0;
    afLabelWidths = null;
    fDialogWidth = 0;
    fDialogHeight = 0;
    fTitleY = 0;
    fMessageY = 0;
    fImageY = 0;
    fInnerDialogWidth = 0;
    fImageOffset = 0;
    iButtonWidth = t2dDialogAtlas.width / 4;
    fButtonHeight = iButtonWidth; // Surreal default 128 wide/64 high, assume square
    // determine button metadata, including any custom button option text
    afLabelWidths = new float[astrOptions.Length];
    arButtons = new Rect[astrOptions.Length];
    abButtonsEnabled = new bool[astrOptions.Length];
    for (int i = 0; i < astrOptions.Length; i++)
      abButtonsEnabled[i] = true;
    // allocate listbox
    ccStyleDialog = new GUIStyle();
    ccStyleDialog.font = Surreal.fontMain;
    ccStyleDialog.fontSize = 16;
    ccStyleDialog.wordWrap = true;
    ccStyleDialog.fontStyle = FontStyle.Bold;
    // determine listbox item metadata
    float fMaxItemWidth = 0, fMaxItemHeight = 0;
    for (int i = astrItems.Length - 1; i >= 0; i--) {
      GUIContent gc = new GUIContent(astrItems[i]);
      Vector2 vec = ccStyleDialog.CalcSize(gc);
      if (fMaxItemWidth < vec.x)
        fMaxItemWidth = vec.x;
      if (fMaxItemHeight < vec.y)
        fMaxItemHeight = vec.y;
    }
    // Doubling the measured text height gives each row vertical padding. An icon can raise it
    // further to fImgOffset.
    fMaxItemHeight *= 2; // margin
    // adjust metadata based on the selected top item image
    if (t2d) {
      fMaxItemWidth += fImgOffset;
      if (fMaxItemHeight < fImgOffset)
        fMaxItemHeight = fImgOffset;
    }
    int n = astrOptions.Length;
    // determine dialog button and width (and height per track)
    while (--n >= 0) {
      // determine generic GUIText properties
      GUIContent gc = new GUIContent(astrOptions[n]);
      Vector2 vec = ccStyleDialog.CalcSize(gc);
      afLabelWidths[n] = vec.x;
      fDialogWidth += vec.x + iButtonWidth;
      if (fMaxLabelHeight < vec.y)
        fMaxLabelHeight = vec.y;
    }
    // initialize height to reflect margins and button height
    fDialogWidth += fMargin * astrOptions.Length - 1;
    // dialog width should be at least as wide as the longest button
    if (fDialogWidth < fMaxItemWidth + t2dListboxAtlas.width)
      fDialogWidth = fMaxItemWidth + t2dListboxAtlas.width;
    fDialogWidth += (fMargin + ciBackgroundEdgeX) * 2;
    fDialogHeight = Screen.height * 0.66f;
    // The dialog is at least a quarter of the screen wide, however short its text.
    if (fDialogWidth < Screen.width / 4)
      fDialogWidth = Screen.width / 4;
    fInnerDialogWidth = fDialogWidth - ciBackgroundEdgeX * 2 - 2 * fMargin;
    // determine positioning and height for each item, starting with title and message
    float fTitleHeight = 0;
    if (strTitle != null) {
      GUIContent gc = new GUIContent(strTitle);
      fTitleHeight = ccStyleDialog.CalcHeight(gc, fInnerDialogWidth);
    }
    ccStyleDialog.fontStyle = FontStyle.Normal;
    float fImageHeight = 0;
    if (iFullImageSize > 0) {
      if (iFullImageSize + fMargin < fInnerDialogWidth / 2)
        fImageOffset = iFullImageSize + fMargin;
      fImageHeight = iFullImageSize;
    }
    float fMessageHeight = 0;
    if (strMessage != null) {
      GUIContent gc = new GUIContent(strMessage);
      fMessageHeight = ccStyleDialog.CalcHeight(gc, fInnerDialogWidth - fImageOffset);
    }
    // determine heights of all dialog elements
    fDialogHeight = ciBackgroundEdgeY + fMargin;
    fTitleY = fDialogHeight;
    if (fTitleHeight > 0)
      fDialogHeight += fTitleHeight + fMargin;
    fMessageY = fDialogHeight;
    if (fMessageHeight > 0) {
      fDialogHeight += fMessageHeight + fMargin;
    }
    // determine number of lb items to show at once
    iItemsVisible = (int)(Screen.height / (fMaxItemHeight * 2));
    if (iItemsVisible > iItemCount)
      iItemsVisible = iItemCount;
    // leftmost toplevel list item
    rTopItem = new Rect(ciBackgroundEdgeY + fMargin, fDialogHeight,
                        fMaxItemWidth,
                        fMaxItemHeight);
    // potential slider bar
    rSlider = new Rect(fDialogWidth - fMargin - t2dListboxAtlas.width, fDialogHeight,
                       t2dListboxAtlas.width, fMaxItemHeight * iItemsVisible);
    // still determining toplevel components
    // all list items are under rTopItem, and the scroll slider is to the right of the same
    fDialogHeight += fMaxItemHeight * iItemsVisible + fMargin;
    float fButtonY = fDialogHeight;
    // done with verticals; now determine buttons from right to left
    float fButtonX = fDialogWidth - ciBackgroundEdgeX;
    float fHeight = fButtonHeight + fMaxLabelHeight;
    n = astrOptions.Length;
    // Buttons are placed right to left from the inner right edge, so the last option (Cancel) sits
    // rightmost.
    while (--n >= 0) {
      arButtons[n].width = iButtonWidth + afLabelWidths[n];
      fButtonX -= arButtons[n].width + fMargin;
      arButtons[n].x = fButtonX;
      arButtons[n].y = fButtonY;
      arButtons[n].height = fHeight;
    }
    fDialogHeight += fHeight + fMargin + ciBackgroundEdgeY;
  }

  /// <summary>
  /// This drives the open/close animation. Opening grows from 0 to 1.1 in 0.3 s, then settles from
  /// 1.1 to 1 in 0.1 s. Closing grows from 1 to 1.1 in 0.1 s, then shrinks to 0 in 0.3 s. For
  /// example, 0.15 s into Opening gives fPct 0.5 and fCurrentPct 0 + 1.1 * 0.5 = 0.55.
  /// </summary>
  void ComputeWindowRect() {
    // fTargetPct determines size of window as it is opening
    if (iState != State.Open && iState != State.Closed) { // time-based opening/closing
      // if previously selected, it should close faster on cancel/rollback
      float fWindowEventInterval = cfOpenInterval;
      if (iState == State.ClosingRollback || iState == State.OpeningRollback)
        fWindowEventInterval = cfRollbackInterval;
      // determine "fractional completion" for animation calculation
      fPct = (Time.time - fWindowEventStartTime) / fWindowEventInterval;
    }
    // otherwise fPct is still 1 from last time
    // determine current bounding box of dialog box during opening/closing sequence
    if (fPct < 1) { // animating
      // Linear interpolation between the start and target scales. At the end of a phase the switch
      // below starts the next phase on the following call.
      fCurrentPct = fStartPct + (fTargetPct - fStartPct) * fPct;
    } else { // determine new state based on current
      switch (iState) {
        case State.Opening: // reached full-sized; begin rollback
          fWindowEventStartTime = Time.time;
          fStartPct = fTargetPct;
          fTargetPct = 1;
          iState = State.OpeningRollback;
          break;
        // Once Open, fPct stays at or above 1 and the switch matches nothing, so the scale stays
        // at 1 until a close cycle starts.
        case State.OpeningRollback: // rolled back to "normal size"
          fWindowEventStartTime = Time.time;
          iState = State.Open;
          fStartPct = fTargetPct = 1;
          break;
        case State.ClosingRollback: // begin true closing
          fWindowEventStartTime = Time.time;
          fStartPct = fTargetPct;
          fTargetPct = 0;
          iState = State.Closing;
          break;
        case State.Closing: // fully shrunk; now closed
          iState = State.Closed;
          break;
      }
    }
    // The window is kept centred while it scales, so it grows out of and shrinks into the middle
    // of the screen.
    rWindow.x = (Screen.width - fDialogWidth * fCurrentPct) / 2;
    rWindow.y = (Screen.height - fDialogHeight * fCurrentPct) / 2;
    rWindow.width = fDialogWidth * fCurrentPct;
    rWindow.height = fDialogHeight * fCurrentPct;
  }

  /// <summary>
  /// Closing starts with a short bounce to 110% before shrinking, mirroring the opening overshoot.
  /// </summary>
  void StartCloseCycle() {
    fWindowEventStartTime = Time.time;
    fStartPct = 1;
    fTargetPct = 1 + cfRollbackPct;
    iState = State.ClosingRollback;
  }

  public bool IsClosing() {
    return iState == State.Closed || iState == State.Closing || iState == State.ClosingRollback;
  }
  // Close can be prompted by notification from outside (e.g., screen rotation),
  // but only if it was for the same surrealdialog that is and opened it
  public bool Close(ListboxDelegate fnNotify) {
    bool bReturn = (fnNotify == this.fnNotify);
    if (bReturn)
      StartCloseCycle();
    return (bReturn);
  }

  /// <summary>
  /// Button rects are stored at full size and scaled by fCurrentPct here because the group itself
  /// is scaled during animation. The label is offset by half a button to sit beside the icon.
  /// </summary>
  void DrawListboxButton(int i, int iButtonBorders) {
    // determine atlas coordinates
    const int iButtonRow = 2;
    const int iButtonCol = 3;
    Surreal.ComputeAtlasRect(ref rAtlasCrop, 64 * iButtonCol, 64 * iButtonRow, 64, 64, t2dDialogAtlas);
    Rect rButtonRect = new Rect(
      arButtons[i].x * fCurrentPct,
      arButtons[i].y * fCurrentPct,
      arButtons[i].width * fCurrentPct,
      arButtons[i].height * fCurrentPct);
    if (Event.current.type == EventType.Repaint) {
      Graphics.DrawTexture(rButtonRect, t2dDialogAtlas, rAtlasCrop, iButtonBorders, iButtonBorders,
                           iButtonBorders, iButtonBorders,
                           Color.gray);
    }
    rButtonRect.x += (iButtonWidth / 2) * fCurrentPct;
    rButtonRect.y += (fButtonHeight / 2) * fCurrentPct;
    GUI.Label(rButtonRect, astrOptions[i], ccStyleDialog);
  }

  // will return false if it's not open at all
  public bool Render() {
    if (iState == State.Closed)
      return false;
    // determine whether buttons should be enabled
    if (bMultiSelect) {
      abButtonsEnabled[0] = (iSelectedCount < iItemCount);
      abButtonsEnabled[1] = (iSelectedCount > 0);
      abButtonsEnabled[2] = (iSelectedCount > 0);
    } else {
      abButtonsEnabled[0] = (iSelectedCount > 0);
    }
    ComputeWindowRect();
    GUI.BeginGroup(rWindow);
    const bool bRenderAsset = true;
    Rect rDest = new Rect(0, 0, rWindow.width, rWindow.height);
    // pixel edges of assets cant be divided by two,
    // so make neg edges always a little larger
    int iNegEdgeX = 64 - 1;
    if (rWindow.width / 2 < iNegEdgeX)
      iNegEdgeX = (int)(rWindow.width / 2);
    int iNegEdgeY = (64 >> 1) - 1;
    if (rWindow.width / 6 < iNegEdgeY)
      iNegEdgeY = (int)(rWindow.width / 6);
    // disabled buttons are drawn first, beneath the background
    int n = astrOptions.Length;
    while (--n >= 0) {
      // listbox buttons are only disabled when there is no option e.g. empty listbox or nothing selected
      // whereas dialog buttons are only enabled when there is some option to do
      // hence this reads oddly
      if (!abButtonsEnabled[n])
        DrawListboxButton(n, iNegEdgeY);
    }
    // draw back button after pushed light
    if (bRenderAsset) {
      Surreal.ComputeAtlasRect(ref rAtlasCrop, 0, 0, 128, 128, t2dDialogAtlas);
      if (Event.current.type == EventType.Repaint) {
        Graphics.DrawTexture(rDest, t2dDialogAtlas, rAtlasCrop, iNegEdgeX, iNegEdgeX, iNegEdgeX, iNegEdgeX);
      }
    }
    float fButtonX = (ciBackgroundEdgeX * 2 + afLabelWidths[0]) * fCurrentPct;
    float fButtonY = 64 * fCurrentPct;
    ccStyleDialog.fontSize = (int)(16 * fCurrentPct);
    Rect rRect = new Rect((ciBackgroundEdgeX + fMargin) * fCurrentPct, fMessageY * fCurrentPct,
                          fInnerDialogWidth * fCurrentPct, Screen.height);
    if (strTitle != null) {
      ccStyleDialog.fontStyle = FontStyle.Bold;
      ccStyleDialog.normal.textColor = Color.yellow;
      ccStyleDialog.fontStyle = FontStyle.Bold;
      rRect.y = fTitleY * fCurrentPct;
      GUI.Label(rRect, strTitle, ccStyleDialog);
    }
    // draw listbox; resist loop compaction for timing-related debug
    Rect rTopLineRect = new Rect(rTopItem);
    Rect rImageRect = new Rect(rTopItem);
    float fImgMargin;
    Color colorShadeDefault = new Color(0.0f, 0.5f, 0.0f);
    if (t2d) {
      fImgMargin = iImgLboxSize * 1.1f;
      float fHeight = iImgLboxSize;
      rImageRect.height = fHeight;
      rImageRect.width = fHeight;
      rTopLineRect.x += (fImgMargin);
      rTopLineRect.width -= (fImgMargin);
    }
    rTopLineRect.y += rTopLineRect.height / 4;
    // ix = i + iTopmostItem indexes astrItems and abSelected, so iTopmostItem + iItemsVisible must
    // never exceed iItemCount. The key handlers clamp to that bound.
    for (int i = 0, ix = 0; i < iItemsVisible; i++) {
      ix = i + iTopmostItem;
      // do image first, if any
      if (t2d) {
        // The atlas is read row-major: with 4 images per line, item 6 is at row 1, column 2.
        int iRow = (ix) / iImgsPerLine;
        int iCol = (ix) % iImgsPerLine;
        Surreal.ComputeAtlasRect(ref rAtlasCrop, iCol * iImgSize, iRow * iImgSize,
                                 iImgSize, iImgSize, t2d);
        if (Event.current.type == EventType.Repaint) {
          Graphics.DrawTexture(rImageRect, t2d, rAtlasCrop, 0, 0, 0, 0);
        }
      }
      ccStyleDialog.normal.textColor = (abSelected[ix] ? Color.green : Color.gray);
      GUI.Label(rTopLineRect, astrItems[ix], ccStyleDialog);
      rTopLineRect.y += rTopLineRect.height;
      rImageRect.y += rTopLineRect.height;
    }
    // draw slider only when not all items fit
    if (iItemsVisible != iItemCount) {
      Rect rSliderbar = new Rect(fDialogWidth - fMargin - t2dListboxAtlas.width + (t2dListboxAtlas.width - cfSliderbarWidth) / 2,
                                 rTopItem.y,
                                 cfSliderbarWidth, rTopItem.height * iItemsVisible);
      Surreal.ComputeAtlasRect(ref rAtlasCrop, 0, 0, cfSliderbarWidth, 64, t2dListboxAtlas);
      if (Event.current.type == EventType.Repaint) {
        Graphics.DrawTexture(rSliderbar, t2dListboxAtlas, rAtlasCrop, 0, 0, 0, 0);
      }
      // determine bar size based on current zoom and top line
      float fBarZoom = (float)iItemsVisible / (float)(iItemCount - (iItemsVisible - 1));
      float fBarTopLine = (float)iTopmostItem / (float)(iItemCount - (iItemsVisible - 1));
      rSliderbar.x -= 6;
      rSliderbar.width = t2dListboxAtlas.width - cfSliderbarWidth;
      rSliderbar.y += -28 + fBarTopLine * rTopItem.height * iItemsVisible;
      rSliderbar.height *= fBarZoom;
      Surreal.ComputeAtlasRect(ref rAtlasCrop, cfSliderbarWidth, 0, rSliderbar.width, 64, t2dListboxAtlas);
      if (Event.current.type == EventType.Repaint) {
        Graphics.DrawTexture(rSliderbar, t2dListboxAtlas, rAtlasCrop, 0, 0, 0, 0);
      }
    }
    ccStyleDialog.normal.textColor = Color.white;
    ccStyleDialog.fontStyle = FontStyle.Normal;
    rRect.y = fMessageY * fCurrentPct;
    GUI.Label(rRect, strMessage, ccStyleDialog);
    ccStyleDialog.fontStyle = FontStyle.Bold;
    ccStyleDialog.normal.textColor = Color.black;
    // base button on back button so texture draws under push light
    n = astrOptions.Length;
    while (--n >= 0) {
      if (abButtonsEnabled[n])
        DrawListboxButton(n, iNegEdgeY);
    }
    // after all items are drawn, draw back decal if there is one
    if (!bRenderAsset) {
      Surreal.ComputeAtlasRect(ref rAtlasCrop, 0, 0, t2dDialogAtlas.width / 2, t2dDialogAtlas.height / 2, t2dDialogAtlas);
      if (Event.current.type == EventType.Repaint) {
        Graphics.DrawTexture(rDest, t2dDialogAtlas, rAtlasCrop, iNegEdgeX, iNegEdgeX, iNegEdgeX, iNegEdgeX);
      }
    }
    GUI.EndGroup();
    return (iState == State.Closed);
  }

  public bool ManageInput(PointingInput opi) {
    bool bNeworientationChange = false;
    if (!IsClosing()) {
      // it is not closing even without consulting the button recs
      // first compute listbox item hits, including iTopmostItem offset
      Rect rListRect = new Rect(rTopItem);
      for (int i = 0; i < iItemsVisible; i++) {
        if (opi.Button(rWindow, rListRect)) {
          if (bMultiSelect) {
            int ix = i + iTopmostItem;
            // The count is adjusted before the flag flips so it keeps matching the number of true
            // entries.
            iSelectedCount += (abSelected[ix] ? -1 : 1);
            abSelected[ix] = !abSelected[ix];
          } else {
            abSelected[iSelectedItem] = false; // unselect prior
            iSelectedItem = i + iTopmostItem;
            abSelected[iSelectedItem] = true;
            iSelectedCount = 1;
          }
        }
        rListRect.y += rListRect.height;
      }
      // slider dragging is a bit complex because it's an offset into underlying list
      if (opi.StartedAndIsStillInside(rSlider, rWindow)) {
        // compute current slider position in Y, which determines iTopmostItem
        float fMouseY = opi.v2Current.y - rWindow.y - rSlider.y;
        // This maps the pointer's fraction of the track onto the same range as the bar. With 20
        // items and 7 visible, a pointer halfway down gives 0.5 * 14 = 7.
        iTopmostItem = (int)((fMouseY / rSlider.height) * (iItemCount - (iItemsVisible - 1)));
        // that should be it, draw calls with visible items at current location
      }
      // Holding a key repeats it: page keys every 0.5 s and arrow keys every 0.1 s.
      if (Time.time > fNextKeystrokeTime) {
        // now scan keyboard for up down (tab, shift-tab, pg-up, pg-dn go here too)
        if (Input.GetKey(KeyCode.PageDown)) {
          Debug.Log("iTopmostItem was " + iTopmostItem + " of " + iTopmostItem);
          iTopmostItem += iItemsVisible - 1;
          if (iTopmostItem > astrItems.Length - iItemsVisible)
            iTopmostItem = astrItems.Length - iItemsVisible;
          Debug.Log("iTopmostItem is " + iTopmostItem + " of " + astrItems.Length);
          fNextKeystrokeTime = Time.time + 0.5f;
        } else if (Input.GetKey(KeyCode.PageUp)) {
          Debug.Log("iTopmostItem was " + iTopmostItem + " of " + iTopmostItem);
          iTopmostItem -= iItemsVisible - 1;
          if (iTopmostItem < 0)
            iTopmostItem = 0;
          Debug.Log("iTopmostItem is " + iTopmostItem + " of " + astrItems.Length);
          fNextKeystrokeTime = Time.time + 0.5f;
        } else if (Input.GetKey(KeyCode.DownArrow)) {
          Debug.Log("iTopmostItem was " + iTopmostItem + " of " + iTopmostItem);
          iTopmostItem++;
          if (iTopmostItem > astrItems.Length - iItemsVisible)
            iTopmostItem = astrItems.Length - iItemsVisible;
          Debug.Log("iTopmostItem is " + iTopmostItem + " of " + astrItems.Length);
          fNextKeystrokeTime = Time.time + 0.1f;
        } else if (Input.GetKey(KeyCode.UpArrow)) {
          Debug.Log("iTopmostItem was " + iTopmostItem + " of " + iTopmostItem);
          iTopmostItem--;
          if (iTopmostItem < 0)
            iTopmostItem = 0;
          Debug.Log("iTopmostItem is " + iTopmostItem + " of " + astrItems.Length);
          fNextKeystrokeTime = Time.time + 0.1f;
        }
      }
      // because of "until reetrant" approach, checking for positive cursor click
      // near edge of dialog towards outside causes escaping the dialog
      int n = astrOptions.Length;
      while (--n >= 0) {
        if (abButtonsEnabled[n] && opi.Button(rWindow, arButtons[n])) {
          // four options means could be "All MultiSelect" or "Nones" as well as OK/Cancel
          if (astrOptions.Length == 4 && n <= 1) {
            bool bAllButNone = (n == 0);
            iSelectedCount = bAllButNone ? iItemCount : 0;
            for (int i = 0; i < iItemCount; i++)
              abSelected[i] = bAllButNone;
          } else {
            // This folds multi-select OK (2) and Cancel (3) onto 0 and 1, which match the
            // single-select layout.
            n &= 1; // strip off extra buttons for multiselect compatibility
            int[] aiChoices = null;
            int iChoices = 0;
            // The caller gets null choices on Cancel or when nothing is selected. Otherwise it
            // gets the selected indices in ascending order.
            if (n == 0 && iSelectedCount > 0) {
              aiChoices = new int[iSelectedCount];
              if (!bMultiSelect) {
                aiChoices[0] = iSelectedItem;
              } else {
                for (int i = 0; i < iItemCount; i++)
                  if (iChoices < iSelectedCount)
                    if (abSelected[i])
                      aiChoices[iChoices++] = i;
              }
            }
            fnNotify(strKey, iItemCount, aiChoices);
          }
        }
      }
    } // closed good
    return bNeworientationChange;
  }

  /// <summary>
  /// Escape notifies the caller with no choices when a Cancel or Ignore option exists. The box is
  /// not closed here, so closing is left to the caller through Close.
  /// </summary>
  public void ManageEscape() {
    int i = astrOptions.Length;
    while (--i >= 0) {
      if (astrOptions[i] == "Cancel" || astrOptions[i] == "Ignore") {
        fnNotify(strKey, iItemCount, null);
      }
    }
  }
  
  // this allows SurrealDialog to properly distribute "after opening" interface if a surrealdialog is already up
  // if the user clicks, for example, versus a set of degree options beneath the button
  public int Show(ListboxDelegate fnNotify, string strTitle, string strMessage, string strKey, Texture2D t2d,
      string[] astrItems, bool bMultiSelect, ListBoxInit lbInit) {
    int iReturn = ciReturnUnspecifiedError;
    // A new Show is accepted only while the box is closed or already closing. This lets a caller
    // reopen the box during its closing animation, and the state and layout are fully rebuilt
    // below.
    if (!this.IsClosing()) {
      // initialize as not up
      iReturn = ciReturnInUse;
    } else if (fnNotify == null) {
      iReturn = ciReturnFnNull;
    } else if (astrItems == null) {
      iReturn = ciItemListNull;
    } else {
      // reinitialize variables for potentially different number of buttons, message lengths, etc.
      iImgsPerLine = 1;
      iImgSize = 0;
      iImgLboxSize = 0;
      fImgOffset = 0;
      arButtons = null;
      iFullImageSize = 0;
      iButtonWidth = 0;
      fButtonHeight = 0;
      fNextKeystrokeTime = 0;
      iItemCount = 0;
      iTopmostItem = 0;
      iItemsVisible = 7;
      iSelectedCount = 0;
      iSelectedItem = 0;
      fStartPct = 0;
      fCurrentPct = 0;
      fTargetPct = 1 + cfRollbackPct;
      fWindowEventStartTime = Time.time;
      iState = State.Opening;
      this.strTitle = strTitle;
      this.strMessage = strMessage;
      this.strKey = strKey;
      this.t2d = t2d;
      this.fnNotify = fnNotify;
      this.astrItems = astrItems;
      // programmatic statics
      if (bMultiSelect) {
        // Options are fixed by mode: multi-select gets All/None/OK/Cancel and single-select gets
        // OK/Cancel. Render, ManageInput and DetermineLayout index these positions directly, so
        // reordering them changes which button does what.
        astrOptions = "All;None;OK;Cancel".Split(';');
      } else {
        astrOptions = "OK;Cancel".Split(';');
      }
      this.bMultiSelect = bMultiSelect;
      iTopmostItem = 0;
      iItemCount = astrItems.Length;
      abSelected = new bool[iItemCount];
      for (int i = 0; i < iItemCount; i++) {
        abSelected[i] = false;
      }
      // The ListBoxInit choice seeds both abSelected and iSelectedCount, and the two must agree.
      // The button enable rules and the size of the choice array rely on the count. An empty list
      // has no first item, so it takes the last branch, which selects all none of them.
      if (lbInit == ListBoxInit.None) {
        iSelectedCount = 0;
      } else if (lbInit == ListBoxInit.First && iItemCount > 0) {
        iSelectedCount = 1;
        abSelected[0] = true;
      } else {
        iSelectedCount = iItemCount;
        for (int i = 0; i < iItemCount; i++) {
          abSelected[i] = true;
        }
      }
      // This must run after astrOptions, astrItems and t2d are assigned, because it sizes the
      // button arrays from astrOptions and measures every item string.
      DetermineLayout();
      fNextKeystrokeTime = Time.time;
      iReturn = ciReturnOK;
    }
    return (iReturn);
  }

} // class SurrealListbox

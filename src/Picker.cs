/*
 * Draws a horizontal, scrolling carousel picker with Unity's immediate-mode GUI and handles its
 * input. Each RenderPicker call lays out a row of slots, scales each item by its distance from the
 * middle, and draws the arrows, items, overlay icons and selection highlight. It also turns drags,
 * arrow holds and clicks into motion. Scrolling is kept as a pixel offset that eases toward a
 * target, overshoots by a tenth of a segment, then settles back; each whole segment the offset
 * passes is folded into iCurrentItem, the item in the centre slot. The Add methods and
 * SetCurrentItem set up state that the three RenderPicker overloads read, and these differ only in
 * where item images come from.
 */
using UnityEngine;

public class Picker
{
    /// <summary>
    /// Overshoot past each stop, as a fraction of one segment: with 100-pixel segments the picker
    /// runs 10 pixels past the stop and then eases back.
    /// </summary>
    static float	fRollbackPct = 0.1f;

    /// <summary>
    /// These index the at2dButtons array passed to RenderPicker: 0 and 1 are the arrow textures, 2
    /// the selection highlight, 3 the none slot, 4 a white swatch that is tinted with a colour, and
    /// 5 and 6 optional layers drawn over the tinted swatch when their entries are not null.
    /// </summary>
    public	const int	ciLeftButton = 0;
    public	const	int	ciRightButton = 1;
    public	const	int	ciSelectedButton = 2;
    public	const	int	ciNoneButton = 3;
    public	const	int	ciWhiteButton = 4;
    public	const	int	ciColorTransparencyButton = 5;
    public	const	int	ciColorSelectedButton = 6;
    public	const	int	ciTotalButtons = 7;

	/// <summary>
	/// The per-slot arrays are sized to this cap, so every render clamps iItemsToDraw to it.
	/// </summary>
	public	const		int	ciMaxItemsToDraw = 21;
    /// <summary>
    /// Item index shown in the centre slot (offset 0); after construction it changes only when the
    /// end of a render folds whole segments of scroll offset into it.
    /// </summary>
    int					iCurrentItem;
    /// <summary>
    /// Holds a SetCurrentItem request made before any render has measured fSegment; the next render
    /// applies a pending request greater than zero.
    /// </summary>
    int					iNextCurrentItem;
    /// <summary>
    /// +1 or -1 while moving toward the overshoot target, reset to 0 once the rollback phase
    /// starts.
    /// </summary>
    int					iPickerDirection;
	/// <summary>
	/// Stays 0 until the first render, which is how SetCurrentItem tells that no layout exists yet.
	/// </summary>
	int					iItemsToDraw;
	/// <summary>
	/// 0 or 1; when 1, item index 0 is drawn with the none button.
	/// </summary>
	int					iNones;
    int                 iColorIndexOffset;
	/// <summary>
	/// aiMask maps an atlas ordinal to a tile index (the positions of the mask's set bits) and is
	/// consulted only while iMaskCount is above zero.
	/// </summary>
	int					iMaskCount;
	int[]				aiMask;
	/// <summary>
	/// Motion runs in two phases: first toward a target that includes the overshoot, then, with
	/// bPickerInRollback set, back to the whole-segment stop.
	/// </summary>
	bool				bPickerInMotion;
	bool				bPickerInRollback;
	/// <summary>
	/// Pixel offsets of the row; a positive offset moves every item right, and folding it lowers
	/// iCurrentItem.
	/// </summary>
	float				fPickerTarget;
	float				fPickerPosition;
	/// <summary>
	/// fSegment is the width of one slot (picker width / iItemsToDraw) and fRollback is 10% of it;
	/// both are recomputed on every render.
	/// </summary>
	float				fSegment;
	float				fRollback;
	/// <summary>
	/// Per draw slot, the drawing loop fills the item rect, its offset from centre and its wrapped
	/// item index, and the click loop reads them afterwards.
	/// </summary>
	Rect[]				arButtons;
    int[]				aiJValues;
    int[]				aiLValues;
	Color[]     		aColors;
	int					iColorCount;
	string				strName = string.Empty;

    /// <summary>
    /// aiOverlays holds one bit-flag word per item index; each set bit selects a column of
    /// t2dOverlays drawn over that item.
    /// </summary>
    Texture2D t2dOverlays;
    int[] aiOverlays;

// -------------------------------------------------------------------------
//  Public methods

    public Picker (int iInitialItem)
    {
        // The starting centre item is stored directly; the arrays are sized for the largest
        // possible slot count.
        iCurrentItem = iInitialItem;
        arButtons = new Rect[ciMaxItemsToDraw];
        aiJValues = new int[ciMaxItemsToDraw];
        aiLValues = new int[ciMaxItemsToDraw];
    }
    
    public Picker (int iInitialItem, string strName)
    {
        // Same setup as the single-argument constructor, plus the stored name.
        iCurrentItem = iInitialItem;
        arButtons = new Rect[ciMaxItemsToDraw];
        aiJValues = new int[ciMaxItemsToDraw];
        aiLValues = new int[ciMaxItemsToDraw];
        this.strName = strName;
    }

	public void Dump()
	{
	}

	public void AddNoneOption()
	{
		// The check for a transparent first colour also runs in AddColorArray, so
		// iColorIndexOffset is set whichever of the two is called first.
		iNones = 1;
		if (iNones > 0 && iColorCount > 0 && aColors[0].a == 0f)
		{
			iColorIndexOffset = 1;
		}
	}

    public void AddOverlays(int[] aiOverlays, Texture2D t2dOverlays)
    {
        // Overlay flags are looked up by wrapped item index, so entry k applies to item k of the
        // picker, counting the none and colour slots.
        this.aiOverlays = aiOverlays;
        this.t2dOverlays = t2dOverlays;
    }

    public void AddColorArray(Color[] aColorArray)
    {
        AddColorArray(aColorArray,aColorArray.Length);
    }

    /// <summary>
    /// A null array leaves any earlier colours in place; iCount can be smaller than the array to
    /// show only its first entries.
    /// </summary>
    public void AddColorArray(Color[] aColorArray, int iCount)
    {
        if (aColorArray != null)
        {
            aColors = aColorArray;
            iColorCount = iCount;
        }
//	if the first color is transparent, then use the COLOR_NONE_BUTTON instead
		if (iNones > 0 && iColorCount > 0 && aColors[0].a == 0f)
		{
			iColorIndexOffset = 1;
		}
    }

    public void AddMask(ulong ulMask)
    {
		// Two passes: the first counts set bits and the second records their positions in
		// ascending order. Example: mask 0x2C (bits 2, 3, 5) gives iMaskCount 3 and aiMask
		// {2,3,5}, so atlas ordinal 1 draws tile 3. A zero mask sets the count to 0 and rendering
		// then ignores aiMask.
		iMaskCount = 0;
		if (ulMask != 0L)
		{
		ulong	ulTmpMask = ulMask;
		ulong	ulJustOne = 1L;

			do
			{
				if ((ulTmpMask & ulJustOne) == ulJustOne)
				{
					iMaskCount++;
					// Clearing each found bit from the copy ends the loop right after the highest
					// set bit.
					ulTmpMask &= ~ulJustOne;
				}
				ulJustOne <<= 1;
			}
			while (ulTmpMask != 0L);
			if (iMaskCount > 0)
			{
			int		iMaxIndex = 0;
			int		iIndex;

				aiMask = new int[iMaskCount];
				iIndex = 0;
				ulJustOne = 1;
				do
				{
					if ((ulMask & ulJustOne) == ulJustOne)
					{
						// iMaxIndex tracks the bit position; clearing bits from the parameter ends
						// this loop at the same highest bit.
						aiMask[iIndex++] = iMaxIndex;
						ulMask &= ~ulJustOne;
					}
					ulJustOne <<= 1;
					iMaxIndex++;
				}
				while (ulMask != 0L);
			}
		}
    }

	public void SetCurrentItem(int iNewCurrentItem)
	{
		// Before the first render there is no segment width, so the request is parked for
		// RenderPicker to replay.
		if (iItemsToDraw == 0)
		{
			iNextCurrentItem = iNewCurrentItem;
		}
		else
		{
			// Motion starts from offset 0. Example: current 5, new 2 gives iDX 3, direction +1 and
			// a target of 3.1 segments. As the offset passes each segment the render folds it away
			// (5→4→3→2), leaving 0.1 segment of overshoot for the rollback. Unity's Mathf.Sign
			// returns 1 for 0, so reselecting the current item only makes a rollback-sized bounce.
			bPickerInMotion = true;
			bPickerInRollback = false;
			fPickerPosition = 0f;
		int	iDX = iCurrentItem - iNewCurrentItem;
			iPickerDirection = (int)Mathf.Sign(iDX);
			fPickerTarget = iDX*fSegment + fRollback*iPickerDirection;
		}
	}
	void StartMotion(int iDir, float fDistance)
	{
		// The target is measured from the current offset, cut toward zero to a whole number of
		// segments (float % keeps the dividend's sign), then given the overshoot. Example with a
		// 100-pixel segment and position 20: dir +1, distance 150 gives 170 → 100 → 110; dir -1
		// gives -130 → -100 → -110.
		bPickerInMotion = true;
		bPickerInRollback = false;
		iPickerDirection = iDir;
		fPickerTarget = fPickerPosition + fDistance*iDir;
		fPickerTarget -= (fPickerTarget % fSegment);
		fPickerTarget += fRollback*iDir;
	}
	
	float ComputeItemSize(float fStart, float fWidth)
	{
	// The linear factor is 1.33 at the picker's middle and 0.665 at either edge; squaring makes
	// the falloff steeper, about 1.77 at the centre and 0.44 at the edges.
	float	fSize = (1f - Mathf.Abs(fStart - fWidth*0.5f)/fWidth)*1.33f;
	
		return fSize*fSize;
	}

    /// <summary>
    /// Items run as the none slot (index 0, if enabled), then the colours, then atlas tiles
    /// starting at iItemOffset, wrapping at iMaxItems. The method returns true when an item was
    /// clicked during this call, writes that item's index to iSelectedItem, and consumes the
    /// pointer event when it began inside r. It also toggles camera rotation depending on where a
    /// new pointer event starts.
    /// </summary>
    public bool RenderPicker(Rect r, Texture2D t2dAtlas, float fPixelWidth, float fPixelHeight, int iItemOffset, int iMaxItems,
                             Object[] at2dButtons, ref int iSelectedItem, PointingInput opi)
    {
    bool	bReturn = false;
    bool    bNoneOption = (iNones > 0);
    bool	bStartedInsideMyRect = false;
        
		if (bNoneOption)
		{
			// With colours absent, slot 0 is added and this decrement cancels it, so item 1 maps
			// to atlas ordinal iItemOffset. With colours present, slot 0 takes the place of colour
			// 0 instead of adding a slot.
			iItemOffset--;
			if (aColors == null)
			{
				iMaxItems++;
			}
		}
        float	fPickerWidth = r.width;
//	add to count at the end coz we don't want to count them for the indexing 'coz #0 is always blank item
		if (aColors != null)
		{
			iMaxItems += iColorCount;
		}

        // Examples: a 400x100 rect gives (int)8 + 1 = 9 slots; a 60x100 rect gives (int)1.2 + 1 =
        // 2.
        if (iMaxItems == 1)
        {
            iItemsToDraw = 1;
        }
        else
        {
//	jump from one item to 3; then resize to make them 2. Compute as if there are 3
			iItemsToDraw = (int)((r.width/r.height)*2) + 1;
		}
		if (iItemsToDraw > ciMaxItemsToDraw)
		{
			iItemsToDraw = ciMaxItemsToDraw;
		}
        Rect	rItem = new Rect();
		
        // Example: 400 / 9 ≈ 44.4 pixels per slot and about 4.4 pixels of overshoot.
        fSegment = fPickerWidth/iItemsToDraw;
        fRollback = fRollbackPct*fSegment;

//	allow time to compute the size of the rect before applying changing the drawing position of the items
		if (iNextCurrentItem > 0 && iItemsToDraw > 0)
		{
			SetCurrentItem(iNextCurrentItem);
			iNextCurrentItem = 0;
		}

//	only the left and right 12% of the menu are allowed to be hidden by the buttons
        float	fEdgeSpan = fPickerWidth*0.12f;
        float	fMinBoundary = fEdgeSpan;
        float	fMaxBoundary = fPickerWidth - fEdgeSpan;
        float	fDeltaTU = 0;
        float	fDeltaTV = 0;
        int		iPickerSpan = 1;

        // iPickerSpan is the number of tiles per atlas row: a 512-pixel atlas with 64-pixel tiles
        // gives 8. Without an atlas or tile width the span stays 1 and the texture rect is
        // zero-sized.
        if (t2dAtlas != null && fPixelWidth != 0)
        {
            fDeltaTU = fPixelWidth/t2dAtlas.width;
            fDeltaTV = fPixelHeight/t2dAtlas.height;
            iPickerSpan = (int)(1/fDeltaTU);
        }
        Rect	rTexCoords = new Rect(0,0,fDeltaTU,fDeltaTV);

        if (opi.NewEvent)
        {
            // A press inside r claims the event, freezes the camera's rotation and turns the drag
            // distance into motion; a new event that starts elsewhere turns rotation back on.
            if (opi.StartedInside(r))
            {
                bStartedInsideMyRect = true;
				if (Hotspot.hotSunavi != null && Hotspot.hotSunavi.ourStalkingCam != null)
				{
                    Hotspot.hotSunavi.ourStalkingCam.allowRotation = false;
                }
				if (opi.fDXStart != 0)
				{
					// StartMotion snaps the drag distance, so a 130-pixel drag with 100-pixel
					// segments moves one item plus overshoot.
					StartMotion((int)Mathf.Sign(opi.fDXStart),Mathf.Abs(opi.fDXStart));
				}
            }
            else
            {
                if (Hotspot.hotSunavi != null && Hotspot.hotSunavi.ourStalkingCam != null)
                {
                    Hotspot.hotSunavi.ourStalkingCam.allowRotation = true;
                }
            }
        }

        if (iItemsToDraw > 1)
        {
			// The arrows are squares of side min(12% of width, height), centred vertically at each
			// end. While one is held, every call restarts motion 1.5 segments ahead, which snaps
			// to one segment plus overshoot. The left arrow drives the offset negative, which
			// folding turns into higher iCurrentItem values; the right arrow lowers them.
			float	fControlSize = Mathf.Min(fEdgeSpan,r.height);
			Rect	rControlRect = new Rect(r.x,r.y + (r.height - fControlSize)*0.5f,fControlSize,fControlSize);
        
			GUI.DrawTexture(rControlRect,(Texture2D)at2dButtons[0]);
			if (opi.RepeatButton(rControlRect))
			{
				StartMotion(-1,(fSegment*1.5f));
			}
			rControlRect.x = r.x + (fPickerWidth - fControlSize);
			GUI.DrawTexture(rControlRect,(Texture2D)at2dButtons[1]);
			if (opi.RepeatButton(rControlRect))
			{
				StartMotion(1,(fSegment*1.5f));
			}
		}
		if (bPickerInMotion)
		{
		float	fSpeed = 2;
		
			// The Lerp step is deltaTime × speed; the speed doubles once within overshoot distance
			// of the target, so the overshoot and the return finish quickly.
			if (Mathf.Abs(fPickerPosition - fPickerTarget) <= fRollback)
			{
				fSpeed = 4;
			}
			fPickerPosition = Mathf.Lerp(fPickerPosition,fPickerTarget,Time.deltaTime*fSpeed);
			// Within one pixel of the overshoot target, the target is pulled back by the overshoot
			// and the direction cleared; reaching that second target ends the motion.
			if (Mathf.Abs(fPickerPosition - fPickerTarget) < 1)
			{
				if (bPickerInRollback)
				{
					bPickerInMotion = false;
					bPickerInRollback = false;
				}
				else
				{
					bPickerInRollback = true;
					fPickerTarget -= iPickerDirection*fRollback;
					iPickerDirection = 0;
				}
			}
		}
        float	fStart = fPickerPosition % fPickerWidth;
        Rect	rBox = new Rect();
        rBox.x = fStart;
        rBox.y = 0;
        rBox.width = fSegment;
        rBox.height = fSegment;

        // ii starts at -(n-1)/2 and steps by a shrinking counter with alternating sign. For 9
        // slots the order is -4, 4, -3, 3, -2, 2, -1, 1, 0, so the outer items are drawn first and
        // the centre last, on top. Even counts start on the right: 4 slots give 2, -1, 1, 0.
        int     ii = -(iItemsToDraw-1)/2;
        int     iCounter = iItemsToDraw;
        int     iPolarity = 1;
        float   fCenter = fPickerWidth*0.5f + fPickerPosition;
        
        if ((iItemsToDraw & 1) == 0)
        {
            ii = 1 + -ii;
            iPolarity = -1;
        }
		// The three sizes decide the order of the last three draws. If the left neighbour has
		// grown past the centre, the order becomes 1, 0, -1; if the right one has, -1, 0, 1.
		// Either way the largest of the three is drawn last and lands in draw slot 0.
		float	fSizeLeft = ComputeItemSize(fCenter - fSegment,fPickerWidth);
		float	fSizeCenter = ComputeItemSize(fCenter,fPickerWidth);
		float	fSizeRight = ComputeItemSize(fCenter + fSegment,fPickerWidth);
        int     iDraw = iItemsToDraw;
        while (--iDraw >= 0)
        {
			if (iDraw <= 2)
			{
				if (fSizeLeft > fSizeCenter)
				{
					ii = iDraw - 1;
				}
				else if (fSizeRight > fSizeCenter)
				{
					ii = 1 - iDraw;
				}
			}
            rBox.x = fCenter + fSegment*ii;
            float	fRatio = ComputeItemSize(rBox.x,fPickerWidth);
            // Example: a 44.4-pixel slot at the centre (ratio ≈ 1.77) is about 78.6 pixels, then
            // capped at 80% of the picker height.
            rItem.width = rBox.width*fRatio;
            rItem.height = rBox.height*fRatio;
			if (rItem.height > r.height*0.8f)
			{
				rItem.width = rItem.height = r.height * 0.8f;
			}
            rItem.x = rBox.x - rItem.width *0.5f;
            rItem.y = r.y + (r.height-rItem.height)*0.5f;
//	make sure that the selected item can be clicked
            if (rItem.x < fMinBoundary)
            {
                // The left edge is reflected across the boundary: with a 48-pixel boundary, x 30
                // becomes 66.
                rItem.x = (2f*fMinBoundary - rItem.x);
            }
            else if ((rItem.x + rItem.width) > fMaxBoundary)
            {
                // The right edge is reflected across the right boundary and the width kept:
                // boundary 352, x 330, width 40 moves the right edge from 370 to 334, so x becomes
                // 294.
                rItem.x = (2f*fMaxBoundary - (rItem.x + rItem.width*2f));
            }
            // Layout so far is relative to r; this moves it into GUI coordinates (y was already
            // set from r.y).
            rItem.x += r.x;

            // C# % keeps the sign, so negatives are lifted once: current 0, ii -2, 5 items gives
            // -2, then 3. The remainder is already smaller than iMaxItems in magnitude, so one
            // addition is always enough.
            int     iIndex = (iCurrentItem + ii) % iMaxItems;

            if (iIndex < 0)
            {
                iIndex += iMaxItems;
            }
            
            // The rects are kept because clicks are tested only after every slot has been drawn.
            arButtons[iDraw] = new Rect(rItem);
            aiJValues[iDraw] = ii;
            aiLValues[iDraw] = iIndex;
            if (iIndex == 0 && bNoneOption)
            {
                GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciNoneButton]);
            }
            else if (aColors != null && iIndex >= 0 && iIndex < iColorCount)
            {
            // GUI.color is saved, the white swatch and both optional layers are drawn with the
            // tint, then the colour is restored so later draws are untinted.
            Color   clrTemp = GUI.color;

                GUI.color = aColors[iIndex];
                GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciWhiteButton]);
                if (at2dButtons[ciColorTransparencyButton] != null)
                {
                    GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciColorTransparencyButton]);
                }
                if (at2dButtons[ciColorSelectedButton] != null)
                {
                    GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciColorSelectedButton]);
                }
                GUI.color = clrTemp;
            }
            else
            {
            // The colour slots are subtracted to get the atlas ordinal: 3 colours, iItemOffset 10
            // and no none slot turn index 5 into ordinal 12. A mask then maps the ordinal to a
            // tile.
            int     iOffsetIndex = iIndex + iItemOffset - iColorCount;

				if (iMaskCount > 0)
				{
					iOffsetIndex = aiMask[iOffsetIndex];
				}
            // Example: span 8 and ordinal 19 give column 3, row 2.
            int     iTile = iOffsetIndex % iPickerSpan;
            int     iRow = iOffsetIndex / iPickerSpan;

                Surreal.ComputeAtlasRect(ref rTexCoords, fPixelWidth*iTile, fPixelHeight*iRow,fPixelWidth,fPixelWidth, t2dAtlas);
                GUI.DrawTextureWithTexCoords(rItem,t2dAtlas,rTexCoords);
            }

            if (aiOverlays != null && t2dOverlays != null)
            {
                if (iIndex < aiOverlays.Length)
                {
                    // Each set bit k draws column k of t2dOverlays: flags 5 draw columns 0 and 2.
                    // The loop ends when all bits are cleared or iFlag shifts into the sign bit; a
                    // negative flag word draws nothing.
                    int iOverlayFlags = aiOverlays[iIndex];

                    if (iOverlayFlags != 0)
                    {
                    int   iOverlayCol = 0;
                    int   iFlag = 1;

                        while (iOverlayFlags > 0 && iFlag > 0)
                        {
                            if ((iOverlayFlags & iFlag) == iFlag)
                            {
                                Surreal.ComputeAtlasRect(ref rTexCoords, iOverlayCol, fPixelHeight, fPixelWidth, t2dOverlays);
                                GUI.DrawTextureWithTexCoords(rItem, t2dOverlays, rTexCoords);
                                iOverlayFlags &= ~iFlag;
                            }
                            iFlag <<= 1;
                            iOverlayCol++;
                        }
                    }
                }
            }
            if (iIndex == iSelectedItem)
            {
                // The highlight compares wrapped item indices, so it follows the selected item
                // wherever it sits in the row.
                GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciSelectedButton]);
            }
            
            // Assigning iCounter inside the expression shrinks the step before it is used;
            // flipping the polarity then alternates sides.
            ii += (iCounter=(iCounter-1))*iPolarity;
            iPolarity = -iPolarity;
        }
        
        // A clicked slot's item becomes the selection. The offset is reset to zero and motion
        // starts |ii| segments toward the opposite side, so the item slides to the centre: ii 2
        // with 100-pixel segments targets -210, raising iCurrentItem by 2. A centre click (ii 0)
        // gives distance 0 and only a rollback bounce.
        for (int jj = 0; jj < iItemsToDraw; jj++)
        {
            if (opi.Button(arButtons[jj]))
            {
                bReturn = true;
            int     iIndex = aiJValues[jj];
                
                iSelectedItem = aiLValues[jj];
                iPickerDirection = iIndex < 0 ? 1 : -1;
                fPickerPosition = 0;
                StartMotion(iPickerDirection,(fSegment*iIndex*-iPickerDirection));
            }
        }

		if (fPickerPosition > fSegment || fPickerPosition < -fSegment)
		{
		// The (int) cast truncates toward zero. Example: offset 250 with 100-pixel segments gives
		// shift 2, offset 50, a target 200 lower and iCurrentItem down 2, wrapped by adding
		// iMaxItems. This keeps the offset within about one segment of the middle.
		int	iSegShift = (int)(fPickerPosition/fSegment);

			fPickerPosition -= fSegment*iSegShift;
			fPickerTarget -= fSegment*iSegShift;
			iCurrentItem = (iCurrentItem - iSegShift + iMaxItems) % iMaxItems;
		}
        if (bStartedInsideMyRect)
        {
            // Only an event that began inside r is marked as used.
            opi.ResetNewEventFlag();    // I consumed the event so let others know about it
        }
        return bReturn;
    }

    /// <summary>
    /// Here aiItems defines the items. A non-negative entry is an atlas tile index drawn directly,
    /// with no offset or mask. A negative entry -k-1 picks colour ac[k], so -1 → ac[0]. The aColors
    /// array is not drawn; it only decides whether the none slot is added (aColors null) or covers
    /// aiItems[0]. Camera rotation is left alone.
    /// </summary>
    public bool RenderPicker(Rect r,   int[] aiItems, Color[] ac,   Texture2D t2dAtlas, float fPixelWidth, float fPixelHeight,
                             Object[] at2dButtons, ref int iSelectedItem, PointingInput opi)
    {
        bool	bReturn = false;
        bool    bNoneOption = (iNones > 0);
        bool	bStartedInsideMyRect = false;
        int     iMaxItems = aiItems.Length;
    

        if (bNoneOption && aColors == null)
        {
            // The none slot takes index 0 and shifts the list: 4 entries become 5 items, and item
            // 3 reads aiItems[2].
            iMaxItems++;
        }
        float	fPickerWidth = r.width;

        if (iMaxItems == 1)
        {
            iItemsToDraw = 1;
        }
        else
        {
//	jump from one item to 3; then resize to make them 2. Compute as if there are 3
            iItemsToDraw = (int)((r.width/r.height)*2) + 1;
        }
        if (iItemsToDraw > ciMaxItemsToDraw)
        {
            iItemsToDraw = ciMaxItemsToDraw;
        }
        Rect	rItem = new Rect();
		
        fSegment = fPickerWidth/iItemsToDraw;
        fRollback = fRollbackPct*fSegment;

//	allow time to compute the size of the rect before applying changing the drawing position of the items
		if (iNextCurrentItem > 0 && iItemsToDraw > 0)
		{
			SetCurrentItem(iNextCurrentItem);
			iNextCurrentItem = 0;
		}

//	only the left and right 12% of the menu are allowed to be hidden by the buttons
        float	fEdgeSpan = fPickerWidth*0.12f;
        float	fMinBoundary = fEdgeSpan;
        float	fMaxBoundary = fPickerWidth - fEdgeSpan;
        float	fDeltaTU = 0;
        float	fDeltaTV = 0;
        int		iPickerSpan = 1;

        if (t2dAtlas != null && fPixelWidth != 0)
        {
            fDeltaTU = fPixelWidth/t2dAtlas.width;
            fDeltaTV = fPixelHeight/t2dAtlas.height;
            iPickerSpan = (int)(1/fDeltaTU);
        }
        Rect	rTexCoords = new Rect(0,0,fDeltaTU,fDeltaTV);

        if (opi.NewEvent)
        {
            // Only a press inside r is handled here; a press elsewhere changes nothing.
            if (opi.StartedInside(r))
            {
                bStartedInsideMyRect = true;
                if (opi.fDXStart != 0)
                {
                    StartMotion((int)Mathf.Sign(opi.fDXStart),Mathf.Abs(opi.fDXStart));
                }
            }
        }

        // Same arrow layout and hold behaviour as the atlas overload.
        if (iItemsToDraw > 1)
        {
            float	fControlSize = Mathf.Min(fEdgeSpan,r.height);
            Rect	rControlRect = new Rect(r.x,r.y + (r.height - fControlSize)*0.5f,fControlSize,fControlSize);
        
            GUI.DrawTexture(rControlRect,(Texture2D)at2dButtons[0]);
            if (opi.RepeatButton(rControlRect))
            {
                StartMotion(-1,(fSegment*1.5f));
            }
            rControlRect.x = r.x + (fPickerWidth - fControlSize);
            GUI.DrawTexture(rControlRect,(Texture2D)at2dButtons[1]);
            if (opi.RepeatButton(rControlRect))
            {
                StartMotion(1,(fSegment*1.5f));
            }
        }
        if (bPickerInMotion)
        {
            float	fSpeed = 2;
		
            if (Mathf.Abs(fPickerPosition - fPickerTarget) <= fRollback)
            {
                fSpeed = 4;
            }
            fPickerPosition = Mathf.Lerp(fPickerPosition,fPickerTarget,Time.deltaTime*fSpeed);
            if (Mathf.Abs(fPickerPosition - fPickerTarget) < 1)
            {
                if (bPickerInRollback)
                {
                    bPickerInMotion = false;
                    bPickerInRollback = false;
                }
                else
                {
                    bPickerInRollback = true;
                    fPickerTarget -= iPickerDirection*fRollback;
                    iPickerDirection = 0;
                }
            }
        }
        float	fStart = fPickerPosition % fPickerWidth;
        Rect	rBox = new Rect();
        rBox.x = fStart;
        rBox.y = 0;
        rBox.width = fSegment;
        rBox.height = fSegment;

        // The draw order is the same outer-to-centre sequence as in the atlas overload.
        int     ii = -(iItemsToDraw-1)/2;
        int     iCounter = iItemsToDraw;
        int     iPolarity = 1;
        float   fCenter = fPickerWidth*0.5f + fPickerPosition;
        
        if ((iItemsToDraw & 1) == 0)
        {
            ii = 1 + -ii;
            iPolarity = -1;
        }
        float	fSizeLeft = ComputeItemSize(fCenter - fSegment,fPickerWidth);
        float	fSizeCenter = ComputeItemSize(fCenter,fPickerWidth);
        float	fSizeRight = ComputeItemSize(fCenter + fSegment,fPickerWidth);
        int     iDraw = iItemsToDraw;
        while (--iDraw >= 0)
        {
            if (iDraw <= 2)
            {
                if (fSizeLeft > fSizeCenter)
                {
                    ii = iDraw - 1;
                }
                else if (fSizeRight > fSizeCenter)
                {
                    ii = 1 - iDraw;
                }
            }
            rBox.x = fCenter + fSegment*ii;
            float	fRatio = ComputeItemSize(rBox.x,fPickerWidth);
            rItem.width = rBox.width*fRatio;
            rItem.height = rBox.height*fRatio;
            if (rItem.height > r.height*0.8f)
            {
                rItem.width = rItem.height = r.height * 0.8f;
            }
            rItem.x = rBox.x - rItem.width *0.5f;
            rItem.y = r.y + (r.height-rItem.height)*0.5f;
            //	make sure that the selected item can be clicked
            if (rItem.x < fMinBoundary)
            {
                rItem.x = (2f*fMinBoundary - rItem.x);
            }
            else if ((rItem.x + rItem.width) > fMaxBoundary)
            {
                rItem.x = (2f*fMaxBoundary - (rItem.x + rItem.width*2f));
            }
            rItem.x += r.x;

            int     iIndex = (iCurrentItem + ii) % iMaxItems;

            if (iIndex < 0)
            {
                iIndex += iMaxItems;
            }
            
            arButtons[iDraw] = new Rect(rItem);
            aiJValues[iDraw] = ii;
            aiLValues[iDraw] = iIndex;
            if (iIndex == 0 && bNoneOption)
            {
                GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciNoneButton]);
            }
            else 
            {
            // The index shift matches the extra slot added at the top when aColors is null.
            int     iItem = aiItems[(bNoneOption && aColors == null) ? iIndex - 1 : iIndex];
                if (iItem < 0)
                {
                    // Negative entries decode to colour indexes: -1 → 0, -3 → 2. An index past ac
                    // draws no swatch, but the overlays and highlight below are still drawn.
                    iItem = -iItem - 1;
                    if (iItem < ac.Length)
                    {
                        Color clrTemp = GUI.color;

                        GUI.color = ac[iItem];
                        GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciWhiteButton]);
                        if (at2dButtons[ciColorTransparencyButton] != null)
                        {
                            GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciColorTransparencyButton]);
                        }
                        if (at2dButtons[ciColorSelectedButton] != null)
                        {
                            GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciColorSelectedButton]);
                        }
                        GUI.color = clrTemp;
                    }
                }
                else
                {
                    // The entry itself is the tile number; columns and rows come from the atlas
                    // width, as above.
                    int     iTile = iItem % iPickerSpan;
                    int     iRow = iItem / iPickerSpan;

                    Surreal.ComputeAtlasRect(ref rTexCoords, fPixelWidth*iTile, fPixelHeight*iRow,fPixelWidth,fPixelWidth, t2dAtlas);
                    GUI.DrawTextureWithTexCoords(rItem,t2dAtlas,rTexCoords);
                }
            }
            if (aiOverlays != null && t2dOverlays != null)
            {
                // Overlays are keyed by item index, so the none slot counts as index 0 here too.
                if (iIndex < aiOverlays.Length)
                {
                    int iOverlayFlags = aiOverlays[iIndex];

                    if (iOverlayFlags != 0)
                    {
                        int   iOverlayCol = 0;
                        int   iFlag = 1;

                        while (iOverlayFlags > 0 && iFlag > 0)
                        {
                            if ((iOverlayFlags & iFlag) == iFlag)
                            {
                                Surreal.ComputeAtlasRect(ref rTexCoords, iOverlayCol, fPixelHeight, fPixelWidth, t2dOverlays);
                                GUI.DrawTextureWithTexCoords(rItem, t2dOverlays, rTexCoords);
                                iOverlayFlags &= ~iFlag;
                            }
                            iFlag <<= 1;
                            iOverlayCol++;
                        }
                    }
                }
            }
            if (iIndex == iSelectedItem)
            {
                GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciSelectedButton]);
            }
            
            ii += (iCounter=(iCounter-1))*iPolarity;
            iPolarity = -iPolarity;
        }
        
        // The click handling matches the atlas overload: the selection is written and the item
        // slides to the centre.
        for (int jj = 0; jj < iItemsToDraw; jj++)
        {
            if (opi.Button(arButtons[jj]))
            {
                bReturn = true;
            int     iIndex = aiJValues[jj];
                
                iSelectedItem = aiLValues[jj];
                iPickerDirection = iIndex < 0 ? 1 : -1;
                fPickerPosition = 0;
                StartMotion(iPickerDirection,(fSegment*iIndex*-iPickerDirection));
            }
        }
        
        if (fPickerPosition > fSegment || fPickerPosition < -fSegment)
        {
            int	iSegShift = (int)(fPickerPosition/fSegment);
            
            fPickerPosition -= fSegment*iSegShift;
            fPickerTarget -= fSegment*iSegShift;
            // Folding wraps iCurrentItem over the list length (plus the none slot when added).
            iCurrentItem = (iCurrentItem - iSegShift + iMaxItems) % iMaxItems;
        }
        if (bStartedInsideMyRect)
        {
            opi.ResetNewEventFlag();    // I consumed the event so let others know about it
        }
        return bReturn;
    }
    /// <summary>
    /// Layout, motion, camera handling and clicks match the atlas overload. The item rules match
    /// the list overload, except that non-negative entries draw aTextiles[iItem].Swatch stretched
    /// over the item rect, and nothing is drawn for them when aTextiles is null.
    /// </summary>
    public bool RenderPicker(Rect r, int[] aiItems,  Color[] ac, Textile[] aTextiles,
                             float fPixelWidth, float fPixelHeight,
                             Object[] at2dButtons, ref int iSelectedItem, PointingInput opi)
    {
        bool	bReturn = false;
        bool    bNoneOption = (iNones > 0);
        bool	bStartedInsideMyRect = false;
        int     iMaxItems = aiItems.Length;
    

        if (bNoneOption && aColors == null)
        {
            iMaxItems++;
        }
        float	fPickerWidth = r.width;

        if (iMaxItems == 1)
        {
            iItemsToDraw = 1;
        }
        else
        {
//	jump from one item to 3; then resize to make them 2. Compute as if there are 3
            iItemsToDraw = (int)((r.width/r.height)*2) + 1;
        }
        if (iItemsToDraw > ciMaxItemsToDraw)
        {
            iItemsToDraw = ciMaxItemsToDraw;
        }
        Rect	rItem = new Rect();
		
        fSegment = fPickerWidth/iItemsToDraw;
        fRollback = fRollbackPct*fSegment;
        
        //	allow time to compute the size of the rect before applying changing the drawing position of the items
        if (iNextCurrentItem > 0 && iItemsToDraw > 0)
        {
            SetCurrentItem(iNextCurrentItem);
            iNextCurrentItem = 0;
        }

        float	fEdgeSpan = fPickerWidth*0.12f;		//	only the left and right 12% of the menu are allowed to be hidden by the buttons
        float	fMinBoundary = fEdgeSpan;
        float	fMaxBoundary = fPickerWidth - fEdgeSpan;
        // There is no atlas here, so the texture rect starts empty and is used only when drawing
        // overlays.
        Rect	rTexCoords = new Rect(0,0,0,0);
        
        if (opi.NewEvent)
        {
            if (opi.StartedInside(r))
            {
                // As in the atlas overload, a press inside r stops the camera from rotating until
                // a new event starts outside r.
                bStartedInsideMyRect = true;
				if (Hotspot.hotSunavi != null && Hotspot.hotSunavi.ourStalkingCam != null)
				{
                    Hotspot.hotSunavi.ourStalkingCam.allowRotation = false;
                }
				if (opi.fDXStart != 0)
				{
					StartMotion((int)Mathf.Sign(opi.fDXStart),Mathf.Abs(opi.fDXStart));
				}
            }
            else
            {
                if (Hotspot.hotSunavi != null && Hotspot.hotSunavi.ourStalkingCam != null)
                {
                    Hotspot.hotSunavi.ourStalkingCam.allowRotation = true;
                }
            }
        }

        if (iItemsToDraw > 1)
        {
			float	fControlSize = Mathf.Min(fEdgeSpan,r.height);
			Rect	rControlRect = new Rect(r.x,r.y + (r.height - fControlSize)*0.5f,fControlSize,fControlSize);
        
			GUI.DrawTexture(rControlRect,(Texture2D)at2dButtons[0]);
			if (opi.RepeatButton(rControlRect))
			{
				StartMotion(-1,(fSegment*1.5f));
			}
			rControlRect.x = r.x + (fPickerWidth - fControlSize);
			GUI.DrawTexture(rControlRect,(Texture2D)at2dButtons[1]);
			if (opi.RepeatButton(rControlRect))
			{
				StartMotion(1,(fSegment*1.5f));
			}
		}
		if (bPickerInMotion)
		{
		float	fSpeed = 2;
		
			if (Mathf.Abs(fPickerPosition - fPickerTarget) <= fRollback)
			{
				fSpeed = 4;
			}
			fPickerPosition = Mathf.Lerp(fPickerPosition,fPickerTarget,Time.deltaTime*fSpeed);
			if (Mathf.Abs(fPickerPosition - fPickerTarget) < 1)
			{
				if (bPickerInRollback)
				{
					bPickerInMotion = false;
					bPickerInRollback = false;
				}
				else
				{
					bPickerInRollback = true;
					fPickerTarget -= iPickerDirection*fRollback;
					iPickerDirection = 0;
				}
			}
		}
        float	fStart = fPickerPosition % fPickerWidth;
        Rect	rBox = new Rect();
        rBox.x = fStart;
        rBox.y = 0;
        rBox.width = fSegment;
        rBox.height = fSegment;

        int     ii = -(iItemsToDraw-1)/2;
        int     iCounter = iItemsToDraw;
        int     iPolarity = 1;
        float   fCenter = fPickerWidth*0.5f + fPickerPosition;
        
        if ((iItemsToDraw & 1) == 0)
        {
            ii = 1 + -ii;
            iPolarity = -1;
        }
		float	fSizeLeft = ComputeItemSize(fCenter - fSegment,fPickerWidth);
		float	fSizeCenter = ComputeItemSize(fCenter,fPickerWidth);
		float	fSizeRight = ComputeItemSize(fCenter + fSegment,fPickerWidth);
        int     iDraw = iItemsToDraw;
        while (--iDraw >= 0)
        {
			if (iDraw <= 2)
			{
				if (fSizeLeft > fSizeCenter)
				{
					ii = iDraw - 1;
				}
				else if (fSizeRight > fSizeCenter)
				{
					ii = 1 - iDraw;
				}
			}
            rBox.x = fCenter + fSegment*ii;
            float	fRatio = ComputeItemSize(rBox.x,fPickerWidth);
            rItem.width = rBox.width*fRatio;
            rItem.height = rBox.height*fRatio;
			if (rItem.height > r.height*0.8f)
			{
				rItem.width = rItem.height = r.height * 0.8f;
			}
            rItem.x = rBox.x - rItem.width *0.5f;
            rItem.y = r.y + (r.height-rItem.height)*0.5f;
//	make sure that the selected item can be clicked
            if (rItem.x < fMinBoundary)
            {
                rItem.x = (2f*fMinBoundary - rItem.x);
            }
            else if ((rItem.x + rItem.width) > fMaxBoundary)
            {
                rItem.x = (2f*fMaxBoundary - (rItem.x + rItem.width*2f));
            }
            rItem.x += r.x;

            int     iIndex = (iCurrentItem + ii) % iMaxItems;

            if (iIndex < 0)
            {
                iIndex += iMaxItems;
            }
            
            arButtons[iDraw] = new Rect(rItem);
            aiJValues[iDraw] = ii;
            aiLValues[iDraw] = iIndex;
            if (iIndex == 0 && bNoneOption)
            {
                GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciNoneButton]);
            }
            else 
            {
            // The list index is shifted past the none slot only when that slot was added.
            int     iItem = aiItems[(bNoneOption && aColors == null) ? iIndex - 1 : iIndex];
                if (iItem < 0)
                {
                    iItem = -iItem - 1;
                    if (iItem < ac.Length)
                    {
                        Color clrTemp = GUI.color;

                        GUI.color = ac[iItem];
                        GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciWhiteButton]);
                        if (at2dButtons[ciColorTransparencyButton] != null)
                        {
                            GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciColorTransparencyButton]);
                        }
                        if (at2dButtons[ciColorSelectedButton] != null)
                        {
                            GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciColorSelectedButton]);
                        }
                        GUI.color = clrTemp;
                    }
                }
                else
                {
                    if (aTextiles != null)
                    {
                        // Each textile supplies its own swatch texture, so no texture coordinates
                        // are needed.
                        GUI.DrawTexture(rItem, aTextiles[iItem].Swatch);
                    }
                    
                }
            }
            if (aiOverlays != null && t2dOverlays != null)
            {
                if (iIndex < aiOverlays.Length)
                {
                    int iOverlayFlags = aiOverlays[iIndex];

                    if (iOverlayFlags != 0)
                    {
                    int   iOverlayCol = 0;
                    int   iFlag = 1;

                        while (iOverlayFlags > 0 && iFlag > 0)
                        {
                            if ((iOverlayFlags & iFlag) == iFlag)
                            {
                                Surreal.ComputeAtlasRect(ref rTexCoords, iOverlayCol, fPixelHeight, fPixelWidth, t2dOverlays);
                                GUI.DrawTextureWithTexCoords(rItem, t2dOverlays, rTexCoords);
                                iOverlayFlags &= ~iFlag;
                            }
                            iFlag <<= 1;
                            iOverlayCol++;
                        }
                    }
                }
            }
            if (iIndex == iSelectedItem)
            {
                GUI.DrawTexture(rItem,(Texture2D)at2dButtons[ciSelectedButton]);
            }
            
            ii += (iCounter=(iCounter-1))*iPolarity;
            iPolarity = -iPolarity;
        }
        
        for (int jj = 0; jj < iItemsToDraw; jj++)
        {
            if (opi.Button(arButtons[jj]))
            {
                bReturn = true;
            int     iIndex = aiJValues[jj];
                
                iSelectedItem = aiLValues[jj];
                iPickerDirection = iIndex < 0 ? 1 : -1;
                fPickerPosition = 0;
                StartMotion(iPickerDirection,(fSegment*iIndex*-iPickerDirection));
            }
        }
        
        if (fPickerPosition > fSegment || fPickerPosition < -fSegment)
        {
            int	iSegShift = (int)(fPickerPosition/fSegment);
            
            fPickerPosition -= fSegment*iSegShift;
            fPickerTarget -= fSegment*iSegShift;
            // Wrapping uses the list length, plus one when the none slot was added.
            iCurrentItem = (iCurrentItem - iSegShift + iMaxItems) % iMaxItems;
        }
        if (bStartedInsideMyRect)
        {
            opi.ResetNewEventFlag();    // I consumed the event so let others know about it
        }
        return bReturn;
    }
}

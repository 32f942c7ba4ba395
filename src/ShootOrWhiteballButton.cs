/*
 * Drives the single round action button of a turn, which shows as place-whiteball, hitpoint OK or
 * shoot; the shoot mode adds a power bar and a percentage label. OnUpdate runs each frame to
 * decide whether and where the button appears and stores the mode flags that Draw reads. A press
 * is claimed by IsTouchDownInsideArea and OnMoved tracks the pointer. OnGestureEnding then fires a
 * delegate from SetClickDelegates if the last pointer position is still on the button.
 */
using System;
using UnityEngine;

public class ShootOrWhiteballButton
{
	Slice placeWhiteballNormal;
	Slice placeWhiteballPressed;
	Slice placeWhiteballDisabled;

	Slice placeShootButtonNormal;
	Slice placeShootButtonPressed;
	Slice placeShootButtonDisabled;

	Slice hitpointOkNormal;
	Slice hitpointOkPressed;
	
	Slice[] powerBar;

    ChatManager chatManager;

	Vector2 buttonMargin = new Vector2(10,10);

	Vector2? buttonPosition;	// if null, the button should not begin drawn and take input
	Vector2? powerbarPosition;

	bool isPressed;
	
    bool isMovingCue;

    public CueController cueControllerForMoving;

    BilliardBoss billiardBossForMoving;
    /// <summary>
    /// Updated by every press test and move; OnGestureEnding judges the release by this point.
    /// </summary>
    Vector2 lastPointerPosition;
    
	Action onShootButton;
	Action onPlaceWhiteballClicked;
    Action onHitpointOkClicked;

    bool	isBallInHand;
    bool    canPlaceWhiteball;
    bool    isHitpointPickerActive;

	public ShootOrWhiteballButton(SliceBuilder sliceBuilder, ChatManager chatManager, CueController cueController, BilliardBoss billiardBoss)
	{
        this.cueControllerForMoving = cueController;
        this.billiardBossForMoving = billiardBoss;

		// Button states are 128×128 tiles; the disabled variants sit in a lower row at y 874.
		placeWhiteballNormal   = sliceBuilder.MakeSlice(0,	 384, 128, 128);
		placeWhiteballPressed  = sliceBuilder.MakeSlice(128, 384, 128, 128);

        placeWhiteballDisabled = sliceBuilder.MakeSlice(0,   874, 128, 128);

        placeShootButtonNormal  = sliceBuilder.MakeSlice(256, 384, 128, 128);
		placeShootButtonPressed = sliceBuilder.MakeSlice(384, 384, 128, 128);

        placeShootButtonDisabled = sliceBuilder.MakeSlice(128,   874, 128, 128);

		hitpointOkNormal  = sliceBuilder.MakeSlice(0,	256, 128, 128);
		hitpointOkPressed = sliceBuilder.MakeSlice(128,	256, 128, 128);

		// Six power-bar frames, each 107×181, three per row; Draw picks one from the shot
		// strength.
		powerBar = new Slice[6];
		powerBar[0] = sliceBuilder.MakeSlice(0,	   512, 107, 181);
		powerBar[1] = sliceBuilder.MakeSlice(107,  512, 107, 181);
		powerBar[2] = sliceBuilder.MakeSlice(214,  512, 107, 181);
		powerBar[3] = sliceBuilder.MakeSlice(0,    693, 107, 181);
		powerBar[4] = sliceBuilder.MakeSlice(107,  693, 107, 181);
		powerBar[5] = sliceBuilder.MakeSlice(214,  693, 107, 181); 

        this.chatManager = chatManager;
	}

	public void OnUpdate(bool canShoot, bool isBallInHandForLocalPlayer, bool canPlaceWhiteball, bool isHitpointPickerActive)
	{
        // The button shows when the player may shoot, has ball in hand and may place it, or is
        // picking a hitpoint. Otherwise both positions become null, which hides it and makes both
        // hit tests fail.
        if (canShoot || (isBallInHandForLocalPlayer && canPlaceWhiteball) || isHitpointPickerActive)
		{
			Vector2 emptySpace = new Vector2(Screen.width, Screen.height);
			Vector2 chatHeight = Vector2.zero;

			if (chatManager != null)
			{
				chatHeight = new Vector2(0, chatManager.GetChatUiClosedHeight());
			}

			// note that lower right corner is (0, 0)
			buttonPosition = emptySpace - chatHeight - buttonMargin - GetSize();
			powerbarPosition = new Vector2(buttonPosition.Value.x - 26, buttonPosition.Value.y - 52);
		}
		else
		{
			buttonPosition = null;
			powerbarPosition = null;
		}

        this.isBallInHand            = isBallInHandForLocalPlayer;
        this.canPlaceWhiteball       = canPlaceWhiteball;
        this.isHitpointPickerActive  = isHitpointPickerActive;
	}

	/// <summary>
	/// Every mode uses the shoot button's size, both for layout and for both hit tests.
	/// </summary>
	Vector2 GetSize()
	{
        if (placeShootButtonNormal != null)
            return placeShootButtonNormal.GetSize();

		return Vector2.zero;
	}

	/// <summary>
	/// fPercentage is the shot strength as a fraction. Mode priority is ball in hand first, then
	/// the hitpoint picker, then shooting.
	/// </summary>
	public void Draw(float fPercentage)
	{
		if (buttonPosition == null)
		{
			return;
		}

        bool shouldDrawPercentageAsLabel = false;
        
        Slice buttonSlice = null;
        Slice powerBarSlice = null;

		if (isBallInHand)
		{
			// Placing is offered only while canPlaceWhiteball holds and Hotspot.hotSunavi reports
			// IsStanding; otherwise the disabled image shows.
			if(canPlaceWhiteball && Hotspot.hotSunavi.IsStanding()){
                buttonSlice = isPressed ? placeWhiteballNormal : placeWhiteballPressed;
            } else {
                buttonSlice = placeWhiteballDisabled;
            }
		}
        else if (isHitpointPickerActive)
        {
            buttonSlice = isPressed ? hitpointOkNormal : hitpointOkPressed;
        }
		else 
		{
            shouldDrawPercentageAsLabel = true;

            if (Hotspot.hotSunavi.IsStanding())
            {
                buttonSlice = isPressed ? 
                    placeShootButtonNormal : placeShootButtonPressed;

                // Strength maps to frames 1 to 5 in steps of 0.2. For 0.45, 2.25 rounds to 2, plus
                // 1 gives frame 3; 1.0 gives 6, clamped to 5. Frame 0 appears only when not
                // standing or for negative input.
                var lookup = Mathf.RoundToInt(fPercentage/0.2f) + 1;
                var index = Mathf.Clamp(lookup, 0, powerBar.Length-1);
                powerBarSlice = powerBar[index];
            }
            else
            {
                powerBarSlice = powerBar[0];
                buttonSlice = placeShootButtonDisabled;
            }
		}

        // The power bar is drawn before the button, so the button overlaps it.
        if (powerBarSlice != null)
        {
            powerBarSlice.DrawAt(powerbarPosition.Value);
        }

        if (buttonSlice != null)
        {
            buttonSlice.DrawAt(buttonPosition.Value);
        }

        if (shouldDrawPercentageAsLabel)
        {
            // The shown power is clamped to 10 to 100 percent, so 0.05 shows as 10%.
            var percentOfPower = Mathf.Clamp(Mathf.RoundToInt(fPercentage*100f), 10, 100);
            
            var titleYPosition = (int)(buttonPosition.Value.x + 32);
            var label = percentOfPower + "%";
            // Three-character labels such as 10% are shifted 10 pixels right.
            if (label.Length <= 3)
            {
                titleYPosition = titleYPosition + 10;
            }

            // This sets the alignment on the active skin's Label style, so other labels using that
            // skin get it too.
            var style = GUI.skin.GetStyle("Label");
            style.alignment = TextAnchor.UpperCenter;

            GUI.Label(new Rect(titleYPosition, buttonPosition.Value.y - 26 - 10, 36, 36), label, style );
        }

	}

	/// <summary>
	/// Records the pointer and, on a hit, latches isPressed, which switches the image chosen in
	/// Draw.
	/// </summary>
	public bool IsTouchDownInsideArea(Vector2 pointerPosition)
	{
        lastPointerPosition = pointerPosition;

		bool isInside = IsInsideButtonArea(pointerPosition);
		if(isInside)
		{
			isPressed = true;
		}
		return isInside;
	}

    public bool IsTouchDownInsidePowerBarArea(Vector2 pointerPosition)
    {
        lastPointerPosition = pointerPosition;

        bool isInside = IsInsidePowerBarArea(pointerPosition);
        if (isInside)
        {
            isMovingCue = true;
        }
        return isInside;
    }

	private bool IsInsideButtonArea(Vector2 pointerPosition)
	{
		if (buttonPosition == null)
		{
			return false;
		}
		Vector2 p = buttonPosition.Value;
		Vector2 size = GetSize();
		// The hit rect keeps x and turns y into Screen.height - y - size.y; with the example above
		// that is 720 - 522 - 128 = 70.
		Rect r = new Rect(p.x, Screen.height - p.y - size.y, size.x, size.y);
		
		return r.Contains(pointerPosition);
	}

    private bool IsInsidePowerBarArea(Vector2 pointerPosition)
    {
        if (powerbarPosition == null)
        {
            return false;
        }
        Vector2 p = powerbarPosition.Value;
        Vector2 size = GetSize();
        Rect r = new Rect(p.x, Screen.height - p.y - size.y, size.x, size.y);

        return r.Contains(pointerPosition);
    }

	/// <summary>
	/// Clears the pressed state first, then fires at most one delegate. The isBallInHand argument,
	/// not the value stored by OnUpdate, selects placement. Delegates are called without a null
	/// check, so the chosen one must have been set.
	/// </summary>
	public void OnGestureEnding(bool isBallInHand)
	{
		isPressed = false;
        isMovingCue = false;

		if(IsInsideButtonArea(lastPointerPosition))
		{
			if(isBallInHand)
			{
				onPlaceWhiteballClicked();
			}
            else if(isHitpointPickerActive)
            {
                onHitpointOkClicked();
            }
			else
			{
                onShootButton();
			}
		}
        else if (IsInsidePowerBarArea(lastPointerPosition))
        {
        }
	}

    public void OnMoved(Vector2 pointerPosition)
    {
        lastPointerPosition = pointerPosition;
    }

    /// <summary>
    /// Must be called before any release can land on the button.
    /// </summary>
    public void SetClickDelegates(Action onShootButton,
            Action onPlaceWhiteballClicked, Action onHitpointOkClicked)
	{
        this.onShootButton = onShootButton;
		this.onPlaceWhiteballClicked = onPlaceWhiteballClicked;
        this.onHitpointOkClicked = onHitpointOkClicked;
	}
}

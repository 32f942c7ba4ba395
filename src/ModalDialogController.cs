/*
 * Shows modal dialogs one at a time from a queue. It dims the screen, draws a nine-patch
 * background, the dialog's own content and up to two buttons, and turns pointer input into button
 * presses, content events or outside-click dismissal. One lazily created instance is shared
 * through GetInstance. Each frame OnUpdate runs before Draw: it takes the first queued dialog,
 * lays out background, content and buttons from the renderer's requested size in UpdatePositions,
 * then reads touch or mouse input. A dialog leaves the queue when a pressed button is released
 * inside its area, on an allowed outside click, or through CancelDialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalDialogController
{
    public const float DEFAULT_DIALOG_WIDTH_AS_FRACTION_OF_SCREEN = 0.6f;
    public const float DEFAULT_DIALOG_HEIGHT_AS_FRACTION_OF_SCREEN = 0.5f;

    /// <summary>
    /// Created on the first GetInstance call; the constructor loads the atlas, white texture and
    /// skin, so that first call pays the loading cost.
    /// </summary>
    static ModalDialogController theOneAndOnly = null;

    readonly object syncLock = new object();

    private Texture2D backgroundTexture;
    NinePatch backgroundNinepatch;
    JKButton leftButton;
    JKButton rightButton;
	
    /// <summary>
    /// Inset applied to dialogRootRect with Shrink to give insideOfPaddingRect, which holds both
    /// the content area and the button row.
    /// </summary>
    Rect padding;
    Rect insideOfPaddingRect;

    Texture2D whiteTexture;
    /// <summary>
    /// Area covered by the dimming overlay in Draw; rebuilt in every UpdatePositions so it follows
    /// screen size changes.
    /// </summary>
    Rect fullscreenRect;

    /// <summary>
    /// Screen area of the current dialog; OnDown treats any press outside it as an outside click.
    /// </summary>
    Rect dialogRootRect = new Rect();
    GUISkin skin;
	
	JKButton downClickedButton = null; // which button was down clicked last

	List<ModalDialog> pendingDialogs;  // the first element is the one to be shown first
    ContentRenderer contentRenderer;

    public GraphicsForListDialog graphicsForListDialog;
    
    public ModalDialogController()
    {
        fullscreenRect = new Rect(0, 0, Screen.width, Screen.height);

        // Every nine-patch here is cut from the one modalDialog atlas, each with columns 15, 2 and
        // 15 wide and rows 16, 2 and 14 high in atlas pixels, so only the thin middle strips
        // stretch.
        SliceBuilder sliceBuilder = new SliceBuilder(AssetBundleLoader.Load("bundle0/UI/modalDialog") as Texture2D);
        backgroundNinepatch = new NinePatch(new Slice[]
            {
                sliceBuilder.MakeSlice(1 , 1 , 15, 16), sliceBuilder.MakeSlice(16, 1 , 2, 16), sliceBuilder.MakeSlice(18, 1 , 15, 16),
                sliceBuilder.MakeSlice(1 ,17 , 15,  2), sliceBuilder.MakeSlice(16,17 , 2,  2), sliceBuilder.MakeSlice(18,17 , 15,  2),
                sliceBuilder.MakeSlice(1 ,19 , 15, 14), sliceBuilder.MakeSlice(16,19 , 2, 14), sliceBuilder.MakeSlice(18,19, 15, 14)
            }
        );

        // Tinted through GUI.color in Draw to make the full-screen dim layer.
        whiteTexture = AssetBundleLoader.Load("bundle0/ui/white") as Texture2D;

        SetupButtons(sliceBuilder);
        graphicsForListDialog = new GraphicsForListDialog(sliceBuilder);
        
        padding = new Rect(10, 10, 10, 10);
		
        skin =  Resources.Load("PoolGuiSkin") as GUISkin;

        pendingDialogs = new List<ModalDialog>();
    }

	/// <summary>
	/// The left button is cut from the atlas region starting at x 35 and the right one from x 103;
	/// the normal and pressed cut-outs are identical within each pair.
	/// </summary>
	void SetupButtons(SliceBuilder sliceBuilder)
    {
        NinePatch buttonBackgroundNormal = new NinePatch(new Slice[]
           {	
               sliceBuilder.MakeSlice(103 , 1 , 15, 16), sliceBuilder.MakeSlice(118, 1 , 2, 16), sliceBuilder.MakeSlice(120, 1 , 15, 16),
               sliceBuilder.MakeSlice(103 , 17 , 15,  2), sliceBuilder.MakeSlice(118,17 , 2,  2), sliceBuilder.MakeSlice(120,17 , 15,  2),
               sliceBuilder.MakeSlice(103 , 19 , 15, 14), sliceBuilder.MakeSlice(118,19 , 2, 14), sliceBuilder.MakeSlice(120,19, 15, 14)
           }
        );
        NinePatch buttonBackgroundPressed = new NinePatch(new Slice[]
           {	
               sliceBuilder.MakeSlice(103 , 1 , 15, 16), sliceBuilder.MakeSlice(118, 1 , 2, 16), sliceBuilder.MakeSlice(120, 1 , 15, 16),
               sliceBuilder.MakeSlice(103 , 17 , 15,  2), sliceBuilder.MakeSlice(118,17 , 2,  2), sliceBuilder.MakeSlice(120,17 , 15,  2),
               sliceBuilder.MakeSlice(103 , 19 , 15, 14), sliceBuilder.MakeSlice(118,19 , 2, 14), sliceBuilder.MakeSlice(120,19, 15, 14)
           }
        );

        NinePatch buttonBackgroundNormalTwoButtons = new NinePatch(new Slice[]
           {	
               sliceBuilder.MakeSlice(35 , 1 , 15, 16), sliceBuilder.MakeSlice(50, 1 , 2, 16), sliceBuilder.MakeSlice(52, 1 , 15, 16),
               sliceBuilder.MakeSlice(35 , 17 , 15,  2), sliceBuilder.MakeSlice(50,17 , 2,  2), sliceBuilder.MakeSlice(52,17 , 15,  2),
               sliceBuilder.MakeSlice(35 , 19 , 15, 14), sliceBuilder.MakeSlice(50,19 , 2, 14), sliceBuilder.MakeSlice(52,19, 15, 14)
           }
        );
        NinePatch buttonBackgroundPressedTwoButtons = new NinePatch(new Slice[]
           {	
               sliceBuilder.MakeSlice(35 , 1 , 15, 16), sliceBuilder.MakeSlice(50, 1 , 2, 16), sliceBuilder.MakeSlice(52, 1 , 15, 16),
               sliceBuilder.MakeSlice(35 , 17 , 15,  2), sliceBuilder.MakeSlice(50,17 , 2,  2), sliceBuilder.MakeSlice(52,17 , 15,  2),
               sliceBuilder.MakeSlice(35 , 19 , 15, 14), sliceBuilder.MakeSlice(50,19 , 2, 14), sliceBuilder.MakeSlice(52,19, 15, 14)
           }
        );

        // The left button is bound to the positive action and the right one to the negative; the
        // placeholder labels are replaced every frame in UpdatePositions.
        leftButton = new JKButton("n/a", OnPositiveAction, buttonBackgroundNormalTwoButtons, buttonBackgroundPressedTwoButtons);
        rightButton = new JKButton("n/a", OnNegativeAction, buttonBackgroundNormal, buttonBackgroundPressed);
    }

    /// <summary>
    /// Runs the current dialog's negativeAction but does not remove the dialog itself.
    /// </summary>
    public void OnNegativeAction()
    { 
        GetCurrentDialog().negativeAction.Invoke();
    }

    /// <summary>
    /// Creates the instance if needed and reports a non-empty queue, which also counts dialogs
    /// waiting behind the visible one.
    /// </summary>
    public static bool AreThereAnyDialogsVisible()
    {
        ModalDialogController instance = GetInstance();
        return instance.AreAnyDialogsVisible();
    }
    
    /// <summary>
    /// Reached from OnDown for presses outside dialogRootRect. A dialog that refuses outside
    /// closing ignores the press; otherwise its negative action, if any, runs before the dialog is
    /// dequeued.
    /// </summary>
    public void OnOutsideClick()
    {
        ModalDialog currentDialog = GetCurrentDialog();
        if (currentDialog.CanBeClosedByOutsideClick())
        {
            if (currentDialog.negativeAction != null)
            {
                currentDialog.negativeAction.Invoke();
            }
            FinishCurrentDialog();
        }
    }
    /// <summary>
    /// List dialogs report their selection through positiveActionForList; any other content calls
    /// the parameterless positiveAction.
    /// </summary>
    public void OnPositiveAction()
    {
        var currentDialog = GetCurrentDialog();
        
        if (currentDialog.content is ListDialogContent)
        {
            var selectedIndexes = (currentDialog.content as ListDialogContent).GetSelectedIndexes();
            currentDialog.positiveActionForList.Invoke(selectedIndexes);
        }
        else
        {
            currentDialog.positiveAction.Invoke();
        }
    }

    public static ModalDialogController GetInstance()
    {
        if (theOneAndOnly == null)
            theOneAndOnly = new ModalDialogController();

        return theOneAndOnly;
    }

    /// <summary>
    /// Goes through GetInstance, so the dialog lands in the shared instance's queue whichever
    /// instance this is called on.
    /// </summary>
    public void Show(ModalDialog dialog)
    {
        GetInstance().AddDialog(dialog);
    }

    /// <summary>
    /// With an empty queue both layout and input are skipped, so presses then reach neither the
    /// buttons nor the content.
    /// </summary>
    public void OnUpdate()
    { 
        ModalDialog currentDialog = GetCurrentDialog();
        if (currentDialog == null)
        {
            return;
        }

        // Layout runs first, so contentRenderer and the button rects belong to this frame's dialog
        // before input is tested against them.
        UpdatePositions(currentDialog);
        HandleInput();
    }

    /// <summary>
    /// Only the touch with fingerId 0 counts; without it, mouse button 0 is used. One event is
    /// handled per frame, checked in the order down, up, held, so a frame that both presses and
    /// releases counts only as a press.
    /// </summary>
    void HandleInput()
    {
        bool isTouchActive = Input.touchCount > 0 && Input.GetTouch(0).fingerId == 0;
        bool isOldInputActive = !isTouchActive && 
            (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0));

        if (isTouchActive || isOldInputActive)
        {
            // For mouse input a default Touch stands in. Its default phase, Began, is neither
            // Ended nor Canceled, so hasGestureEnded falls through to the mouse test.
            Touch touch = isTouchActive ? Input.GetTouch(0) : new Touch();

            Vector2 position = GetCurrentPointerPosition(
                                    isTouchActive,
                                    touch,
                                    Input.mousePosition);

            if (IsTouchDown(isTouchActive, touch))
            {
                OnDown(position);
            }
            else if (hasGestureEnded(touch))
            {
                OnUp(position);
            }
            else if (IsBeingHeldDown(isTouchActive, touch))
            {
                OnMoved(position);
            }
        }
    }

    /// <summary>
    /// Drags are forwarded only after the content renderer accepted the press in OnDown.
    /// </summary>
    private void OnMoved(Vector2 position)
    {
        if (isContentRendererReceivingEvents)
        {
            contentRenderer.OnMoved(position);
        }
    }

    bool IsBeingHeldDown(bool isTouchActive, Touch touch)
    {
        return (isTouchActive && touch.phase == TouchPhase.Moved) ||
                Input.GetMouseButton(0);
    }

    /// <summary>
    /// Set when contentRenderer.OnDown returns true and cleared on every release in OnUp.
    /// </summary>
    bool isContentRendererReceivingEvents = false;
    /// <summary>
    /// Buttons are tested before the content, and the left button before the right. In the
    /// single-button layout both rects coincide, so the left button takes the press.
    /// </summary>
    void OnDown(Vector2 downPosition)
    {
        if (dialogRootRect.Contains(downPosition))
        {
            if (leftButton.IsTouchDownInsideArea(downPosition))
            {
                downClickedButton = leftButton;
                downClickedButton.OnDown();
            }
            else if (rightButton.IsTouchDownInsideArea(downPosition))
            {
                downClickedButton = rightButton;
                downClickedButton.OnDown();
            }
            else if (contentRenderer.OnDown(downPosition))
            {
                isContentRendererReceivingEvents = true;
            }
        }
        else
        {
            OnOutsideClick();
        }
    }

    /// <summary>
    /// The content renderer sees every release first, and a pending button press is resolved only
    /// when it declines. A button release finishes the dialog only if the button reports the
    /// pointer still inside its area.
    /// </summary>
    void OnUp(Vector2 position)
    {
        if (contentRenderer.OnUp(position))
        {
        }
        else if (downClickedButton != null)
        {
            bool isTouchInsideArea = downClickedButton.OnUp(position);
            downClickedButton = null;

            if (isTouchInsideArea)
                FinishCurrentDialog();
        }
        isContentRendererReceivingEvents = false;
    }

    /// <summary>
    /// A touch that ends or is cancelled, or a mouse button release, ends the gesture.
    /// </summary>
    static bool hasGestureEnded(Touch touch)
    {
        return ( touch.phase == TouchPhase.Ended || 
                 touch.phase == TouchPhase.Canceled || 
                 Input.GetMouseButtonUp(0) );
    }

    Vector2 GetCurrentPointerPosition(bool isTouchActive, Touch touch, Vector3 mousePosition)
    {
        Vector2 position = isTouchActive ? touch.position : new Vector2(mousePosition.x, mousePosition.y);
        // Input positions have their origin at the bottom-left while GUI rects start at the
        // top-left, so y is flipped for dialogRootRect.Contains. On an 800-pixel-tall screen, a
        // pointer at y 100 becomes 700.
        position.y = Screen.height - position.y;
        return position;
    }

    bool IsTouchDown(bool isTouchActive, Touch touch)
    {
        return (isTouchActive && touch.phase == TouchPhase.Began) ||
                Input.GetMouseButtonDown(0);
    }

    /// <summary>
    /// Rebuilds the whole layout every frame from the current screen size and the renderer's
    /// requested size, which is given as fractions of the screen.
    /// </summary>
    void UpdatePositions(ModalDialog currentDialog)
    {
        contentRenderer = currentDialog.GetRenderer();
        // The button row is 13% of the screen height, for example 104 pixels on an 800-pixel-tall
        // screen.
        float buttonHeight = Screen.height * .13f;
        fullscreenRect = new Rect(0,0,Screen.width, Screen.height);

        var boundInPercent = new Vector2(Screen.width, Screen.height);
        boundInPercent.Scale(contentRenderer.GetDialogSize());
        // Centres the dialog. On a 1000×800 screen with size (0.6, 0.5), the rect is 600×400 at
        // (200, 200).
        dialogRootRect = new Rect(
            Screen.width/2 - boundInPercent.x/2, 
            Screen.height/2 - boundInPercent.y/2, 
            boundInPercent.x, 
            boundInPercent.y);

        backgroundNinepatch.Update(dialogRootRect);

        insideOfPaddingRect = dialogRootRect.Shrink(padding);

        Rect contentRect = new Rect(insideOfPaddingRect);	// note: we assume that wherever we want to draw content, we want it to be within a safe area so that we won't overlap with the buttons below.
        // The content takes the padded area minus the button row; with a 104-pixel row, an inner
        // height of 380 leaves 276 for content.
        contentRect.height = insideOfPaddingRect.height - buttonHeight;
        contentRenderer.Update(contentRect);
		
        Rect leftButtonPosition = new Rect(insideOfPaddingRect);
        Rect rightButtonPosition = new Rect(insideOfPaddingRect);

        leftButtonPosition.y  = insideOfPaddingRect.y + contentRect.height;
        rightButtonPosition.y =  insideOfPaddingRect.y + contentRect.height;

        // && binds tighter than ||, so both buttons span the full width whenever there is no
        // positive action of either kind or no negative action, and they then share one rect.
        // Otherwise each takes half the width.
        if (currentDialog.positiveAction == null && currentDialog.positiveActionForList == null || currentDialog.negativeAction == null)
        {
            leftButtonPosition.x  = insideOfPaddingRect.x;
            rightButtonPosition.x = insideOfPaddingRect.x;

            leftButtonPosition.width  = insideOfPaddingRect.width;
            rightButtonPosition.width = insideOfPaddingRect.width;
        }
        else 
        {
            leftButtonPosition.x  = insideOfPaddingRect.x;
            rightButtonPosition.x = insideOfPaddingRect.x + insideOfPaddingRect.width / 2;

            leftButtonPosition.width  = insideOfPaddingRect.width/2;
            rightButtonPosition.width = insideOfPaddingRect.width/2;
        }

        leftButtonPosition.height  = buttonHeight;
        rightButtonPosition.height = buttonHeight;

        // A side the dialog does not define gets a null action.
        Action leftAction = currentDialog.positiveAction != null || currentDialog.positiveActionForList != null ? OnPositiveAction : (Action)null;
        Action rightAction = currentDialog.negativeAction != null ? OnNegativeAction : (Action)null;
        leftButton.OnUpdate(leftButtonPosition, currentDialog.positiveButtonLabel, leftAction);
        rightButton.OnUpdate(rightButtonPosition, currentDialog.negativeButtonLabel, rightAction);
    }

    /// <summary>
    /// Returns the head of the queue, or null when the queue is empty.
    /// </summary>
    ModalDialog GetCurrentDialog()
    {
        lock (syncLock)
        {
            return pendingDialogs.Count > 0 ? pendingDialogs[0] : null; 
        }
    }

    public void Draw()
    {
        // Nothing is drawn while the queue is empty.
        if (GetCurrentDialog() == null) return;

        // The overlay is drawn first, then GUI.color goes back to white so the background, content
        // and buttons are not tinted.
        GUI.color = DesignConstants.TRANSPARENT_BLACK;
        GUI.DrawTexture(fullscreenRect, whiteTexture);

		GUI.color = Color.white;

        backgroundNinepatch.Draw();

        // The skin applies to the content and buttons drawn after it and stays the active skin
        // afterwards.
        GUI.skin = skin;

        if (contentRenderer != null)
        {
            contentRenderer.Draw();
        }

        leftButton.Draw();
        rightButton.Draw();
    }

	/// <summary>
	/// Dialogs without a uniqueDialogId are always appended, even when an equal one is queued. With
	/// an id, the call is ignored if any queued dialog, shown or waiting, has the same id.
	/// </summary>
	private void AddDialog(ModalDialog dialog)
	{
        var wasUniqueDialogIdAdded = dialog.uniqueDialogId != null;

        if (wasUniqueDialogIdAdded)
        {
            foreach(var currentDialog in pendingDialogs)
            {
                var isAlreadyAdded = currentDialog.uniqueDialogId == dialog.uniqueDialogId;
                if(isAlreadyAdded){ return; }
            }
        }

        pendingDialogs.Add(dialog);
	}

	public bool AreAnyDialogsVisible()
	{
		return pendingDialogs.Count > 0;
	}
	
	/// <summary>
	/// Removes only the head; does nothing on an empty queue.
	/// </summary>
	void FinishCurrentDialog()
	{
        if (pendingDialogs.Count > 0)
            pendingDialogs.RemoveAt(0);
	}

    /// <summary>
    /// Removes every queued dialog with that id, including the one on screen, without running any
    /// of its actions.
    /// </summary>
    public void CancelDialog(ModalDialog.UniqueDialogId uniqueDialogIdToRemove)
    {
        pendingDialogs.RemoveAll (dlg => dlg.uniqueDialogId == uniqueDialogIdToRemove);
    }
}

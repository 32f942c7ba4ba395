/*
 * A nine-patch button whose visibility and click handler are refreshed by OnUpdate each frame; a
 * null handler hides it and makes it ignore touches. OnDown shows the pressed patch, and OnUp
 * restores the normal patch and fires the handler only when the release lands inside the button.
 */
using UnityEngine;
using System;

public class JKButton {
    private Rect rect = new Rect();
    private Texture2D backgroundTexture;

    private string label;
    private NinePatch backgroundNinepatchNormal;
    private NinePatch backgroundNinepatchPressed;
    private Action clickedAction;
    private bool isHeldDown;
    private NinePatch backgroundNinepatch;
    private GUIStyle textStyle;

    public JKButton(string label, Action clickedAction, NinePatch normal, NinePatch pressed) {
        // The label must be non-null, because it is upper-cased here and in OnUpdate.
        this.label = label.ToUpper();
        this.clickedAction = clickedAction;
        this.backgroundNinepatchPressed = pressed;
        this.backgroundNinepatchNormal = normal;
        this.backgroundNinepatch = normal;
        this.textStyle = new GUIStyle();
        this.textStyle.normal.textColor = DesignConstants.BUTTON_TEXT_COLOR;
        this.textStyle.alignment = TextAnchor.MiddleCenter;
    }

    public void Draw() {
        if (this.clickedAction == null) {
            return; 
        }
        backgroundNinepatch.Draw();
        GUI.Label(rect, label, textStyle);
    }

    public bool IsTouchDownInsideArea(Vector2 pointerPosition) {
        return this.clickedAction != null && rect.Contains(pointerPosition);
    }
	
	public void OnGestureEnding(bool isBallInHand) {}

    /// <summary>
    /// Rect and label change only while a handler is set, so a hidden button keeps its last layout.
    /// Only the patch currently shown gets the new bounds, so the pressed patch is sized only by
    /// OnUpdate calls made while it is showing.
    /// </summary>
    public void OnUpdate(Rect rect, string label, Action clickedAction) {
        this.clickedAction = clickedAction;
        if (clickedAction != null) {
            this.rect = rect;
            this.backgroundNinepatch.Update(rect);
            this.label = label.ToUpper();
        }
    }

    /// <summary>
    /// Shows the label in an alert and does not run clickedAction, which only OnUp invokes.
    /// </summary>
    public void OnClick() {
		GuiAlert.Show(label);
    }

    public void OnDown() {
        this.backgroundNinepatch = backgroundNinepatchPressed;
    }

    public bool OnUp(Vector2 pos) {
        backgroundNinepatch = backgroundNinepatchNormal;
        if (this.clickedAction != null && this.rect.Contains(pos)) {
            this.clickedAction();
            return true;
        }
        return false;
    }
}

/*
 * Describes one modal dialog: its content, button labels and actions, an optional id and whether
 * outside clicks may close it. Text constructors build SimpleTextDialogContent and list
 * constructors build ListDialogContent. Each constructor creates the content's renderer once, and
 * GetRenderer returns that same instance, so renderer state lasts as long as the dialog. Setters
 * return the dialog so calls can be chained.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModalDialog {
    bool forceButtonClick;
    public UniqueDialogId? uniqueDialogId;
    public enum UniqueDialogId {
        rematchRequestDialog,
        joinGameDialog
    }
    
    public DialogContent content { get; private set; }
    public System.Action positiveAction { get; private set; }
    public string positiveButtonLabel { get; private set; }
    public Action negativeAction { get; private set; }
    public string negativeButtonLabel { get; private set; }

    private ContentRenderer contentRenderer;
    public Action<List<int>> positiveActionForList;

    public ModalDialog(string contentText, UniqueDialogId dialogId) {
        this.content = new SimpleTextDialogContent(contentText);
        this.contentRenderer = content.GetRenderer();
        this.uniqueDialogId = dialogId;
    }

    public ModalDialog(string contentText) {
        this.content = new SimpleTextDialogContent(contentText);
        this.contentRenderer = content.GetRenderer();
        this.uniqueDialogId = null;
    }

    /// <summary>
    /// An untitled, multi-selection list.
    /// </summary>
    public ModalDialog(string[] listItems) : this(null, listItems, false) {}
    public ModalDialog(string titleText, string[] listItems, bool allowOnlyOneSelection) {
        this.content = new ListDialogContent(titleText, listItems, allowOnlyOneSelection);
        this.contentRenderer = content.GetRenderer();
        this.uniqueDialogId = null;
    }

    /// <summary>
    /// positiveActionForList takes a List of int, the type GetSelectedIndexes returns. It shares
    /// positiveButtonLabel with SetPositiveAction, so whichever is called later sets the label.
    /// </summary>
    public ModalDialog SetPositiveActionForListDialog(string buttonLabel, System.Action<List<int>> action) {
        this.positiveActionForList = action;
        this.positiveButtonLabel = buttonLabel;
        return this;
    }

    public ModalDialog SetPositiveAction(string buttonLabel, System.Action action) {
        this.positiveAction = action;
        this.positiveButtonLabel = buttonLabel;
        return this;
    }

    public ModalDialog SetPositiveAction(string buttonLabel) {
        // Label-only overloads install a no-op action, so the action is non-null after either
        // overload.
        return SetPositiveAction(buttonLabel, () => {});
    }

    public ModalDialog SetNegativeAction(string buttonLabel, System.Action action) {
        this.negativeAction = action;
        this.negativeButtonLabel = buttonLabel;
        return this;
    }
    public ModalDialog SetNegativeAction(string buttonLabel) {
        return SetNegativeAction(buttonLabel, () => { });
    }

    /// <summary>
    /// After this call, CanBeClosedByOutsideClick returns false.
    /// </summary>
    public ModalDialog ForceButtonClick() {
        this.forceButtonClick = true;
        return this;
    }
    public bool CanBeClosedByOutsideClick() {
        return !forceButtonClick;
    }

    public ContentRenderer GetRenderer() {
        return this.contentRenderer;
    }
}

/*
 * Shows a multi-select list dialog at start and on each press of a corner GUI button, and passes
 * the picked entries, joined by "|", to L.i. The dialog controller is fetched in Awake and driven
 * from Update and OnGUI.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogTest : MonoBehaviour {

	private ModalDialogController modalDialogController;
	private string[] theList;

	private void Awake() {
		modalDialogController = ModalDialogController.GetInstance();
	}

	private void Start () {
		theList = new string[] {"One 11111", "Two 222222", "Three 33333", "Five 5555", "One 11111", "Two 222222", "Three 33333", "Five 5555", "Two 222222", "Three 33333", "Five 5555"};
		ShowDialog();
	}

	private void ShowDialog() {
		ModalDialogController.GetInstance().Show(new ModalDialog(theList).SetPositiveActionForListDialog("Done!", OnPickedFromList).SetNegativeAction("Cancel"));
	}

	private void OnPickedFromList(List<int> pickedItems) {
		List<string> arr = new List<string>();
		// The callback receives indices, so the repeated entries in theList stay distinguishable.
		foreach (int i in pickedItems) {
			arr.Add(theList[i]);
		}

		L.i (string.Join("|", arr.ToArray()));
	}

	private void Update () {
		if (modalDialogController != null) {
			modalDialogController.OnUpdate();
		}
	}

	private void OnGUI()
	{
		if (GUI.Button(GuiTools.GetRelativeRect(0, 0, 0.1f, 0.1f), "Show dlg")) {
			ShowDialog();
		}

		if (modalDialogController != null)
			modalDialogController.Draw();
	}
}

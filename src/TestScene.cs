/*
 * Exercises Surreal's list box from a button drawn in OnGUI. Pressing the button hides it and
 * opens a list of sample names, and TestListbox logs the chosen indices and names. The first
 * answer switches to multi-select, and a later one loads the people texture before the button
 * comes back.
 */
using UnityEngine;
using static Hotspot;

public class TestScene : MonoBehaviour
{
	private Texture2D t2dButton;
	private Texture2D t2dPeople;
	private bool bButtonVisible = true;
	private Rect rButton;
	private bool bMultiSelect = false;
	private string[] astrItems;

	void Start()
	{

		t2dButton = Surreal.ResourcesLoad("bundle0/ui/DialogButton0") as Texture2D;
		rButton = new Rect(100, Screen.height - 200, 200, 100);
		// Splitting on ";" gives 42 entries, which the indices returned by the list box are looked
		// up in.
		astrItems = @"Sample Friend 1;Sample Friend 2;Sample Friend 3;Sample Friend 4;Sample Friend 5;Sample Friend 6;Sample Friend 7;Sample Friend 8;Sample Friend 9;Sample Friend 10;Sample Friend 11;Sample Friend 12;Sample Friend 13;Sample Friend 14;Sample Friend 15;Sample Friend 16;Sample Friend 17;Sample Friend 18;Sample Friend 19;Sample Friend 20;Sample Friend 21;Sample Friend 22;Sample Friend 23;Sample Friend 24;Sample Friend 25;Sample Friend 26;Sample Friend 27;Sample Friend 28;Sample Friend 29;Sample Friend 30;Sample Friend 31;Sample Friend 32;Sample Friend 33;Sample Friend 34;Sample Friend 35;Sample Friend 36;Sample Friend 37;Sample Friend 38;Sample Friend 39;Sample Friend 40;Sample Friend 41;Sample Friend 42".Split(';');
	}

	void OnGUI() {

		if (bButtonVisible) {
			Graphics.DrawTexture(rButton, t2dButton);
			if (Surreal.opi.Button(rButton)) {
				bButtonVisible = false;
				// The button is hidden while the list box is open and shown again in TestListbox.
				Surreal.ShowListbox(TestListbox, "Choose your friends", null, "73249", t2dPeople, astrItems, bMultiSelect, SurrealListbox.ListBoxInit.None);
			}
		}

	}

	void TestMsgBox(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice) {

	}

	void TestListbox(string strKey, int iItemCount, int[] aiChoices) {
		string choices = string.Empty;
		string choicenames = string.Empty;
		string delimit = string.Empty;
		if (aiChoices == null) {
			choices = "Cancelled";
		}
		else {
			for (int i = 0; i < aiChoices.Length; i++) {
				choices = choices + delimit + aiChoices[i].ToString();
				choicenames = choicenames + delimit + astrItems[aiChoices[i]];
				delimit = ", ";
			}

			// The first non-cancelled answer switches later boxes to multi-select; after that,
			// each answer loads the atlas used for the next box.
			if (bMultiSelect == false) {
				bMultiSelect = true;
			}
			else {
				t2dPeople = Surreal.ResourcesLoad("bundle0/ui/ExampleFriendsAtlas.64") as Texture2D;
			}
		}

		Debug.Log("Got a listbox event, itemcount:" + iItemCount + ", got: " + choices);
		Debug.Log(choicenames);
		Surreal.CloseListbox(TestListbox);
		bButtonVisible = true;
	}

	private void Update()
	{
		// Logs each frame whether a Surreal dialog is open.
		Debug.Log(Surreal.IsDialogOpen());
	}
}

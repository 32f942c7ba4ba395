using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// This class displays the maya/walk-away/resign button.
// When the player clicks on one of the buttons, the corresponding events will be invoked.
public class BillardCornerMenu {
	/// <summary>
	/// The numeric values set the on-screen order, because GetMenuOptionsArray walks Enum.GetValues
	/// in ascending order: walkAway, resign, separator, then the four camera buttons.
	/// </summary>
	public enum Button {
		walkAway = 0,
		resign = 1,
		lineBreak = 2,
		cue = 3,
		hitpoint = 4,
		birdsEye = 5,
		free = 6
	};

	/// <summary>
	/// lineBreak marks a separator entry, not a clickable button.
	/// </summary>
	public enum State {
		visible,
		invisible,
		lineBreak
	} 

	/// <summary>
	/// Each value is the cell index of that button's icon in the atlas texture.
	/// </summary>
	public enum ButtonAtlasPositions {
		cue = 0,
		hitpoint = 1,
		birdsEye = 2,
		free = 3,
		walkAway = 4,
		resign = 5
	}

	private GameObject billiardGameTable;

	private Texture2D buttonsTextureAtlas;
	/// <summary>
	/// Every Button must have an entry here, or the indexer in GetMenuOptionsArray throws
	/// KeyNotFoundException. The constructor fills all seven.
	/// </summary>
	public Dictionary<Button, State> buttonStates;
	public Dictionary<Button, int> buttonMenuPositons;
	/// <summary>
	/// The values must be unique per button, because OnMenuItemClicked maps a clicked atlas index
	/// back to its Button by value.
	/// </summary>
	public Dictionary<Button, int> buttonAtlasPositons;

	private Action<CameraController.CameraMode, bool> switchToCameraMode;
	private Action resignAction;
	private Action walkAwayAction;
	private Action<Button> broadcastShotReaction;

	private HitPointPickerController hitPointPickerController;

	public BillardCornerMenu() {
		buttonsTextureAtlas = AssetBundleLoader.Load("bundle0/UI/Menu/BilliardsAtlas") as Texture2D;

		if (buttonsTextureAtlas == null) {
			Debug.LogError("Billiard menu atlas texture not found.");
		}

		billiardGameTable = GameObject.Find("BilliardGameTable");

		if (billiardGameTable == null) {
			Debug.LogError("BilliardGameTable game object not found.");
		}

		//All visible buttons, we should hide some if the user is not allowed to interact.
		buttonStates = new Dictionary<Button, State> ();
		buttonStates [Button.walkAway] = State.visible;
		buttonStates [Button.resign] = State.visible;
		buttonStates [Button.cue] = State.visible;
		buttonStates [Button.hitpoint] = State.visible;
		buttonStates [Button.lineBreak] = State.lineBreak;
		buttonStates [Button.birdsEye] = State.visible;
		buttonStates [Button.free] = State.visible;

		buttonAtlasPositons = new Dictionary<Button, int> ();
		buttonAtlasPositons [Button.cue] = (int)ButtonAtlasPositions.cue;
		buttonAtlasPositons [Button.hitpoint] = (int)ButtonAtlasPositions.hitpoint;
		buttonAtlasPositons [Button.birdsEye] = (int)ButtonAtlasPositions.birdsEye;
		buttonAtlasPositons [Button.free] = (int)ButtonAtlasPositions.free;
		// -1 is passed through to the menu for the separator. It must not collide with any real
		// atlas cell, or the reverse lookup on click would pick the wrong button.
		buttonAtlasPositons [Button.lineBreak] = -1;
		buttonAtlasPositons [Button.walkAway] = (int)ButtonAtlasPositions.walkAway;
		buttonAtlasPositons [Button.resign] = (int)ButtonAtlasPositions.resign;
	}

	// Show the billard corner menu.
	public void Show() {
		// The indices are rebuilt from buttonStates on every call, so role changes take effect
		// only after the next Show.
		int[] indices = GetMenuOptionsArray ();

		//The menu bar is setup in the reverse order as the order they are clicked.
		//This is because the menu moves to the left as new menu items get clicked.

		Surreal.menu.OpenMenu (billiardGameTable, 
			null,                          //No background for the menu, the user can still interact with the game/avatars.      
			buttonsTextureAtlas, 
			indices,
			OnMenuItemClicked,
			string.Empty);

		var avatar = GameObject.Find ("Avatars/" + Hotspot.SurrealPlayerName);
		var navComponet = avatar.GetComponent<SurrealNavAgent> ();

		if (navComponet != null) {
			navComponet.CurrentGameIcon = buttonsTextureAtlas;
		}
	}

	// Returns only the buttons that are visible or lineBreak, so the user could not access the invisible ones.
	private int[] GetMenuOptionsArray() {
		// Hidden buttons are left out entirely rather than disabled, so the menu never has a cell
		// to click for them.
		List<int> items = new List<int>();

		var buttons = Enum.GetValues( typeof( Button ) );

		foreach (int button in buttons) {
			Button currentButton = (Button)button;
			State info = buttonStates [currentButton];

			if (info == State.visible || info == State.lineBreak) {
				items.Add (buttonAtlasPositons [currentButton]);
			}
		}

		return items.ToArray ();
	}
	
	// Hide the billard corner menu.
	public void Hide() {
		Surreal.menu.HideMenu ();
	}
	
	// Called when the user clicks on one of the billard menu buttons.
	private void OnMenuItemClicked( GameObject goMenuFocus, int atlasIndex ) {
		// This matches by atlas index, which is the value the menu hands back on a click.
		var buttonData = buttonAtlasPositons.FirstOrDefault(x => x.Value == atlasIndex);
		Button button = buttonData.Key;

		// Any open hit-point picking is closed before the clicked action runs, so only one
		// interaction mode is active.
		if (hitPointPickerController.enabled) {
			hitPointPickerController.enabled = false;
		}
		
		switch (button) {
		case Button.cue:
			TryToGoToCueCamera ();
			break;
		case Button.free:
			switchToCameraMode (CameraController.CameraMode.free, true);
			break;
		case Button.birdsEye:
			switchToCameraMode (CameraController.CameraMode.birdsEye, true);
			break;
		case Button.hitpoint:
			hitPointPickerController.TryToEnterHitpointPickingMode ();
			break;
		case Button.resign:
			resignAction ();
			break;
		case Button.walkAway:
			walkAwayAction ();
			break;
		}
	}
	
	// Try to go to the cue and switch to the cue camera.
	private void TryToGoToCueCamera() {
		L.i ("TryToGoToCueCamera");

		//Try to switch to the cue camera mode.
		switchToCameraMode (CameraController.CameraMode.cue, true);
	}
	
	#region Setters for the callbacks.
	public void SetCameraSwitchAction(Action<CameraController.CameraMode, bool> switchToCameraMode) {
		this.switchToCameraMode = switchToCameraMode;
	}

	internal void SetBroadCastShotReaction(Action<Button> action) {
		this.broadcastShotReaction = action;
	}

	internal void SetResignAction(Action action) {
		this.resignAction = action;
	}

	internal void SetWalkAwayAction(Action action) {
		this.walkAwayAction = action;
	}

	internal void SetHitpointPickerController(HitPointPickerController hitPointPickerController) {
		this.hitPointPickerController = hitPointPickerController;
	}
	#endregion

	#region Surreal menu proxies
	internal bool IsOpen() {
		return Surreal.menu.IsOpen();
	}

	internal bool IsTouchInCorner(Vector2 pointerPosition) {
		// Flips y from Unity's bottom-left screen origin to the top-left origin of the menu hit
		// test. For example, with a height of 1080, a y of 100 becomes 980.
		pointerPosition.y = Screen.height - pointerPosition.y;
		return Surreal.menu.IsInsideCornerButton (pointerPosition);
	}
	#endregion

	#region Player role based menu item assignment
	/// <summary>
	/// Observers cannot shoot, so the cue and hit-point buttons are hidden. The cameras, walk away
	/// and resign stay available.
	/// </summary>
	internal void SwitchToObserverMode() {
		// None of the role methods touch lineBreak, so the separator stays in the menu in every
		// role.
		buttonStates [BillardCornerMenu.Button.cue] = BillardCornerMenu.State.invisible;
		buttonStates [BillardCornerMenu.Button.hitpoint] = BillardCornerMenu.State.invisible;
		buttonStates [BillardCornerMenu.Button.birdsEye] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.free] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.walkAway] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.resign] = BillardCornerMenu.State.visible;
		// Show reopens the menu so the new button set appears at once.
		Show ();
	}

	internal void SwitchToPlayerMode() {
		buttonStates [BillardCornerMenu.Button.cue] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.hitpoint] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.birdsEye] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.free] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.walkAway] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.resign] = BillardCornerMenu.State.visible;
		Show ();
	}

	/// <summary>
	/// While the ball is in hand, the cue and hit-point buttons are hidden until the ball is
	/// placed.
	/// </summary>
	internal void SwitchToBallInHandMode() {
		buttonStates [BillardCornerMenu.Button.cue] = BillardCornerMenu.State.invisible;
		buttonStates [BillardCornerMenu.Button.hitpoint] = BillardCornerMenu.State.invisible;
		buttonStates [BillardCornerMenu.Button.birdsEye] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.free] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.walkAway] = BillardCornerMenu.State.visible;
		buttonStates [BillardCornerMenu.Button.resign] = BillardCornerMenu.State.visible;
		Show ();
	}
	#endregion
}

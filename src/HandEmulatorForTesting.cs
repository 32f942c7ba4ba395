/*
 * Lets an inspector-toggled bool stand in for a hand gesture on the menu. Each frame Update finds
 * the first set flag in a fixed order, makes the matching menu call and clears that flag, so the
 * action runs once. Only one flag is handled per frame, so several flags set together are consumed
 * over successive frames.
 */
using UnityEngine;
using PelriRa.Table;

public class HandEmulatorForTesting : MonoBehaviour {

	public bool OpenMenu;
	public bool CloseMenu;
	public bool Social;
	public bool LeftCatalogArrow;
	public bool RightCatalogArrow;
	public bool TouchSocialItem;
	public bool CloseMenuPane;
	public bool Club;
	public bool ConfirmChoice;
	public bool CancelChoice;
	public bool Dinos;
	public PelriRa.Menu menu;
	public ShareItem shareItem;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
		// With no menu assigned, set flags stay set and are handled once a menu is assigned.
		if(menu == null)
		{
			return;
		}
		if(OpenMenu)
		{
			menu.GoToPage(PelriRa.Menu.MenuPage.Main);
			OpenMenu = false;
		}
		else if(CloseMenu)
		{
			menu.GoToPage(PelriRa.Menu.MenuPage.None);
			CloseMenu = false;
		}
		else if(Social)
		{
			menu.GoToPage(PelriRa.Menu.MenuPage.Social);
			Social = false;
		}
		else if(LeftCatalogArrow)
		{
			menu.ScrollEm(false);
			LeftCatalogArrow = false;
		}
		else if(RightCatalogArrow)
		{
			menu.ScrollEm(true);
			RightCatalogArrow = false;
		}
		else if(TouchSocialItem)
		{
			TouchSocialItem = false;
			// The phone background changes only outside scenes whose name contains "selection",
			// compared case-insensitively.
			if(!Application.loadedLevelName.ToLower().Contains("selection"))
			{
				menu.vShopScroller.PhoneBackgroundSetter("contacts");
			}
		}
		else if(CloseMenuPane)
		{
			menu.GoToPage(PelriRa.Menu.MenuPage.Main);
			CloseMenuPane = false;
		}
		else if(Club)
		{
			menu.GoToPage(PelriRa.Menu.MenuPage.Club);
			Club = false;
		}
		else if(ConfirmChoice)
		{
			ConfirmChoice = false;
		}
		else if(CancelChoice)
		{
			CancelChoice = false;
		}
		else if(Dinos)
		{
			menu.GoToPage(PelriRa.Menu.MenuPage.Dinos);
			Dinos = false;
		}
	}
}

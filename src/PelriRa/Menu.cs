/*
 * Drives a VR menu whose pages are the MenuPage values and which responds to button distance,
 * gaze, keys, gamepad, touchpad, head tilt and mouse. Awake wires up the buttons, the panels and
 * the button set for each page. Start hooks touchpad and Cardboard input and, in a selection
 * scene, waits for character data before showing avatars. Update turns input into highlight moves
 * and selections, and GoToPage is the single page switch: it swaps icons, can leave the level,
 * fades buttons and panels, and enables gestures and sub-pages. The icons on the three main
 * buttons also carry state: the Social, Dinos, Club and Confirm pages read them to decide whether
 * to ask for confirmation, where to go or whether to restore the main menu. Ball types unlock as a
 * hit count saved in PlayerPrefs grows, and the club button cycles through the unlocked ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using JsonFx.Json;
using UnityEngine;
using PelriRa.Buttons;
using PelriRa.Gestures;
using PelriRa.Table;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace PelriRa
{
    /// <summary>
    /// Main controller for our sample menu.
    /// </summary>
	public class Menu : MonoBehaviour
    {
        /// <summary>
        /// The different pages that this menu can show.
        /// </summary>
        public enum MenuPage
        {
            /// <summary>
            /// Every value needs an entry in vPageMap, because GoToPage indexes that dictionary by
            /// the current page; Awake adds all nine.
            /// </summary>
            None 	= 0,
            Main 	= 1,
            Social 	= 100,
            Club 	= 200,
            Dinos 	= 300,
            FacebookContacts = 400,
            TwitterContacts = 500,
            PhoneContacts = 600,
            Confirm = 1000
        }

        // Animation names for our menu.
        private const string AnimOpen 	= "VR_UI_open";
        /// <summary>
        /// Queued behind AnimOpen whenever Main, Confirm or FacebookContacts opens, so it starts
        /// once the opening clip ends.
        /// </summary>
        private const string AnimLoop 	= "VR_UI_loop_noscale";
        private const string AnimShop 	= "VR_UI_shop_noscale";
        private const string AnimShare 	= "VR_UI_share_noscale";
        private const string AnimMove 	= "VR_UI_move_noscale";
		/// <summary>
		/// Character data from DemoCharResults keyed by FuseChar; a later entry with the same
		/// FuseChar replaces an earlier one, and ScrollEm matches SelectionAvatars names against
		/// these keys.
		/// </summary>
		private  Dictionary<string, DemoRoomChar> avidic;
		/// <summary>
		/// Deserialized reply whose avis list fills avidic; it stays null when the reply was empty.
		/// </summary>
		public DemoRoomChars ouravis;
		/// <summary>
		/// Set by SDK_OnTrigger; Update clears it only inside its select-press branch, so outside
		/// the selection scene it stays set until some other select press runs that branch.
		/// </summary>
		private bool bCardboardTrigger = false;
		/// <summary>
		/// Touchpad flags are set by HandleTouchHandler and read by Update; each stays true until
		/// OVRTouchEventReset clears all five together.
		/// </summary>
		private bool bOVRTouchPadTap = false;
		private bool bOVRTouchPadSwipeLeft = false;
		private bool bOVRTouchPadSwipeRight = false;
		private bool bOVRTouchPadSwipeUp = false;
		private bool bOVRTouchPadSwipeDown = false;
		/// <summary>
		/// Time of the latest touchpad event of any kind; a tap counts only when more than 0.3
		/// seconds have passed since it.
		/// </summary>
		private float fLastOVREvent = 0;
		private float fNearClipPlane = .3f;
		/// <summary>
		/// Set when the Main page opens; Update ignores select presses until more than one second
		/// has passed since then.
		/// </summary>
		public float fTimeMenuOpened = 0f;
		/// <summary>
		/// Set when a mouse click hits the exit button and closes the menu.
		/// </summary>
		public float fTimeMenuClosed = 0f;
		/// <summary>
		/// Start runs ScrollOurCharacters only when this is true in a selection scene.
		/// </summary>
		private bool bOpenedByCardboardCam = false;
		/// <summary>
		/// Set by DemoCharResults; Start polls it every 0.1 seconds before building the selection
		/// page.
		/// </summary>
		private bool bAvisLoaded = false;
		/// <summary>
		/// True when the loaded level name contains "selection"; it switches Update, ScrollEm and
		/// the touchpad handling to avatar choosing.
		/// </summary>
		private bool bCharacterSelectionScene = false;
		/// <summary>
		/// Numeric id, 1 to 14, of the ball type in use when the club page is entered; it keeps its
		/// last value when CurrentBallType matches none of the ids.
		/// </summary>
		private int iOldBall = 1;
		/// <summary>
		/// Recomputed in every Update as the menu position minus the current avatar's position.
		/// </summary>
		public Vector3 OffsetToStar = new Vector3();
		public Transform trPhone;
		public Transform trPhoneRinger;
		public Transform twitterBird;
		public Transform twitterIcon;

		public int CurrentGameLevel;
		public bool ShowProgressForNearestItemOnly = true;
		public Texture2D icon_phone;
		public Texture2D icon_dinos;
		public Texture2D icon_club;
		public Texture2D icon_pool;
		public Texture2D icon_yes;
		public Texture2D icon_no;
		public Texture2D icon_ball;
		public Texture2D icon_snow;
		public Texture2D icon_snowball;
		public Texture2D icon_tennisball;
		public Texture2D icon_basketball;
		public Texture2D icon_baseball;
		public Texture2D icon_beachball;
		public Texture2D icon_soccerball;
		public Texture2D icon_balloon;
		public Texture2D icon_paperplane;
		public Texture2D icon_woodplane;
		public Texture2D icon_rocket;
		public Texture2D icon_happy;
		public Texture2D icon_sad;
		public Texture2D icon_love;
		public Texture2D icon_angry;
		public Texture2D message_contact_busy;
		public Texture2D message_invite_sent;
		public Texture2D[] fake_people;
		public Texture2D[] fake_tweets;
		/// <summary>
		/// Candidate avatars for the selection scene; element 0 fixes the pose that every shown
		/// avatar is moved to, and their names are matched against avidic keys and the Leap cases
		/// in ScrollEm.
		/// </summary>
		public Transform[] SelectionAvatars;
		public Transform CenterButton;
		public AudioSource OpenSelectClose;
		public AudioSource ScrollItem;
        /// <summary>
        /// Duration for button fades, the panel fade-out and enabling the sub-pages; FadeOutPanels
        /// divides elapsed milliseconds by it.
        /// </summary>
        public float TransitionMilliseconds = 1000f;
		/// <summary>
		/// The club button's world position, saved by PositionMenuInFrontOfEyes; GoToPage moves the
		/// button back here on every page except Confirm. Vector3.zero means nothing has been saved
		/// yet.
		/// </summary>
		public Vector3 vCenterButtonPosition = Vector3.zero;
		private bool bAlreadyPositioned = false;
		/// <summary>
		/// Eye transform, found once in Update; PositionMenuInFrontOfEyes does nothing while it is
		/// null.
		/// </summary>
		private Transform trCenter;
		/// <summary>
		/// Pose of SelectionAvatars[0], captured in Awake; ScrollEm moves whichever avatar it shows
		/// to this spot.
		/// </summary>
		Vector3 IdealAvatarPosition = Vector3.zero;
		Quaternion IdealAvatarRotation = Quaternion.identity;
		/// <summary>
		/// LeftSide value from the previous frame, so the stick triggers a move only when it leaves
		/// zero.
		/// </summary>
		float fPreviousLeftStick = 0;
		/// <summary>
		/// Index of the avatar ScrollEm last showed, -1 until one is shown; GoToPage uses it to
		/// name the chosen avatar.
		/// </summary>
		private int iActualAviToUse = -1;

        private Animation vMenuAnim;
        /// <summary>
        /// Every BaseButton under this object, collected once in Awake; each per-page array holds
        /// buttons from this set.
        /// </summary>
        private BaseButton[] vAllButtons;

        private OpenMenuGesture vOpenMenuGesture;
        private SwipeShopGesture vSwipeShopGesture;

        // Store the three main category buttons so we can also
        // update the "currently selected button" on them.
        public MenuButton vMenuButtonSocial;
        /// <summary>
        /// Besides the highlight, the textures on these three buttons encode what pressing them
        /// means, and GoToPage both writes and reads them.
        /// </summary>
        public MenuButton vMenuButtonClub;
        public MenuButton vMenuButtonDinos;

        // Stores what buttons appear on each page.
        private IDictionary<MenuPage, BaseButton[]> vPageMap;

        //Stores all panels
        private GameObject[] vPanels;

        /// <summary>
        /// Found in Awake; scrolls one step per ScrollEm call and is enabled only on the Social
        /// page.
        /// </summary>
        public ShopScroller 	vShopScroller;
        /// <summary>
        /// Enabled only on the Club page.
        /// </summary>
        private SharePusher 	vSharePusher;
        /// <summary>
        /// Enabled on the Social page, and never toggled in levels whose name contains "selection".
        /// </summary>
        private SocialPhone		vSocialPhone;

        // Our current menu page
		public MenuPage vCurrPage = MenuPage.None;

		/// <summary>
		/// Step counter for ScrollEm. It wraps only when going left below zero, so going right it
		/// can grow past the avatar count and is reduced with modulo.
		/// </summary>
		int iCurrentAvatarCounter = 0;
		/// <summary>
		/// Drone the avatar rides, found in Update by name; LateUpdate re-places the menu while it
		/// moves.
		/// </summary>
		public FlyingDroneScript fds;
        /// <summary>
        /// Set by a select press in the selection scene; GoToPage on the Social page applies the
        /// shown avatar only once this is true.
        /// </summary>
        public bool bAvatarChosen = false;
        // Alpha for panels, used for fadein.
        private float vPanelAnim 			= 0;
        /// <summary>
        /// Full scales for vPanels, matched by index; UpdatePanels multiplies only the y component
        /// by vPanelAnim.
        /// </summary>
        private Vector3[] vPanelScales;

        /// <summary>
        /// Runs before Start and while the buttons are still active; GameObject.Find only returns
        /// active objects, so GetButton depends on this timing.
        /// </summary>
        public void Awake ()
        {
			avidic = new Dictionary<string, DemoRoomChar>();

            // Seeds Unity's random generator from the clock, truncating the tick count to int.
            Random.seed = (int)System.DateTime.Now.Ticks;
            // Find our animation object.
            vMenuAnim = gameObject.GetComponent<Animation>();
            // Save references to all buttons
            vAllButtons = gameObject.GetComponentsInChildren<BaseButton>();
            // Gestures
            vOpenMenuGesture = gameObject.GetComponent<OpenMenuGesture>();
            vSwipeShopGesture = gameObject.GetComponent<SwipeShopGesture>();
            // Pages
            vShopScroller = gameObject.GetComponentInChildren<ShopScroller>();
            vSharePusher = gameObject.GetComponentInChildren<SharePusher>();
			vSocialPhone = gameObject.GetComponentInChildren<SocialPhone>();
            // Grab buttons
            BackButton back = GetButton<BackButton>("menuback");
            vMenuButtonSocial = GetButton<MenuButton>("social");
            vMenuButtonClub = GetButton<MenuButton>("club");
            vMenuButtonDinos = GetButton<MenuButton>("dinos");
            // Create our page map
            vPageMap = new Dictionary<MenuPage, BaseButton[]>();
            // Build out the mapping of buttons to menu pages
            vPageMap.Add(MenuPage.None, new BaseButton[] {
				});

            // Main, Confirm and the three contact pages list the same four buttons, so switching
            // among them starts no button fade.
            vPageMap.Add(MenuPage.Main, new BaseButton[] {
                vMenuButtonSocial, vMenuButtonClub, vMenuButtonDinos, GetButton<MenuButton>("exit"),
				});

			vPageMap.Add(MenuPage.Confirm, new BaseButton[] {
				vMenuButtonSocial, vMenuButtonClub, vMenuButtonDinos, GetButton<MenuButton>("exit"),
				});

            // Order matters here: Awake subscribes HandleArrowSelect to indices 0 and 1, and that
            // handler casts to ArrowButton.
            vPageMap.Add(MenuPage.Social, new BaseButton[] {
                GetButton<ArrowButton>("leftarrow_base"), GetButton<ArrowButton>("rightarrow_base"),back
            });

            vPageMap.Add(MenuPage.Club, new BaseButton[] {
                back
            });
            vPageMap.Add(MenuPage.Dinos, new BaseButton[] {
			GetButton<NavButton>("moveleft"),
			GetButton<NavButton>("moveright"),
			GetButton<NavButton>("moveforward"),
			GetButton<NavButton>("movebackwards"),
                back
            });

			vPageMap.Add(MenuPage.FacebookContacts, new BaseButton[] {
				vMenuButtonSocial, vMenuButtonClub, vMenuButtonDinos, GetButton<MenuButton>("exit"),                });

			vPageMap.Add(MenuPage.TwitterContacts, new BaseButton[] {
				vMenuButtonSocial, vMenuButtonClub, vMenuButtonDinos, GetButton<MenuButton>("exit"),
			});
			vPageMap.Add(MenuPage.PhoneContacts, new BaseButton[] {
				vMenuButtonSocial, vMenuButtonClub, vMenuButtonDinos, GetButton<MenuButton>("exit"),
			});

            // Register for all button events.
            back.OnSelect += HandleBackSelect;
            // Subscribing through Main's entries also covers Confirm and the contact pages,
            // because those pages hold the same button instances; HandleMenuSelect casts each one
            // to MenuButton.
            vPageMap[MenuPage.Main][0].OnSelect += HandleMenuSelect;
            vPageMap[MenuPage.Main][1].OnSelect += HandleMenuSelect;
            vPageMap[MenuPage.Main][2].OnSelect += HandleMenuSelect;
            vPageMap[MenuPage.Main][3].OnSelect += HandleMenuSelect;
            vPageMap[MenuPage.Social][0].OnSelect += HandleArrowSelect;
            vPageMap[MenuPage.Social][1].OnSelect += HandleArrowSelect;

            // Grab all panels
            vPanels = new GameObject[]
                {GetPanel("backimage"), GetPanel("backpanel"), GetPanel("leftsidebar"), GetPanel("rightsidebar")};

            // Store original scales of panels for scale animation
            vPanelScales = new[]
                {new Vector3(.8f, .8f, .8f), new Vector3(1f, .7f, 1f), new Vector3(1f, .7f, 1f), new Vector3(1f, .7f, 1f),};

			// Without selection avatars the ideal pose stays at the origin with no rotation.
			if (SelectionAvatars != null && SelectionAvatars.Length > 0) {
				IdealAvatarPosition = SelectionAvatars [0].position;
				IdealAvatarRotation = SelectionAvatars [0].rotation;
			}
			bCharacterSelectionScene = Application.loadedLevelName.Contains ("selection");
        }

		// Use this for initialization
		public IEnumerator Start ()
        {
            // Defers the rest of Start by one frame.
            yield return 0;
			// In scenes whose name contains "character", assetloader loads in the background with
			// activation held back; LoadTheGame releases it after an avatar is chosen.
			if (Application.loadedLevelName.Contains("character")) {
				System.GC.Collect ();
				async = Application.LoadLevelAsync ("assetloader"); 
				if (async == null) {
					Debug.LogError ("major problem no assetloader!!! at " + DateTime.Now);
				} 
				else {
					async.allowSceneActivation = false;
				}
			}

			if (Application.loadedLevelName.Contains ("snow")) {
				Hotspot.CurrentBallType = "snowball";
			}
           // Touchpad events only set flags; Update acts on them.
           OVRTouchpad.Create();
            OVRTouchpad.TouchHandler += HandleTouchHandler;
            // Setup cardboard trigger callback
			if (MonoOrStereoCardboard.iCardboardModeChosen > -1) {
				
				Cardboard.SDK.OnTrigger += SDK_OnTrigger;
			}
			if (bCharacterSelectionScene) {
				StartCoroutine(HotelServices.GetAvailableDemoChars (DemoCharResults, "yes"));
				// Start waits here until DemoCharResults sets bAvisLoaded. An empty reply also
				// sets it, leaving avidic empty.
				while(!bAvisLoaded)
				{
					yield return new WaitForSeconds(.1f);
				}
			}
            // Start off with all buttons inactive, gets them in a state where they can transition on
            foreach (BaseButton vButton in vAllButtons) {
                // Buttons start inactive, because GoToPage starts a fade only for buttons whose
                // active state differs from the new page, so this lets each button of the first
                // page fade in.
                vButton.gameObject.SetActive (false);
            }
            // Put us in the base state where no buttons are activated.
            GoToPage(MenuPage.None);
			if (bCharacterSelectionScene) {
				// bAvatarChosen is still false here, so the Social page only shows the scroller
				// and enables swiping. The right-then-left pair makes ScrollEm show a starting
				// avatar: with avidic empty the counter goes 0, 1 and back to 0, leaving avatar 0
				// shown.
				GoToPage (MenuPage.Social);
				ScrollEm (false);
				ScrollEm (true);
				// Once a Cardboard mode has been chosen, this enables the camera of the
				// CardboardPostRender under the main Cardboard object, and, when the user did not
				// choose Cardboard, also the camera that holds its AudioListener.
				if (MonoOrStereoCardboard.iCardboardModeChosen > -1) {
					CardboardPostRender cpr = GameObject.Find("/MasterCamDecider/CardboardMain").GetComponentInChildren<CardboardPostRender>();
					if (cpr != null) {
						cpr.GetComponent<Camera>().enabled = true;
					}
					if (!MonoOrStereoCardboard.UserChoseCardboard()) {
						GameObject.Find ("MasterCamDecider/CardboardMain").GetComponentInChildren<AudioListener> ().GetComponent<Camera> ().enabled = true;
						CardboardHead cbhead = cpr != null ? cpr.transform.parent.parent.GetComponentInChildren<CardboardHead> () : null;
						if (cbhead != null) {
						}
					}
				}
				// Random.Range with int arguments excludes the upper bound, so this makes 0 to 5
				// extra steps, all in one direction picked from the parity of the clock ticks.
				int iNumScrolls = UnityEngine.Random.Range(0,6);
				int iDirectionOfScroll = System.DateTime.Now.Ticks % 2 == 0 ? 0 : 1;
				for (int i = 0; i < iNumScrolls; i++) {
					ScrollEm (iDirectionOfScroll == 0);
				}
				// Places the center button 0.1 up and 0.2 back in local space and shows it.
				CenterButton.localPosition = new Vector3(0f,.1f,-.2f);
				CenterButton.gameObject.SetActive (true);
			} else {
				// Outside the selection scene the saved hit count restores the level that gates
				// ball unlocks.
				if (PlayerPrefs.HasKey ("MyBallTargetsHit")) {
					CurrentGameLevel = PlayerPrefs.GetInt ("MyBallTargetsHit");
				}
			}
			if (bCharacterSelectionScene) {
				if (bOpenedByCardboardCam) {
					StartCoroutine (ScrollOurCharacters ());
				}
			}
			if (SurrealCameraInfoManager.InCardboardMode) {
				fNearClipPlane = Cardboard.Controller.Head.GetComponentInChildren<Camera> ().nearClipPlane;
			}
        }

		/// <summary>
		/// Never ends by itself: every 3 seconds it scrolls left, with 2 extra seconds before the
		/// first step when iCardboardModeChosen is 0, and it runs until Unity stops this object's
		/// coroutines.
		/// </summary>
		IEnumerator ScrollOurCharacters()
		{
			bool bFirstTime=true;
			while (true) {
				yield return new WaitForSeconds (3);
				if (MonoOrStereoCardboard.iCardboardModeChosen == 0 && bFirstTime) {
					yield return new WaitForSeconds (2);
					bFirstTime = false;
				}
				ScrollEm (true);
			}
		}
		/// <summary>
		/// Counts at most one hit per call: the first changed key that starts with
		/// "BallsHitDuringGame" adds one to CurrentGameLevel, saves it to PlayerPrefs and leaves
		/// the loop.
		/// </summary>
		public void OnRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable h)
		{
			// Only the properties that changed are scanned, so other room changes leave the level alone.
			foreach (string key in h.Keys) {
				if (key.StartsWith("BallsHitDuringGame")) {
					int iOldLevel = CurrentGameLevel;
					CurrentGameLevel++;
					PlayerPrefs.SetInt ("MyBallTargetsHit", CurrentGameLevel);
					// The level rises by exactly one, so each unlock fires only on the call that
					// reaches its threshold. Example: going from 49 to 50 switches CurrentBallType
					// to basketball, and 50 to 51 changes nothing. The thresholds match the gates
					// in GetNewAvailableBalls.
					if (iOldLevel < 400 && CurrentGameLevel==400) {
						Hotspot.CurrentBallType = "rocketball";
					} else if (iOldLevel < 250 && CurrentGameLevel==250) {
						Hotspot.CurrentBallType = "woodplaneball";
					} else if (iOldLevel < 150 && CurrentGameLevel==150) {
						Hotspot.CurrentBallType = "paperplaneball";
					} else if (iOldLevel < 100  && CurrentGameLevel==100) {
						Hotspot.CurrentBallType = "balloonball";
					} else if (iOldLevel < 50  && CurrentGameLevel==50) {
						Hotspot.CurrentBallType = "basketball";
					} else if (iOldLevel < 20  && CurrentGameLevel==20) {
						Hotspot.CurrentBallType = "soccerball";
					} else if (iOldLevel < 10 && CurrentGameLevel==10) {
						Hotspot.CurrentBallType = "baseball";
					} else if (iOldLevel < 3  && CurrentGameLevel==3) {
						Hotspot.CurrentBallType = "tennisball";
					}
					break;
				}
			}
		} 
        void CardboardSDKResetEvent()
        {
            bCardboardTrigger = false;
        }
        void OVRTouchEventReset()
        {
            bOVRTouchPadSwipeDown = bOVRTouchPadSwipeLeft = bOVRTouchPadSwipeRight = bOVRTouchPadSwipeUp = bOVRTouchPadTap = false;
        }
        /// <summary>
        /// Registered in Start only when iCardboardModeChosen is above -1.
        /// </summary>
        void SDK_OnTrigger()
        {
            bCardboardTrigger = true;
        }
        void HandleTouchHandler(object sender, System.EventArgs e)
        {
            // Ignored while the menu is closed, so touchpad input never opens it.
            if (vCurrPage == MenuPage.None)
            {
                return;
            }
            OVRTouchpad.TouchArgs touchArgs = (OVRTouchpad.TouchArgs)e;
            if (touchArgs.TouchType == OVRTouchpad.TouchEvent.SingleTap)
            {
                // Example: with taps at 1.0 and 1.2 seconds the second is dropped. Because
                // fLastOVREvent is updated even for dropped taps, a run of taps spaced under 0.3
                // seconds keeps being dropped.
                if (Time.time - fLastOVREvent > 0.3f)
				{
                    bOVRTouchPadTap = true;
				}
            }
            else
            {
                // Swipes set their flag without the time check, and any other touch type falls
                // through the switch unchanged.
                switch (touchArgs.TouchType)
                {
                    case OVRTouchpad.TouchEvent.Down:
                        bOVRTouchPadSwipeDown = true;
                        break;
                    case OVRTouchpad.TouchEvent.Left:
                        bOVRTouchPadSwipeLeft = true;
                        break;
                    case OVRTouchpad.TouchEvent.Right:
                        bOVRTouchPadSwipeRight = true;
                        break;
                    case OVRTouchpad.TouchEvent.Up:
                        bOVRTouchPadSwipeUp = true;
                        break;
                }
            }
            fLastOVREvent = Time.time;
        }
		/// <summary>
		/// Callback for HotelServices.GetAvailableDemoChars. An empty reply skips parsing but still
		/// sets bAvisLoaded, so the wait in Start also ends on an empty answer.
		/// </summary>
		void DemoCharResults(string sReturn, string sArgs)
		{
			if (sReturn != string.Empty) {
				Debug.LogWarning ("got back from demo chars at " + DateTime.Now);
				JsonReader jsr = new JsonReader (sReturn);
				ouravis = jsr.Deserialize<DemoRoomChars> ();
				foreach (DemoRoomChar avi in ouravis.avis) {
					this.avidic [avi.FuseChar] = avi;
				}
			}
			bAvisLoaded = true;
		}
		/// <summary>
		/// Only switches the skinned mesh renderers below go on or off; the GameObject's own active
		/// state never changes.
		/// </summary>
		void MakeActiveAndVisible(GameObject go, bool bActive)
		{
			SkinnedMeshRenderer[] smrs = go.GetComponentsInChildren<SkinnedMeshRenderer> ();
			if (smrs != null && smrs.Length > 0) {
				foreach (SkinnedMeshRenderer smr in smrs) {
					smr.enabled = bActive;
				}
			}
		}
		/// <summary>
		/// Moves the shop scroller one step, -1 for left and +1 for right, and plays the scroll
		/// sound. In the selection scene it also steps through SelectionAvatars until one is
		/// accepted, shows only that one at the ideal pose and stores its index in the field
		/// iActualAviToUse.
		/// </summary>
		public void ScrollEm( bool bLeft)
		{

			vShopScroller.ScrollOnce(bLeft?-1:1);
			ScrollItem.Play ();
			if (bCharacterSelectionScene && SelectionAvatars.Length>0) {
				// Local variable that shadows the field of the same name; the field is written
				// only through this.iActualAviToUse when an avatar is shown.
				int iActualAviToUse = -1;
				handcontrollermanager hcm = FindObjectOfType<handcontrollermanager> ();
				HandController hc = FindObjectOfType<HandController>();
				bool bLeapConnected = hc.IsConnected();
				// Counts rejections. ++iTries is evaluated only when the name is in avidic and the
				// count is not 10, so after Length - 1 rejections the next candidate is accepted,
				// which ends the loop. Example: with three avatars all in avidic, the third
				// candidate is taken.
				int iTries = 0;
				// Example with four avatars: going left from counter 0 wraps to 3; going right
				// from 3 gives 4, and 4 % 4 picks avatar 0.
				while (iActualAviToUse == -1) {
					if (bLeft) {
						iCurrentAvatarCounter--;
						if (iCurrentAvatarCounter < 0) {
							iCurrentAvatarCounter = SelectionAvatars.Length - 1;
						}
					} else {
						iCurrentAvatarCounter++;
					}
					iActualAviToUse = iCurrentAvatarCounter % SelectionAvatars.Length;
					bool iSkipAvi = true;
					if (avidic != null && avidic.Count > 0) {
						// Despite its name, iSkipAvi true means the avatar is taken. With no
						// avatar data every avatar is taken. Otherwise an avatar is taken only if
						// its name is absent from avidic, if avidic holds exactly 10 entries, or
						// once every avatar has been tried. A
						// rejected avatar resets the index to -1 and the loop steps again.
						iSkipAvi = !avidic.ContainsKey(SelectionAvatars [iActualAviToUse].name) || avidic.Count==10 || ++iTries >= SelectionAvatars.Length;
					} 
					if (iSkipAvi) {
						// When a Leap device is connected, the accepted avatar picks the hand
						// setup: one named female avatar and two named male avatars get fixed
						// flags, and the others pass whether their name contains "female".
						if (hcm != null && bLeapConnected) {
							switch (SelectionAvatars [iActualAviToUse].name) {
							case "vr_leap_female_00":
								hcm.SleightOfHand (false, true);
								break;
							case "vr_leap_male_02":
							case "vr_leap_male_03":
								hcm.SleightOfHand (false, false);
								break;
							default:
								hcm.SleightOfHand (true, SelectionAvatars [iActualAviToUse].name.Contains ("female"));
								break;
							}
						}
					} else {
						iActualAviToUse = -1;
					}
					// Runs on every pass of the loop, so during a rejected step every avatar is
					// hidden until an accepted one is shown.
					for (int i = 0; i < SelectionAvatars.Length; i++) {
						bool activeOne = (i == iActualAviToUse);
						MakeActiveAndVisible (SelectionAvatars [i].gameObject, activeOne);
						if (activeOne) {
							SelectionAvatars [i].position = IdealAvatarPosition;
							SelectionAvatars [i].rotation = IdealAvatarRotation;
							this.iActualAviToUse = i;
						}
					}
					// Switching the hand manager's object off and on makes Unity run its OnDisable
					// and OnEnable again after the hand choice.
					if (hcm != null && bLeapConnected) {
						hcm.gameObject.SetActive(false);
						hcm.gameObject.SetActive(true);
					}
				}
			}
		}
		/// <summary>
		/// Runs after every Update. While the avatar rides its drone with the main page open, the
		/// menu is placed in front of the eyes again each frame; a speed of 0.001 or less leaves it
		/// where it is.
		/// </summary>
		public void LateUpdate()
		{
			if (Hotspot.hotSunavi != null && Hotspot.hotSunavi.bInVehicle && vCurrPage == MenuPage.Main && fds != null) {
				Vector3 velocity = fds.gameObject.GetComponent<Rigidbody> ().velocity;
				if ((velocity != Vector3.zero) && Vector3.Distance(velocity,Vector3.zero)>0.001f) {
					PositionMenuInFrontOfEyes ();
				}
			}
		}
        /// <summary>
        /// The steps run in a fixed order: gaze highlight, head-tilt open and close, one-time
        /// lookups, closest-button focus, gestures, then moves and selection. A gaze hit on an
        /// object without a MenuButton returns at once and skips the rest of the frame.
        /// </summary>
        public void Update()
        {
            // Oculus Store compliance is simple - The HSW collision quad MUST NOT BE MODIFIED in the client!
            UpdateOculus();
            // For cardboard, if the user tips their head DOWNWARD more than forty-five degrees open the menu; also auto close it when tipping head backwards even in main menu
			bool bCursorSet = false;

			if (vCurrPage != MenuPage.None && SurrealCameraInfoManager.InCardboardMode && MonoOrStereoCardboard.UserChoseCardboard ()) {
				RaycastHit hitInfo;
				// A gaze ray of 2 units from the main camera, cast while a page is open in
				// Cardboard mode. A hit on one of the three main buttons makes it the only
				// highlighted one; a hit on any other MenuButton only sets that button's own flag.
				if (Physics.Raycast (Camera.main.transform.position, Camera.main.transform.forward, out hitInfo, 2f, 5)) {
					MenuButton button = hitInfo.collider.gameObject.GetComponent<MenuButton> ();
					if (button == null)
						return;
					button.IsCurrentSelection = true;
					if (button == vMenuButtonClub) {
						vMenuButtonDinos.IsCurrentSelection = false;
						vMenuButtonSocial.IsCurrentSelection = false;
					} else if (button == vMenuButtonDinos) {
						vMenuButtonClub.IsCurrentSelection = false;
						vMenuButtonSocial.IsCurrentSelection = false;
					} else if (button == vMenuButtonSocial) {
						vMenuButtonClub.IsCurrentSelection = false;
						vMenuButtonDinos.IsCurrentSelection = false;
					}
				}
			}
			if (SurrealCameraInfoManager.CurrentCameraTransform != null && MonoOrStereoCardboard.iCardboardModeChosen > -1) {
				// eulerAngles.x runs from 0 to 360 and grows as the head pitches down, so 45 to 90
				// means looking well down and values just below 360 mean looking up, which never
				// closes the menu. Example: 60 on a closed menu opens Main, a later 20 closes it,
				// and between 30 and 45 neither happens.
				float fAngle = SurrealCameraInfoManager.CardboardCameraRotation ().eulerAngles.x;
				bool bOpenIt = fAngle>45 && fAngle<90  && vCurrPage==MenuPage.None && MonoOrStereoCardboard.UserChoseCardboard ();
				bool bCloseIt = vCurrPage != MenuPage.None  && fAngle<30 && MonoOrStereoCardboard.UserChoseCardboard ();
				// Opening also needs Cardboard mode and no joystick; closing has no such extra
				// condition.
				if (SurrealCameraInfoManager.InCardboardMode && !Surreal.useJoystick && bOpenIt && MonoOrStereoCardboard.UserChoseCardboard ()) {
					SurrealCameraInfoManager.bShowCursor = true;
					GoToPage (MenuPage.Main);
				} else {
					if (!bOpenIt && bCloseIt) {
						SurrealCameraInfoManager.bShowCursor = false;
						GoToPage (MenuPage.None);
					}
				}
			}
			// Looked up once. trCenter prefers the OVR player's CenterEyeAnchor and falls back to
			// the current camera; while GoOvrPlayer is null it stays null and the lookup repeats
			// on the next frame.
			if (trCenter == null && Hotspot.hotSunavi != null && Hotspot.hotSunavi != null && Hotspot.hotSunavi.bInitialized && Surreal.t2dTransitionBackground == null
				&& Hotspot.hotSunavi.monoLocationManager != null) {
				if (Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer != null) {
					trCenter = Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer.transform.Find ("TrackingSpace/CenterEyeAnchor");
					if (trCenter == null) {
						trCenter = SurrealCameraInfoManager.CurrentCameraTransform;
					}
				}
				// The drone is matched by its name containing the avatar's name, and the first
				// match is kept.
				if (Hotspot.hotSunavi.bInVehicle && fds == null) {
					FlyingDroneScript[] fdss = FindObjectsOfType<FlyingDroneScript> ();
					if (fdss != null) {
						foreach (FlyingDroneScript fds in fdss) {
							if (fds.name.Contains (Hotspot.hotSunavi.name)) {
								this.fds = fds;
								break;
							}
						}
					}
				}
			}

			if (Hotspot.hotSunavi != null) {
				OffsetToStar = transform.position - Hotspot.hotSunavi.transform.position;
			}
            // Determine if any animation is currently overwriting the scale of our buttons
            bool bIsScaleAnimating = vMenuAnim.IsPlaying(AnimOpen);
            // Let all our buttons know if they should prevent scaling on themselves
            foreach (BaseButton vButton in vAllButtons) {
				vButton.PreventScaling = bIsScaleAnimating;
            }
            // Determine which button is closest
            DetermineClosestButton();
            // Check our open gesture
            if (vOpenMenuGesture.enabled && vOpenMenuGesture.GestureWasPerformed && Hotspot.hotSunavi != null && Hotspot.hotSunavi.IsAnimatorLocomotionComplete())
            {
                // Reset current performed state
                vOpenMenuGesture.Reset();
                // Display our menu
				GoToPage (MenuPage.Main);
            }

            bool bMoveDown = false;
            bool bMoveUp = false;

            // A swipe gesture wins over touchpad swipes in the same frame. Touchpad swipes scroll
            // here only in the selection scene, left or up meaning left, and are cleared only
            // there.
            if (vSwipeShopGesture.enabled && vSwipeShopGesture.GestureWasPerformed)
            {
                vSwipeShopGesture.Reset();
                ScrollEm(vSwipeShopGesture.IsLeftGesture);
            }
			else if(bOVRTouchPadSwipeLeft || bOVRTouchPadSwipeUp ||bOVRTouchPadSwipeRight ||bOVRTouchPadSwipeDown)
			{
				if (bCharacterSelectionScene) {
					ScrollEm (bOVRTouchPadSwipeLeft || bOVRTouchPadSwipeUp);
					OVRTouchEventReset ();
				}
			}
            // Check our move left/right actions (Keyboard & Oculus Touchpad only for now)
            // OVR Remote
            float fLeftValue = Mathf.Clamp(Input.GetAxis("LeftSide"), -1f, 1f);
			// Outside the selection scene a touchpad swipe stands in for the stick only while the
			// stick reads zero: left or up becomes -1 and right or down becomes +1, and the flags
			// are cleared once used.
			if (!bCharacterSelectionScene && fLeftValue == 0f)
			{
                if (bOVRTouchPadSwipeLeft || bOVRTouchPadSwipeUp)
				{
                    fLeftValue = -1f;
				}
                else if (bOVRTouchPadSwipeRight || bOVRTouchPadSwipeDown)
                {
                    fLeftValue = 1f;
                }
                if(fLeftValue != 0f)
				{
                    OVRTouchEventReset();
				}
			}
            if (!bMoveDown)
            {
                // The stick counts only on the frame it leaves zero. Example: the values 0, 0.8,
                // 0.8, 0 give one move, on the second frame. A positive stick or the left arrow
                // key means down; a negative stick means up only when down was not already set,
                // and the right arrow key always means up.
                bMoveDown = Input.GetKeyDown(KeyCode.LeftArrow) || (fLeftValue > 0f && fPreviousLeftStick == 0f);
            }
            if (!bMoveUp)
            {
                bMoveUp = Input.GetKeyDown(KeyCode.RightArrow) || (fLeftValue < 0f && fPreviousLeftStick == 0f && !bMoveDown);
            }
            fPreviousLeftStick = fLeftValue;

            // Moves the highlight among the three main buttons. Down goes Social, Dinos, Club,
            // Social; up goes Social, Club, Dinos, Social. On Confirm the disabled club button is
            // skipped, so either direction swaps Social and Dinos. With nothing highlighted only
            // the sound plays.
            if (vCurrPage == MenuPage.Main || vCurrPage == MenuPage.Confirm || vCurrPage == MenuPage.Club)
            {
                if (bMoveDown || bMoveUp)
                {
					if (vMenuButtonSocial.IsCurrentSelection)
                    {
						vMenuButtonSocial.IsCurrentSelection = false;
						vMenuButtonDinos.IsCurrentSelection = bMoveDown || vCurrPage==MenuPage.Confirm;
						vMenuButtonClub.IsCurrentSelection = bMoveUp && vCurrPage!=MenuPage.Confirm;
                    }
					else if (vMenuButtonClub.IsCurrentSelection)
                    {
						vMenuButtonClub.IsCurrentSelection = false;
						vMenuButtonSocial.IsCurrentSelection = bMoveDown;
						vMenuButtonDinos.IsCurrentSelection = bMoveUp;
                    }
					else if (vMenuButtonDinos.IsCurrentSelection)
                    {
						vMenuButtonDinos.IsCurrentSelection = false;
						vMenuButtonClub.IsCurrentSelection = bMoveDown && vCurrPage!=MenuPage.Confirm;
						vMenuButtonSocial.IsCurrentSelection = bMoveUp || vCurrPage==MenuPage.Confirm;
                    }
					ScrollItem.Play ();
                }
            }
			else
				if (vCurrPage == MenuPage.Social) {
					if (bMoveDown || bMoveUp) {

						ScrollEm (bMoveDown);
					}
				}
            // We work with arrows, wasd, touchpad and game controller keys now
            const KeyCode KEY_INTERACT = KeyCode.Return;
            const KeyCode KEY_INTERACTGAMECONTROLLER = KeyCode.Joystick1Button0;
			// && binds tighter than ||, so Escape and the Cardboard trigger count as a select
			// press only in the selection scene, while either Enter key, joystick button 0 and a
			// touchpad tap count everywhere. The flags are cleared before the checks below, so
			// they are used up even if the press is then ignored.
			if (Input.GetKeyDown(KeyCode.KeypadEnter) ||(Input.GetKeyDown(KEY_INTERACT) || Input.GetKeyDown(KEY_INTERACTGAMECONTROLLER) || bOVRTouchPadTap) || (Input.GetKeyDown(KeyCode.Escape) || bOVRTouchPadTap || bCardboardTrigger) && bCharacterSelectionScene)
			{
                if (bOVRTouchPadTap)
                {
                    OVRTouchEventReset();
                }
                if (bCardboardTrigger)
                {
                    CardboardSDKResetEvent();
                }
		
				// A press counts only more than one second after Main last opened. It also needs
				// an open page or the selection scene, an avatar or the selection scene, and an
				// avatar whose locomotion has finished, if there is one.
				if (Time.time - fTimeMenuOpened > 1f && (vCurrPage != MenuPage.None || bCharacterSelectionScene) && (bCharacterSelectionScene || Hotspot.hotSunavi != null) && (Hotspot.hotSunavi == null || Hotspot.hotSunavi.IsAnimatorLocomotionComplete()))
				{
					MenuButton vSelectedButton = null;
					if (bCharacterSelectionScene) {
						bAvatarChosen = true;
					}
					// Check which button id currently selected, assuming no buttons are being edited.
                    bool bClickOnDinosClickedDirectly = false;
					// With iCardboardModeChosen at 0 and outside the selection scene, a mouse
					// click on a named main button highlights it directly. A click on exit closes
					// the menu and skips the selection below.
					if (MonoOrStereoCardboard.iCardboardModeChosen == 0 && !bCharacterSelectionScene && vCurrPage!=MenuPage.None)
					{
						Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
						RaycastHit hit;

						if (Physics.Raycast(ray, out hit))
						{
							if (hit.collider.name == "dinos")
							{
								vMenuButtonDinos.IsCurrentSelection = true;
								vMenuButtonClub.IsCurrentSelection = false;
								vMenuButtonSocial.IsCurrentSelection = false;
							}
							else
								if (hit.collider.name == "club")
							{
								vMenuButtonClub.IsCurrentSelection = true;
								vMenuButtonDinos.IsCurrentSelection = false;
								vMenuButtonSocial.IsCurrentSelection = false;
							}
							else
								if (hit.collider.name == "social")
							{
								vMenuButtonSocial.IsCurrentSelection = true;
								vMenuButtonDinos.IsCurrentSelection = false;
								vMenuButtonClub.IsCurrentSelection = false;
							}
							else
								if (hit.collider.name == "exit")
							{
								vMenuButtonClub.IsCurrentSelection = false;
								vMenuButtonDinos.IsCurrentSelection = false;
								vMenuButtonSocial.IsCurrentSelection = false;
								GoToPage(MenuPage.None);
                                bClickOnDinosClickedDirectly = true;
								vSelectedButton = null;
								fTimeMenuClosed = Time.time;
							}
						}
					}
                    // bClickOnDinosClickedDirectly is set only by the exit hit. Otherwise the
                    // highlighted button is chosen in the order Social, Club, Dinos. In the
                    // selection scene Social starts highlighted, because ResetAllTextures ran when
                    // Start went to the None page.
                    if (!bClickOnDinosClickedDirectly)
                    {
                        if (vMenuButtonSocial.IsCurrentSelection)
                        {
                            vSelectedButton = vMenuButtonSocial;
                        }
                        else
                            if (vMenuButtonClub.IsCurrentSelection)
                            {
                                vSelectedButton = vMenuButtonClub;
                            }
                            else
                                if (vMenuButtonDinos.IsCurrentSelection)
                                {
                                    vSelectedButton = vMenuButtonDinos;
                                }
                    }
					// HandleMenuSelect is subscribed to these buttons' OnSelect in Awake;
					// vSelected is set before HandleSelect runs.
					if (vSelectedButton != null)
					{
						vSelectedButton.vSelected = true;
						vSelectedButton.HandleSelect();
					}
				}
			}
			// Back button
			else
				if (IsMainMenuRequest())
				{
				// The menu toggle and back are checked only on frames without a select press. The
				// toggle opens Main from None and closes any other page.
				GoToPage(vCurrPage == MenuPage.None ? MenuPage.Main : MenuPage.None);
			}
			else
				if (IsBackMenuRequest())
				{
				// Going back clears confirm mode and restores the level's normal icons before
				// showing Main, which drops any pending confirmation.
				vMenuButtonSocial.InConfirmMode = false;
				vMenuButtonDinos.InConfirmMode = false;
				vMenuButtonClub.InConfirmMode = false;
				ResetAllTextures();
				GoToPage(MenuPage.Main);
			}
        }

        /// <summary>
        /// Is this a request to switch the main menu?
        /// </summary>
        /// <returns></returns>
        private bool IsMainMenuRequest()
        {
            // Always false in the selection scene. M or Escape count on any page; joystick button
            // 1 counts only on None, Main and Club, which leaves it free to mean back on the other
            // pages. Any request is dropped while the avatar's locomotion is still running.
            bool bUserRequest = false;

			if (!bCharacterSelectionScene)
			{
                // Check keyboard
                if (Input.GetKeyDown(KeyCode.M) || Input.GetKeyDown(KeyCode.Escape))
                {
                    // Keyboard request
                    bUserRequest = true;
                }
                // OVR Remote (single-tap)
                else if (Input.GetKeyDown(KeyCode.Joystick1Button1))
                {
                    if (vCurrPage == MenuPage.Main || vCurrPage == MenuPage.None || vCurrPage == MenuPage.Club)
                    {
                        bUserRequest = true;
                    }
                }
                // Check for unavailability in non-hotel levels
				if (bUserRequest && Hotspot.hotSunavi != null && !Hotspot.hotSunavi.IsAnimatorLocomotionComplete())
				{
					bUserRequest = false;
				}
			}
			return bUserRequest;
        }

        /// <summary>
        /// Is this a request to go back?
        /// </summary>
        /// <returns></returns>
        private bool IsBackMenuRequest()
        {
            // Always false in the selection scene. Backspace counts on every page, including None,
            // where Update then opens Main. Joystick button 1 counts on pages other than None,
            // Main and Club, and since Update checks the toggle first, one press never triggers
            // both.
            bool bUserRequest = false;
			if (!bCharacterSelectionScene)
			{
                // Check keyboard
                if (Input.GetKeyDown(KeyCode.Backspace))
                {
                    // Keyboard request
                    bUserRequest = true;
                }
                // OVR Remote (single-tap)
                else if (vCurrPage != MenuPage.None && vCurrPage != MenuPage.Main && vCurrPage != MenuPage.Club && Input.GetKeyDown(KeyCode.Joystick1Button1))
                {
                    bUserRequest = true;
                }
            }
            return bUserRequest;
        }

        /// <summary>
        /// Check if the menu is open.
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            return vCurrPage != MenuPage.None;
        }

        /* Convenience Wrappers */
        private T GetButton<T>(string pName) where T : BaseButton
        {
            // Finds the child by the path "<this object's name>/<pName>". GameObject.Find returns
            // null for a missing path, and GetComponent on that null throws.
            return GameObject.Find(name + "/" + pName).GetComponent<T>();
        }

        private GameObject GetPanel(string pName)
        {
            // Returns null for a missing path; UpdatePanels uses every entry without checking.
            return GameObject.Find(name + "/" + pName);
        }

        // Determine which button is closest (and give it mouse focus/progress)
        private void DetermineClosestButton()
        {
            // Cannot do this while menu is fully closed
            if (vCurrPage == MenuPage.None) {
                // While the menu is closed the buttons keep their last closest state.
                return;
            }
            // Easier to check?
            if (!ShowProgressForNearestItemOnly) {
                // With the option off, every button is marked as closest.
                foreach (BaseButton vButton in vAllButtons) {
                    vButton.SetAsClosestButton(true);
                }
                return;
            }
            // Determine the closest button
            float vBestDistance = float.MaxValue;
            BaseButton vBestButton = null;
            foreach (BaseButton vButton in vAllButtons) {
                // Determine where the button is relative to the user's HMD
                float vDistance = vButton.GetDistanceToHand();
                // Uses >, so a later button at an equal distance wins a tie; inactive buttons are
                // measured too, since vAllButtons holds every button.
                if (vDistance > vBestDistance) {
                    continue;
                }
                vBestDistance = vDistance;
                vBestButton = vButton;
            }
            // Now set that button as the closest one
            if (vAllButtons != null) {
                foreach (BaseButton vButton in vAllButtons) {
                    vButton.SetAsClosestButton(vButton == vBestButton);
                }
            }
        }

        /* Button Change Code */
        private void ResetAllTextures()
        {
			// Restores the default highlight on Social, enables Club and ends confirm mode. Social
			// shows pool in levels whose name contains "snow" and phone elsewhere. The club and
			// dinos icons follow the first match in the order elitepool_surreal2_vr, club,
			// ticketlostisland; with no match they keep the current ball and dinos icons.
			vMenuButtonSocial.IsCurrentSelection = true;
			vMenuButtonClub.IsCurrentSelection = false;
			vMenuButtonDinos.IsCurrentSelection = false;
			vMenuButtonClub.ButtonEnabled = true;
			vMenuButtonSocial.gameObject.GetComponent<Renderer>().material.mainTexture = icon_phone;
			vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = CurrentBallTexture();
			vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_dinos;
			if (Application.loadedLevelName.Contains("snow"))
			{
				vMenuButtonSocial.gameObject.GetComponent<Renderer>().material.mainTexture = icon_pool;
			}
            else
            {
                vMenuButtonSocial.gameObject.GetComponent<Renderer>().material.mainTexture = icon_phone;
            }

			if (Application.loadedLevelName.Contains("elitepool_surreal2_vr"))
			{
				vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = CurrentBallTexture();
                vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_dinos;
			}
            else
                if (Application.loadedLevelName.Contains ("club"))
			{
				vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = icon_pool;
                vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_dinos;
			}
			else
				if (Application.loadedLevelName.Contains ("ticketlostisland"))
			{
				// In ticketlostisland the dinos button shows pool, so entering the Dinos page
				// there leads through Confirm with pool on the club button, and yes then goes to
				// elitepool_surreal2_vr.
				vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = CurrentBallTexture();
                vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_pool;
			}

			vMenuButtonSocial.InConfirmMode = false;
			vMenuButtonClub.InConfirmMode = false;
			vMenuButtonDinos.InConfirmMode = false;
		}
		public IEnumerator InactivatePhoneIfNeverHandled() {
			// Hides the ringer after 10 seconds if it is still active.
			yield return new WaitForSeconds (10);
			if (trPhoneRinger.gameObject.activeSelf) {
				trPhoneRinger.gameObject.SetActive (false);
			}
		}
		/// <summary>
		/// Each call places the menu in front of the eyes, shows the ringer and starts its own
		/// 10-second timer.
		/// </summary>
		public void HandleRingingPhone()
		{
			PositionMenuInFrontOfEyes ();
			trPhoneRinger.gameObject.SetActive (true);
			StartCoroutine (InactivatePhoneIfNeverHandled ());
		}
		public void PositionMenuInFrontOfEyes()
		{
			// Does nothing until an avatar and trCenter exist; Cardboard gaze mode without a
			// joystick uses the simpler placement below.
			if (Hotspot.hotSunavi != null && trCenter != null) {
				Vector3 vselfposition = trCenter.parent.position + trCenter.parent.forward * 0.4f - trCenter.parent.up * 0.3f;
				bool bWasInHotspotAlwaysCheck = true;
				if (SurrealCameraInfoManager.InCardboardMode && !Surreal.useJoystick && MonoOrStereoCardboard.UserChoseCardboard ()) {
					bWasInHotspotAlwaysCheck = false;
				}
				// The menu takes the avatar's pitch and roll with the eye's yaw turned 180
				// degrees, so it faces back toward the user. It sits 1.3 up from the avatar and
				// 0.6 plus the eye's horizontal offset from the avatar along the eye's facing.
				// Example: with the eye 0.2 from the avatar root it sits 0.8 ahead.
				if (bWasInHotspotAlwaysCheck) {
					Vector3 euler = Hotspot.hotSunavi.transform.rotation.eulerAngles;
					euler = new Vector3 (euler.x, trCenter.rotation.eulerAngles.y, euler.z);
					transform.rotation = Quaternion.Euler (euler + new Vector3 (0, 180, 0));
					float dist = Vector2.Distance (new Vector2 (Hotspot.hotSunavi.transform.position.x, Hotspot.hotSunavi.transform.position.z),
						          new Vector2 (trCenter.position.x, trCenter.position.z));
					Vector3 selfposition = Hotspot.hotSunavi.transform.position + Hotspot.hotSunavi.transform.up * 1.3f - transform.forward * (.6f + dist);
					transform.position = selfposition;
				} else {
					// simple cardboard case
					Vector3 euler = Hotspot.hotSunavi.transform.rotation.eulerAngles;
					euler = new Vector3 (euler.x, trCenter.rotation.eulerAngles.y, euler.z);
					// Faces the head and sits 0.9 in front of it, moved 0.3 back along the
					// avatar's forward direction.
					transform.rotation = Quaternion.LookRotation (-Cardboard.Controller.Head.transform.forward);
					float dist = Vector2.Distance (new Vector2 (Hotspot.hotSunavi.transform.position.x, Hotspot.hotSunavi.transform.position.z),
						             new Vector2 (trCenter.position.x, trCenter.position.z));
					Vector3 selfposition = Cardboard.Controller.Head.transform.position + Cardboard.Controller.Head.transform.forward 
						* (.9f) - Hotspot.hotSunavi.transform.forward * 0.3f;
					transform.position = selfposition;
					Debug.LogWarning ("showing menu at " + transform.position + " with " + transform.rotation.eulerAngles + " at " + System.DateTime.Now);
				}
				// Saved so GoToPage can return the club button here after the Confirm page lifted
				// it.
				vCenterButtonPosition = vMenuButtonClub.transform.position;
			}
		}
        bool IsBallInMiddle()
        {
            bool bIsBall = false;
            Texture2D t = (Texture2D)vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture;
			// True for any ball or emoji icon, and for icon_club, which CurrentBallTexture returns
			// for unknown types; pool, phone, dinos, yes and no do not count as a ball.
			bIsBall = t == icon_ball || t == icon_club || t == icon_tennisball || t == icon_snowball || t == icon_soccerball ||
				t == icon_baseball || t == icon_basketball || t == icon_beachball || t == icon_balloon || t == icon_paperplane
				|| t == icon_woodplane || t == icon_rocket || t == icon_happy || t == icon_sad || t == icon_love || t == icon_angry;
            return bIsBall;
        }
        Texture2D CurrentBallTexture()
        {
            // An unknown or null ball type matches no case, so icon_club is returned.
            Texture2D t = icon_club;
            switch (Hotspot.CurrentBallType)
            {
                case "beachball":
                    t = icon_beachball;
                    break;
                case "tennisball":
                    t = icon_tennisball;
                    break;
                case "baseball":
                    t = icon_baseball;
                    break;
                case "basketball":
                    t = icon_basketball;
                    break;
                case "soccerball":
                    t = icon_soccerball;
                    break;
                case "snowball":
                    t = icon_snowball;
                    break;
                case "balloonball":
                    t = icon_balloon;
                    break;
                case "paperplaneball":
                    t = icon_paperplane;
                    break;
                case "woodplaneball":
                    t = icon_woodplane;
                    break;
                case "rocketball":
                    t = icon_rocket;
                    break;
                case "emojihappyball":
                    t = icon_happy;
                    break;
                case "emojisadball":
                    t = icon_sad;
                    break;
                case "emojiloveball":
                    t = icon_love;
                    break;
                case "emojiangryball":
                    t = icon_angry;
                    break;
            }
            return t;
        }
        /// <summary>
        /// Sets the page first, then the club button position, then runs the switch for the page,
        /// which may change icons, leave the level or call GoToPage again. After that come the
        /// shared steps: button fades, panels, the twitter bird, gestures and sub-pages. After a
        /// nested call vCurrPage holds the nested page, so this call repeats the shared steps for
        /// that page.
        /// </summary>
        public void GoToPage(MenuPage pPage)
        {
            vCurrPage = pPage;
            // Center button movement
			if (vCurrPage == MenuPage.Confirm)
			{
				// Confirm lifts the club button 0.15 along its up axis from wherever it is. Any
				// other page first drops it to the dinos button's height and then, once a position
				// has been saved, puts it back there.
				vMenuButtonClub.transform.position = vMenuButtonClub.transform.position + (vMenuButtonClub.transform.up * .15f);
			}
			else
			{
				vMenuButtonClub.transform.position = new Vector3 (vMenuButtonClub.transform.position.x, vMenuButtonDinos.transform.position.y, vMenuButtonClub.transform.position.z);
				if (vCenterButtonPosition != Vector3.zero) {
					vMenuButtonClub.transform.position = vCenterButtonPosition;
				}
			}
            switch (vCurrPage)
            {
                // No Menu
                case MenuPage.None:
                    OpenSelectClose.Play();
                    ResetAllTextures();
                    break;

                // Root Menu
                case MenuPage.Main:
                    fTimeMenuOpened = Time.time;
                    OpenSelectClose.Play();
                    // Re-position
                    PositionMenuInFrontOfEyes();
                    // Kick off the open animation + loop
                    vMenuAnim.Play(AnimOpen);
                    vMenuAnim.PlayQueued(AnimLoop);
                    // Refresh which icons light up
                    vMenuButtonSocial.IsCurrentSelection = true;
                    vMenuButtonClub.IsCurrentSelection = false;
                    vMenuButtonDinos.IsCurrentSelection = false;
					vMenuButtonSocial.InConfirmMode = false;
					vMenuButtonClub.InConfirmMode = false;
					vMenuButtonDinos.InConfirmMode = false;
					vMenuButtonClub.ButtonEnabled = true;
                    break;
					
				// Social becomes yes and Dinos no, and the club button is disabled for input and
				// shows where yes leads. Coming from Dinos it shows dinos in elitepool_surreal2_vr
				// or elitepool_snow_vr and pool elsewhere; coming from Social it shows phone in
				// elitepool_surreal2_vr or ticketlostisland and pool elsewhere. No starts
				// highlighted.
				case MenuPage.Confirm:
					OpenSelectClose.Play();
					vMenuAnim.Play(AnimOpen);
					vMenuAnim.PlayQueued(AnimLoop);
					vMenuButtonSocial.gameObject.GetComponent<Renderer>().material.mainTexture = icon_yes;
					vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_no;
					if (vMenuButtonDinos.IsCurrentSelection)
					{
						if (Application.loadedLevelName.ToLower().Contains("elitepool_surreal2_vr") || Application.loadedLevelName.ToLower().Contains("elitepool_snow_vr") )
						{
							vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture =icon_dinos;
						}
						else
						{
							vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture =icon_pool;
						}

					}
					else if (vMenuButtonSocial.IsCurrentSelection)
					{
						if (Application.loadedLevelName.ToLower().Contains("elitepool_surreal2_vr"))
						{
							vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture =icon_phone;
						}
						else if (Application.loadedLevelName.ToLower().Contains("ticketlostisland"))
						{
							vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture =icon_phone;
						}
						else
						{
							vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture =icon_pool;
						}

					}
					else if (vMenuButtonClub.IsCurrentSelection)
					{
						// Coming from Club, any club icon other than pool is replaced by the
						// current ball icon.
						if (vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture != icon_pool)
						{
							vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = CurrentBallTexture();
						}
					}
					vMenuButtonClub.ButtonEnabled = false;
					// Refresh which icons light up
					vMenuButtonDinos.IsCurrentSelection = true;
					vMenuButtonClub.IsCurrentSelection = false;
					vMenuButtonSocial.IsCurrentSelection = false;
					break;

                // Our Social
                case MenuPage.Social:
				// Outside selection levels, a phone or pool social icon sends the menu to Confirm.
				// Any other icon, such as icon_yes from Confirm, means yes, and the club icon
				// picks the destination: phone goes to elitepool_snow_vr, pool to
				// elitepool_surreal2_vr and dinos to ticketlostisland. Example: in
				// elitepool_surreal2_vr, Social shows phone, Confirm shows phone on the club
				// button, and yes leaves for elitepool_snow_vr.
				if (!Application.loadedLevelName.ToLower().Contains ("selection")) {
					OpenSelectClose.Play ();
					if (vMenuButtonSocial.gameObject.GetComponent<Renderer> ().material.mainTexture == icon_phone) {
						vMenuButtonSocial.IsCurrentSelection = true;
						vMenuButtonSocial.InConfirmMode = true;
						vMenuButtonClub.InConfirmMode = true;
						vMenuButtonDinos.InConfirmMode = true;

						GoToPage (MenuPage.Confirm);
					} else if (vMenuButtonSocial.gameObject.GetComponent<Renderer> ().material.mainTexture == icon_pool) {
						vMenuButtonSocial.IsCurrentSelection = true;
						vMenuButtonSocial.InConfirmMode = true;
						vMenuButtonClub.InConfirmMode = true;
						vMenuButtonDinos.InConfirmMode = true;
						GoToPage (MenuPage.Confirm);
					} else {
						string sDestination = string.Empty;

						if (vMenuButtonClub.gameObject.GetComponent<Renderer> ().material.mainTexture == icon_phone) {
							sDestination = "elitepool_snow_vr|";
						} else if (vMenuButtonClub.gameObject.GetComponent<Renderer> ().material.mainTexture == icon_pool) {
							sDestination = "elitepool_surreal2_vr|";
						} else if (vMenuButtonClub.gameObject.GetComponent<Renderer> ().material.mainTexture == icon_dinos) {
							sDestination = "ticketlostisland|";
						}
						if (!sDestination.Contains ("dragon")) {
							// A known destination leaves through the avatar's
							// LeaveAfterMessageBoxClears and then closes the menu; no match logs
							// an error and returns to Main.
							if (sDestination == string.Empty || sDestination == null) {
								Debug.LogError ("No defined scene! at " + DateTime.Now);
							} else {
								StartCoroutine (Hotspot.hotSunavi.LeaveAfterMessageBoxClears (sDestination, 0f));
							}
						} else {
							if (sDestination != string.Empty) {
								PhotonNetwork.Disconnect ();
								PhotonVoiceNetwork.Disconnect ();
								Application.LoadLevel (sDestination);
							}
						}
						if (sDestination != string.Empty) {
							GoToPage (MenuPage.None);
						} else {
							GoToPage (MenuPage.Main);
						}
					}
				} else {
					// In selection levels nothing happens until a select press has set
					// bAvatarChosen and an avatar is shown. Then the avatar's name, a gender taken
					// from "_female" in that name and the first level are stored for the asset
					// loader. The background load is released only if it exists and has not been
					// released yet.
					if (bAvatarChosen && iActualAviToUse > -1) {
						Debug.LogWarning ("about to use counter " + iActualAviToUse + " at " + DateTime.Now);
						Actor.PreselectedVRAvi = SelectionAvatars [iActualAviToUse].name;
						AssetLoaderOptions.TestUserGenderStatic = Actor.PreselectedVRAvi.ToLower ().Contains ("_female") ? "female" : "male";
						AssetLoaderOptions.FirstLevelNameStatic = "elitepool_surreal2_vr";
						AssetLoaderOptions.bVariablesLoaded = true;
						if (async != null && !async.allowSceneActivation) {
							StartCoroutine (LoadTheGame ());
						}
					}
				}
                    break;

                // Our Club
                case MenuPage.Club:
				// Outside selection levels a club icon that is not a ball, such as pool, sends the
				// menu to Confirm. A ball icon moves to the next unlocked ball instead and returns
				// early, so the page stays Club without the shared fade and gesture steps.
				if (!Application.loadedLevelName.ToLower().Contains ("selection") && !IsBallInMiddle ()) {
					vMenuButtonSocial.InConfirmMode = true;
					vMenuButtonClub.InConfirmMode = true;
					vMenuButtonDinos.InConfirmMode = true;
					
					GoToPage (MenuPage.Confirm);
				} else {
					if (IsBallInMiddle() && !Application.loadedLevelName.ToLower ().Contains ("selection"))
					{
						int iShow = 1;
                        switch (Hotspot.CurrentBallType)
                        {
                            case "beachball":
                                iOldBall = 1;
                                break;
                            case "tennisball":
                                iOldBall = 2;
                                break;
                            case "baseball":
                                iOldBall = 3;
                                break;
                            case "basketball":
                                iOldBall = 4;
                                break;
                            case "soccerball":
                                iOldBall = 5;
                                break;
                            case "snowball":
                                iOldBall = 6;
                                break;
                            case "balloonball":
                                iOldBall = 7;
                                break;
                            case "paperplaneball":
                                iOldBall = 8;
                                break;
                            case "woodplaneball":
                                iOldBall = 9;
                                break;
                            case "rocketball":
                                iOldBall = 10;
                                break;
                            case "emojihappyball":
                                iOldBall = 11;
                                break;
                            case "emojisadball":
                                iOldBall = 12;
                                break;
                            case "emojiloveball":
                                iOldBall = 13;
                                break;
                            case "emojiangryball":
                                iOldBall = 14;
                                break;

                        }
						// Finds the current id in the unlocked list and takes the next entry,
						// wrapping to the first. Example: in a room at level 12 the list is 1, 6,
						// 11, 12, 13, 14, 2, 3; baseball (3) is last, so beachball (1) follows. An
						// id missing from the list leaves iShow at 1, which is beachball.
						int[] iaList = GetNewAvailableBalls ();
						for (int i = 0; i < iaList.Length; i++) {
							if (iaList [i] == iOldBall) {
								if (i == iaList.Length - 1) {
									iShow = iaList [0];
								} else {
									iShow = iaList [i + 1];
								}
							}
						}
						switch (iShow) {
                                case 1:
                                    Hotspot.CurrentBallType = "beachball";
                                    break;
                                case 2:
                                    Hotspot.CurrentBallType = "tennisball";
                                    break;
                                case 3:
                                    Hotspot.CurrentBallType = "baseball";
                                    break;
                                case 4:
                                    Hotspot.CurrentBallType = "basketball";
                                    break;
                                case 5:
                                    Hotspot.CurrentBallType = "soccerball";
                                    break;
                                case 6:
                                    Hotspot.CurrentBallType = "snowball";
                                    break;
                                case 7:
                                    Hotspot.CurrentBallType = "balloonball";
                                    break;
                                case 8:
                                    Hotspot.CurrentBallType = "paperplaneball";
                                    break;
                                case 9:
                                    Hotspot.CurrentBallType = "woodplaneball";
                                    break;
                                case 10:
                                    Hotspot.CurrentBallType = "rocketball";
                                    break;
                                case 11:
                                    Hotspot.CurrentBallType = "emojihappyball";
                                    break;
                                case 12:
                                    Hotspot.CurrentBallType = "emojisadball";
                                    break;
                                case 13:
                                    Hotspot.CurrentBallType = "emojiloveball";
                                    break;
                                case 14:
                                    Hotspot.CurrentBallType = "emojiangryball";
                                    break;
                            }
						vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture =CurrentBallTexture();
						vMenuButtonClub.IsCurrentSelection = true;
						return;
					}
					// In selection levels a club press loads assetloader directly with the shown
					// avatar, without the background load or the bAvatarChosen check; it indexes
					// SelectionAvatars with the field iActualAviToUse.
					Actor.PreselectedVRAvi = SelectionAvatars [iActualAviToUse].name;
					AssetLoaderOptions.TestUserGenderStatic = Actor.PreselectedVRAvi.ToLower ().Contains ("_female") ? "female" : "male";
					AssetLoaderOptions.FirstLevelNameStatic = "elitepool_surreal2_vr";
					AssetLoaderOptions.bVariablesLoaded = true;
					Application.LoadLevel ("assetloader");
				}
                    break;

                // Dinos submenu
                case MenuPage.Dinos:
                    // A dinos or pool icon sends the menu to Confirm. Any other icon, such as
                    // icon_no from Confirm, means no: the normal icons are restored the same way
                    // ResetAllTextures picks them, confirm mode ends and the menu returns to Main,
                    // which resets the highlight.
                    if (vMenuButtonDinos.gameObject.GetComponent<Renderer> ().material.mainTexture == icon_dinos) {
						vMenuButtonDinos.IsCurrentSelection = true;
						vMenuButtonSocial.InConfirmMode=true;
						vMenuButtonClub.InConfirmMode=true;
						vMenuButtonDinos.InConfirmMode=true;

						GoToPage(MenuPage.Confirm);
					} else if (vMenuButtonDinos.gameObject.GetComponent<Renderer> ().material.mainTexture == icon_pool) {
						vMenuButtonDinos.IsCurrentSelection = true;
						vMenuButtonSocial.InConfirmMode=true;
						vMenuButtonClub.InConfirmMode=true;
						vMenuButtonDinos.InConfirmMode=true;
						GoToPage(MenuPage.Confirm);
					} else {
                        if (Application.loadedLevelName.Contains("snow"))
                        {
                            vMenuButtonSocial.gameObject.GetComponent<Renderer>().material.mainTexture = icon_pool;
                        }
                        else
                        {
                            vMenuButtonSocial.gameObject.GetComponent<Renderer>().material.mainTexture = icon_phone;
                        }
                        vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = CurrentBallTexture();
                        vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_dinos;
                        if (Application.loadedLevelName.Contains("elitepool_surreal2_vr"))
                        {
                            vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = CurrentBallTexture();
                            vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_dinos;
                        }
                        else
                            if (Application.loadedLevelName.Contains("club"))
                        {
                            vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = icon_pool;
                            vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_dinos;
                        }
                        else
                            if (Application.loadedLevelName.Contains("ticketlostisland"))
                        {
                            vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = CurrentBallTexture();
                            vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = icon_pool;
                        }

                        vMenuButtonSocial.InConfirmMode = false;
						vMenuButtonClub.InConfirmMode = false;
						vMenuButtonDinos.InConfirmMode = false;
						GoToPage(MenuPage.Main);
					}
                    break;

				case MenuPage.FacebookContacts:
					OpenSelectClose.Play();
					vMenuAnim.Play(AnimOpen);
					vMenuAnim.PlayQueued(AnimLoop);
					// Reseeds from the clock and picks three faces from ranges that do not
					// overlap, so no face repeats. With offset 0 the ranges are 0-1, 2-3 and 4-6;
					// with offset 1 they are 1-2, 3-4 and 5-7, so fake_people needs at least eight
					// textures.
					Random.seed = (int)System.DateTime.Now.Ticks;
					int iOffset = System.DateTime.Now.Ticks % 2 == 0 ? 0 : 1;
					int iRandom1 = UnityEngine.Random.Range (0 + iOffset, 2+iOffset);
					int iRandom2 = UnityEngine.Random.Range (2 + iOffset, 4+iOffset);
					int iRandom3 = UnityEngine.Random.Range (4 + iOffset, 7+iOffset);
					vMenuButtonSocial.gameObject.GetComponent<Renderer>().material.mainTexture = fake_people [iRandom1];
					vMenuButtonClub.gameObject.GetComponent<Renderer>().material.mainTexture = fake_people [iRandom2];
					vMenuButtonDinos.gameObject.GetComponent<Renderer>().material.mainTexture = fake_people [iRandom3];
					vMenuButtonDinos.IsCurrentSelection = false;
					vMenuButtonClub.IsCurrentSelection = false;
					vMenuButtonSocial.IsCurrentSelection = true;
					break;
				// These pages change no icons; only the shared steps below run for them.
				case MenuPage.TwitterContacts:
					break;
				case MenuPage.PhoneContacts:
					break;
            }

            // Get all the buttons that should be on our page to let them know who they should transition to.
            HashSet<BaseButton> vButtonSet = new HashSet<BaseButton>();
            // Only buttons whose active state differs from their membership in the new page start
            // a fade, so buttons shared by the old and new page are left alone.
            foreach (BaseButton vButton in vPageMap[vCurrPage])
            {
                vButtonSet.Add(vButton);
            }

            foreach (BaseButton vButton in vAllButtons)
            {
                bool bActive = vButtonSet.Contains(vButton);
                if (vButton.gameObject.activeSelf != bActive)
                {
                    vButton.StartFadeAnim(bActive, TransitionMilliseconds);
                }
            }

            // Panels are fully shown only on Main; any other page fades them out from their
            // current value.
            if (vCurrPage != MenuPage.Main) {
                StartCoroutine(FadeOutPanels());
            }
            else {
                ActivateAllPanels();
            }

			// The twitter bird is shown only on Social outside selection levels and hidden on
			// every other page.
			if(twitterBird != null && twitterIcon != null)
			{
				if(vCurrPage != MenuPage.Social)
				{
					twitterBird.gameObject.SetActive(false);
				}
				else if (!Application.loadedLevelName.ToLower().Contains ("selection"))
				{
					twitterBird.gameObject.SetActive(true);
				}
			}

            // Enable/Disable gestures as needed
            vOpenMenuGesture.enabled = vCurrPage == MenuPage.None;
            // The open gesture listens only while the menu is closed, and the swipe only on
            // Social.
            vSwipeShopGesture.enabled = vCurrPage == MenuPage.Social;

			if (!Application.loadedLevelName.ToLower ().Contains ("selection")) {
				vSocialPhone.Enable (vCurrPage == MenuPage.Social, TransitionMilliseconds);
			}
			// Each sub-page is enabled only on its own page: the shop scroller and social phone on
			// Social, the share pusher on Club.
			vShopScroller.Enable(vCurrPage == MenuPage.Social, TransitionMilliseconds);
            vSharePusher.Enable(vCurrPage == MenuPage.Club, TransitionMilliseconds);
        }

		/// <summary>
		/// Returns ball ids in a fixed order: beach, snow and the four emoji balls always, then,
		/// only inside a Photon room, one more id for each threshold reached (3, 10, 20, 50, 100,
		/// 150, 250, 400). A level of 0 is first reloaded from PlayerPrefs. This order sets the
		/// cycle the club button follows.
		/// </summary>
		private int[]  GetNewAvailableBalls()
		{
			List<int> lShow = new List<int> ();
			lShow.Add (1);
			lShow.Add (6);
			lShow.Add (11);
			lShow.Add (12);
			lShow.Add (13);
			lShow.Add (14);
			if (PhotonNetwork.inRoom) {
				if (CurrentGameLevel == 0 && PlayerPrefs.HasKey ("MyBallTargetsHit")) {
					CurrentGameLevel = PlayerPrefs.GetInt ("MyBallTargetsHit");
				}
				if (CurrentGameLevel >= 3) {
					lShow.Add (2);
				}
				if (CurrentGameLevel >= 10) {
					lShow.Add (3);
				}
				if (CurrentGameLevel >= 20) {
					lShow.Add (5);
				}
				if (CurrentGameLevel >= 50) {
					lShow.Add (4);
				}
				if (CurrentGameLevel >= 100) {
					lShow.Add (7);
				}
				if (CurrentGameLevel >= 150){
					lShow.Add (8);
				}
				if (CurrentGameLevel >= 250){
					lShow.Add (9);
				}
				if (CurrentGameLevel >= 400){
					lShow.Add (10);
				}
			}
			return lShow.ToArray ();
		}

		/// <summary>
		/// Background load of assetloader started in Start; it stays null in levels whose name does
		/// not contain "character".
		/// </summary>
		private AsyncOperation async;
		/// <summary>
		/// Waits one frame, then lets the preloaded scene activate, so it replaces the current
		/// scene once loading finishes.
		/// </summary>
		private IEnumerator LoadTheGame()
		{
			Debug.LogWarning ("Launching load the game at + " + DateTime.Now);
			yield return 0; // gives things a frame to react
			if (async != null) {
				async.allowSceneActivation = true;    
			}
		}
        /* Button Handlers */
        // Arrow button
        private void HandleArrowSelect(BaseButton pButton)
        {
            // Figure out which arrow
            ArrowButton vArrow = (ArrowButton)pButton;
            // A left arrow scrolls left, any other arrow right.
            ScrollEm(vArrow.IsLeftArrow);
        }

        // Back button
        private void HandleBackSelect(BaseButton pButton)
        {
            GoToPage(MenuPage.Main);
        }

        // Menu buttons
        private void HandleMenuSelect(BaseButton pButton)
        {
            // The target page comes from the pressed button's own GoToPage value.
            MenuButton vMenuButton = (MenuButton)pButton;
            GoToPage(vMenuButton.GoToPage);
        }

        /// <summary>
        /// Static, so the HSW display is dismissed at most once per run, even with several menus.
        /// </summary>
        private static bool bWarningDismissed = false;
        private static void UpdateOculus()
        {
            // Uses GetKey rather than GetKeyDown, so holding R recenters on every frame.
            if (Input.GetKey(KeyCode.R))
            {
                OVRManager.display.RecenterPose();
            }
            // After calling OVRManager.DismissHSWDisplay() the HSW collision quad should be permanently removed from the scene.
            // After it is removed, it may not be re-added to the scene, and must remain disabled and destroyed until the program is restarted.
            if (!bWarningDismissed)
            {
                if (OVRManager.isHSWDisplayed)
                {
                    bWarningDismissed = true;
                    OVRManager.DismissHSWDisplay();
                }
            }
        }

        private IEnumerator FadeOutPanels()
        {
            // Eases vPanelAnim from its current value to 0 over TransitionMilliseconds with the
            // progress squared, so the fade starts slowly. Example: from 1 over 1000 ms, the value
            // at 500 ms is 1 - 0.25 = 0.75. It ends after the frame that reaches 0; starting at 0
            // it updates once and ends.
            Stopwatch vTimer = Stopwatch.StartNew();
            float vStartVal = vPanelAnim;

            while (true)
            {
                float vProg = Math.Min(1f, vTimer.ElapsedMilliseconds / TransitionMilliseconds);
                vPanelAnim = Mathf.Lerp(vStartVal, 0f, (float)Math.Pow(vProg, 2));

                UpdatePanels();

                if (vPanelAnim <= 0f) {
                    break;
                }

                yield return null;
            }
        }

        private void ActivateAllPanels()
        {
            // Shows the panels at full size and alpha at once, without easing.
            vPanelAnim = 1f;
            UpdatePanels();
        }

        private void UpdatePanels()
        {
            // Applies vPanelAnim to each panel: y scale and alpha follow it, and a panel is active
            // only above 0. Example: at 0.5 the back panel scales to (1, 0.35, 1) with half alpha.
            // vPanels and vPanelScales must be the same length.
            for (int i = 0; i < vPanels.Length; ++i)
            {
                GameObject vPanel = vPanels[i];
                Vector3 vScale = vPanelScales[i];

                // Animate scale
                vScale.y *= vPanelAnim;
                vPanel.SetActive(vPanelAnim > 0f);
                vPanel.transform.localScale = vScale;

                // Animate fading.
                vPanel.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, vPanelAnim);
            }
        }
		#region FusionRooms
		/// <summary>
		/// JSON shape of one character in the demo character reply; FuseChar is the key that
		/// ScrollEm compares with SelectionAvatars names.
		/// </summary>
		public class DemoRoomChar{
			public string FuseChar{get;set;}
			public string InUse{get;set;}
			public string PhoneCallStatus{get;set;}
			public string PhoneNumber{get;set;}
		}
		public class DemoRoomChars
		{
			/// <summary>
			/// Filled by JsonFx from the reply's avis array; DemoCharResults copies each entry into
			/// avidic.
			/// </summary>
			public List<DemoRoomChar> avis;
		}
		#endregion

    }
}

/*
 * Sets up each scene's VR player rig and the scene's NPC roster. After every scene load,
 * OnLevelWasLoaded clears the NPC lists and runs LocationsSurrealStart. That method finds or
 * spawns a VR or cardboard rig, decides stereoscopic mode and sorts the active
 * SurrealNPCRoleSelector objects into the static EntireNPCList and per-role tour lists.
 * GetSceneNPCs later walks EntireNPCList and pops avatar details from the static role stacks to
 * build a map of NPC name to JSON. Static helpers test whether other avatars stand at or are
 * heading to a location, and a coroutine started in Start periodically triggers screenshot uploads
 * on the master client.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using JsonFx.Json;
using System;

public class SurrealLocationManager : MonoBehaviour
{
    /// <summary>
    /// Cleared at the start of OnLevelWasLoaded and set true only at the end of
    /// LocationsSurrealStart, so a true value means the role lists for the current scene are
    /// complete.
    /// </summary>
    public bool bLocationsLoaded;
    /// <summary>
    /// Static, so it is shared across scenes and instances; LocationsSurrealStart can set it to
    /// true, but nothing in this class sets it back to false.
    /// </summary>
    public static bool StereoscopicModeOn = false;
    public bool bMoveableSceneObjects;
    public bool bForceOculus;
    /// <summary>
    /// Static list of every active role selector found after the latest scene load;
    /// OnLevelWasLoaded clears it before refilling, so selectors from earlier scenes do not linger.
    /// </summary>
    public static List<SurrealNPCRoleSelector> EntireNPCList = new List<SurrealNPCRoleSelector>();

    //NPC starting stacks
    public static Stack<AvatarDetails.AvatarDetail> NPC_Male_Players = new Stack<AvatarDetails.AvatarDetail>();
    /// <summary>
    /// Avatar pools consumed by GetSceneNPCs: Pop removes each detail as it is handed out, so an
    /// avatar can go to only one NPC until a stack is refilled.
    /// </summary>
    public static Stack<AvatarDetails.AvatarDetail> NPC_FUSE_Male_Players = new Stack<AvatarDetails.AvatarDetail>();
    public static Stack<AvatarDetails.AvatarDetail> NPC_Female_Players = new Stack<AvatarDetails.AvatarDetail>();
    public static Stack<AvatarDetails.AvatarDetail> NPC_FUSE_Female_Players = new Stack<AvatarDetails.AvatarDetail>();
    public static Stack<AvatarDetails.AvatarDetail> NPC_Bartenders = new Stack<AvatarDetails.AvatarDetail>();
    public static Stack<AvatarDetails.AvatarDetail> NPC_Hairdressers = new Stack<AvatarDetails.AvatarDetail>();
    public static Stack<AvatarDetails.AvatarDetail> NPC_TattooArtists = new Stack<AvatarDetails.AvatarDetail>();
    public static Stack<AvatarDetails.AvatarDetail> NPC_Dealers = new Stack<AvatarDetails.AvatarDetail>();
    //NPC end stacks

    public List<SurrealNPCRoleSelector> NPCPlayerTour = new List<SurrealNPCRoleSelector>();
    /// <summary>
    /// Per-role lists filled by LocationsSurrealStart from the selectors' Role values and cleared
    /// on each scene load.
    /// </summary>
    public List<SurrealNPCRoleSelector> NPCBarTour = new List<SurrealNPCRoleSelector>();
    public List<SurrealNPCRoleSelector> NPCBlackJackDealerTour = new List<SurrealNPCRoleSelector>();
    public List<SurrealNPCRoleSelector> NPCPokerDealerTour = new List<SurrealNPCRoleSelector>();
    public List<SurrealNPCRoleSelector> NPCRouletteDealerTour = new List<SurrealNPCRoleSelector>();
    public List<SurrealNPCRoleSelector> NPCCrapsDealerTour = new List<SurrealNPCRoleSelector>();
    public List<SurrealNPCRoleSelector> NPCHairdresserTour = new List<SurrealNPCRoleSelector>();
    public List<SurrealNPCRoleSelector> NPCTattooArtistTour = new List<SurrealNPCRoleSelector>();

    public Dictionary<string, string> SeatDestinations = new Dictionary<string, string>();
 
    List<int> RelevantMoveableObjectLayers = new List<int>();

    /// <summary>
    /// Rain settings are not used here; LocationsSurrealStart copies them onto the
    /// RainFrequencyManager of the player rig when the rig has one.
    /// </summary>
    public int OddsOfRain;
    public int MinutesUntilRainStarts;
    /// <summary>
    /// A value of 0 is replaced with 500 in LocationsSurrealStart before it is applied to camera
    /// far clip planes.
    /// </summary>
    public int FarClipPlane;
    public float SecondsItRainsPlusThirty;

    public Transform[] VR_UIs;
    public GameObject GoOvrPlayer;
    public GameObject GoOvrCameraHolder;
    public Transform trOvrPlayerDirection;
    public OVRManager ovrManager;
    public Transform ColliderTreeTransform;
    public Transform ShipCameras;

    private bool bFirstTime = true;

    void Awake()
    {
        // Awake runs before Start and before any scene-load callback, so this layer list is filled
        // once for each component instance.
        RelevantMoveableObjectLayers.Add(21);
        RelevantMoveableObjectLayers.Add(11);
        RelevantMoveableObjectLayers.Add(19);
        RelevantMoveableObjectLayers.Add(24);
        RelevantMoveableObjectLayers.Add(16);
    }

    void Start()
    {
        // Starts an endless loop that lasts as long as this component's coroutines keep running;
        // Unity stops it if the object is destroyed or deactivated.
        StartCoroutine(ShipScreenshotManager());
    }

    private GameObject goCast;

    /// <summary>
    /// Returns false when any direct child of goCast sits at vLocation (Unity's Vector3 == treats
    /// nearly equal positions as equal); with goCast null the answer is always true.
    /// </summary>
    public bool SpawnLocationOpen(Vector3 vLocation)
    {
        bool bOpen = true;

        if ((goCast != null))
        {
            foreach (Transform tr in goCast.transform)
            {
                if (tr.transform.position == vLocation)
                {
                    bOpen = false;
                    break;
                }
            }
        }

        // Apart from the open check, disables the Camera and AudioListener on every direct child
        // of a scene object named "cameras" and stores that object's transform in ShipCameras.
        GameObject goShip = GameObject.Find("cameras");

        if (goShip != null)
        {
            ShipCameras = goShip.transform;

            foreach(Transform tr in ShipCameras)
            {
                Camera cam = tr.GetComponent<Camera>();
                cam.enabled = false;
                AudioListener al = tr.GetComponent<AudioListener>();
                al.enabled = false;
            }
        }

        return bOpen;
    }

    /// <summary>
    /// Checks every direct child of "Avatars" other than the caller: the location counts as taken
    /// if an avatar already stands there or its NavMeshAgent destination equals it. Returns true
    /// when no "Avatars" object exists.
    /// </summary>
    public bool DestinationLocationOpen(Transform trCaller, Vector3 vLocation)
    {
        bool bOpen = true;
        GameObject goAvatars = GameObject.Find("Avatars");

        if (goAvatars)
        {
            foreach (Transform tr in goAvatars.transform)
            {
                if (trCaller != tr)
                {
                    if (tr.transform.position == vLocation)
                    {
                        bOpen = false;
                        break;
                    }
                    else
                    {
                        // Reached only when the avatar is not at the location, so a location is
                        // refused both when occupied and when someone is already walking to it.
                        NavMeshAgent nma = tr.gameObject.GetComponent<NavMeshAgent>();
                        if (nma.destination == vLocation)
                        {
                            bOpen = false;
                            break;
                        }
                    }
                }
            }
        }
        return bOpen;
    }

    /// <summary>
    /// Static variant for a group of spots: only children of trMultiLocation on layer 11 count, and
    /// the group is closed as soon as any other avatar's NavMeshAgent is headed to one of them.
    /// </summary>
    public static bool DestinationLocationsOpen(Transform trCaller, Transform trMultiLocation)
    {
        bool bOpen = true;
        GameObject goAvatars = Surreal.goAvatarHolder; 

        if (goAvatars)
        {
            foreach (Transform tr in goAvatars.transform)
            {
                if (trCaller != tr)
                {
                    foreach (Transform trDest in trMultiLocation)
                    {
                        if (trDest.gameObject.layer == 11)
                        {
                            NavMeshAgent nma = tr.gameObject.GetComponent<NavMeshAgent>();
                            if (nma.destination == trDest.gameObject.transform.position)
                            {
                                bOpen = false;
                                // The break leaves only the inner loop; the outer loop keeps
                                // scanning other avatars, but bOpen cannot go back to true.
                                break;
                            }
                        }
                    }
                }
            }
        }
        return bOpen;
    }

    /// <summary>
    /// Builds a map of NPC name to avatar JSON for every enabled selector. Selectors that already
    /// carry Json are keyed by their lowercased name; the others receive an avatar popped from
    /// their role's stack and are keyed by that avatar's name.
    /// </summary>
    public static Dictionary<string, string> GetSceneNPCs()
    {
        Dictionary<string, string> NPC_Jsons = new Dictionary<string, string>();
        // The seed mixes the player-name hash, the scene-name hash and the current ticks truncated
        // to int, so rolls differ between calls, players and scenes.
        UnityEngine.Random.seed = Animator.StringToHash(Hotspot.SurrealPlayerName) + Animator.StringToHash(Application.loadedLevelName) + (int)DateTime.Now.Ticks;
        // Counts NPC players that won the roll; its parity and divisibility decide which stack an
        // ungendered NPC draws from.
        int iCounter = 0;

        foreach(SurrealNPCRoleSelector npcSelector in EntireNPCList)
        {
            if (npcSelector.enabled == true)
            {
                if (npcSelector.Json != string.Empty)
                {
                    NPC_Jsons[npcSelector.NPCName.ToLower()] = npcSelector.Json;
                    Debug.LogWarning("NPC name:"+npcSelector.NPCName+" and json:"+npcSelector.Json+" at "+ DateTime.Now);
                }
                else
                {
                    AvatarDetails.AvatarDetail Avatar = null;
                    switch (npcSelector.Role)
                    {
                        case SurrealNPCRoleSelector.NPCRoles.Bartender:
                            if (NPC_Bartenders.Count > 0)
                            {
                                Avatar = NPC_Bartenders.Pop();
                            }
                            break;

                        case SurrealNPCRoleSelector.NPCRoles.NPCPlayer:
                            // Each NPC player gets a new threshold between 0.4 and 0.8, so each
                            // one gets an avatar with roughly 40 to 80 percent chance. While
                            // iCounter is still 0 the roll is bypassed, so the first NPC player
                            // reached always gets one.
                            float roll = UnityEngine.Random.Range(0.0f, 1.0f);
                            float fMalePercent = 0.6f;
                            fMalePercent = UnityEngine.Random.Range(0.4f, 0.8f);

                            if ((roll <= fMalePercent) || (iCounter == 0))
                            {
                                // Incremented even when the selector names a gender, so gendered
                                // NPCs also shift the counter used for later ungendered ones.
                                iCounter ++;

                                if (npcSelector.gender.ToLower() == "male")
                                {
                                    if (NPC_Male_Players.Count > 0)
                                    {
                                        Avatar = NPC_Male_Players.Pop();
                                    }
                                } else if (npcSelector.gender.ToLower() == "female")
                                {
                                    if (NPC_Female_Players.Count > 0)
                                    {
                                        Avatar = NPC_Female_Players.Pop();
                                    }
                                }
                                else
                                {
                                    // Even counts draw female and odd counts draw male. Example:
                                    // counts 2, 4, 6 and 10 are female, with 4 and 10 eligible for
                                    // the FUSE female stack; counts 3 and 5 are male, with 5
                                    // eligible for FUSE male.
                                    if (iCounter % 2 == 0)
                                    {
                                        bool bUseWomanFUSE = false;

                                        // In scenes whose dress code contains "pool", the FUSE
                                        // female stack is used only when its top avatar has the
                                        // one name checked here; in other scenes it is always
                                        // allowed.
                                        if(Surreal.SceneDressCode.Contains("pool")) {
                                            if (NPC_FUSE_Female_Players.Count > 0) {
                                                bUseWomanFUSE = NPC_FUSE_Female_Players.Peek().name == "suzie";
                                            }
                                        } else {
                                            bUseWomanFUSE = true;
                                        }


                                        if (bUseWomanFUSE) {
                                            if (iCounter % 4 == 0 || iCounter % 10 == 0) {
                                                if (NPC_FUSE_Female_Players.Count > 0) {
                                                    Avatar = NPC_FUSE_Female_Players.Pop();
                                                }
                                            }
                                        }

                                        // Falls back to the regular female stack when the FUSE
                                        // stack was skipped or empty; if both are empty, Avatar
                                        // stays null and this NPC is left out of the result.
                                        if(Avatar == null) {
                                            if (NPC_Female_Players.Count > 0) {
                                                Avatar = NPC_Female_Players.Pop();
                                            }
                                        }

                                    } else {

                                        // FUSE male avatars are used only outside pool dress
                                        // codes, on every fifth count (5, 10, 15, …); count 10
                                        // never reaches here, since even counts go to the female
                                        // branch.
                                        bool bUseWomenFUSE = !Surreal.SceneDressCode.Contains("pool");

                                        if (iCounter %5 == 0 && bUseWomenFUSE) {
                                            if (NPC_FUSE_Male_Players.Count > 0) {
                                                Avatar = NPC_FUSE_Male_Players.Pop();
                                            }
                                        }

                                        if (Avatar == null) {
                                            if (NPC_Male_Players.Count > 0) {
                                                Avatar = NPC_Male_Players.Pop();
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        // All four dealer roles share one stack, so dealers are served in whatever
                        // order the selectors appear in EntireNPCList.
                        case SurrealNPCRoleSelector.NPCRoles.PokerDealer:
                        case SurrealNPCRoleSelector.NPCRoles.BlackJackDealer:
                        case SurrealNPCRoleSelector.NPCRoles.RouletteDealer:
                        case SurrealNPCRoleSelector.NPCRoles.CrapsDealer:
                            if (NPC_Dealers.Count > 0)
                            {
                                Avatar = NPC_Dealers.Pop();
                            }
                            break;

                        case SurrealNPCRoleSelector.NPCRoles.TattooArtist:
                            if (NPC_TattooArtists.Count > 0)
                            {
                                Avatar = NPC_TattooArtists.Pop();
                            }
                            break;

                        case SurrealNPCRoleSelector.NPCRoles.Hairdresser:
                            if (NPC_Hairdressers.Count > 0)
                            {
                                Avatar = NPC_Hairdressers.Pop();
                            }
                            break;

                    }

                    //SENDING out reply
                    if (Avatar != null)
                    {
                        if (npcSelector !=null)
                        {
                            // Writes the role onto the avatar detail before serializing so the
                            // JSON carries it, and stores the avatar name back on the selector for
                            // later lookups.
                            Avatar.role = npcSelector.Role.ToString();
                            npcSelector.NPCName = Avatar.name;

                            if(npcSelector.Role == SurrealNPCRoleSelector.NPCRoles.NPCPlayer)
                            {
                                // Only NPC players have the avatar name appended to their
                                // GameObject name, for example "Seat3" becoming "Seat3_anna".
                                npcSelector.name = npcSelector.name + "_" + Avatar.name;
                            }
                            NPC_Jsons[Avatar.name] = JsonWriter.Serialize(Avatar);
                        }
                    }
                }
            }
        }

        return NPC_Jsons;
    }

    /// <summary>
    /// True when the HMD display exists and reports a headset, or when StereoscopicModeOn is
    /// already set; the test is the same as in IsOculusPresent.
    /// </summary>
    public static bool IsOculusPresentForCamPurposes()
    {
        bool bPresent = false;

        if (OVRManager.display != null && OVRManager.isHmdPresent)
        {
            bPresent = true;
        }

        if (StereoscopicModeOn == true && bPresent == false)
        {
            bPresent = StereoscopicModeOn;
        }
        return bPresent;
    }

    /// <summary>
    /// Same test as IsOculusPresentForCamPurposes: a real headset or the static stereoscopic flag.
    /// </summary>
    public static bool IsOculusPresent()
    {
        bool bPresent = false;

        if (OVRManager.display != null && OVRManager.isHmdPresent)
        {
            bPresent = true;
        }

        if (StereoscopicModeOn == true && bPresent == false)
        {
            bPresent = StereoscopicModeOn;
        }
        return bPresent;
    }

    /// <summary>
    /// Recursively builds the hierarchy path from the root down; for example, child "Deck" under
    /// root "Ship" gives "/Ship/Deck".
    /// </summary>
    public string GetPath (Transform current)
    {
        if (current.parent == null)
            return "/" + current.name;
        return GetPath(current.parent) + "/" + current.name;
    }

    /// <summary>
    /// Waits 300 seconds between checks and uploads only on the network master client and outside
    /// the "Creation" scene, so one client uploads for the room.
    /// </summary>
    IEnumerator ShipScreenshotManager()
    {
        while (true)
        {
            yield return new WaitForSeconds(300);

            if ((Application.loadedLevelName != "Creation") && (PhotonNetwork.isMasterClient))
            {
                StartCoroutine(HotelServices.ScreenshotUploadToAmazonS3(false, false, false));
            }
        }
    }

    /// <summary>
    /// Runs after every scene load. It sets up the VR rig, decides stereoscopic mode and camera
    /// clip distance, then indexes the scene's role selectors; bLocationsLoaded stays false until
    /// all of this has finished.
    /// </summary>
    private void LocationsSurrealStart()
    {
        bLocationsLoaded = false;
        trOvrPlayerDirection = null;

        Debug.LogWarning("Checking Oculus prefab requirements at " + DateTime.Now);
        bool bgoodPlatform = Application.platform == RuntimePlatform.WindowsPlayer || (Application.platform == RuntimePlatform.Android) || (Application.platform == RuntimePlatform.OSXPlayer) || (Application.platform == RuntimePlatform.WindowsEditor);
        // Forcing VR is allowed only on the listed platforms; elsewhere the flag is cleared and
        // the rig block is skipped.
        bForceOculus = bForceOculus && bgoodPlatform;

        if (bgoodPlatform)
        {
            try
            {
                string playerObjectLocation = "Prefabs/SurrealVRSetup";

                // Cardboard setup is chosen only when native VR is off and a cardboard mode index
                // of 0 or above has been picked; otherwise the VR setup prefab is used.
                if(!UnityEngine.VR.VRSettings.enabled)
                {
                    if (MonoOrStereoCardboard.iCardboardModeChosen > -1)
                    {
                        playerObjectLocation = "Prefabs/SurrealCardboardSetup";
                    }   
                }

                GoOvrPlayer = null;
                if (playerObjectLocation.ToLower().Contains("cardboard")) //find cardboard first
                {

                    // An existing rig found at the scene root is reused, which avoids spawning a
                    // second rig when one carries over between scenes.
                    GoOvrPlayer = GameObject.Find("/SurrealCardboardSetup");
                }
                else //must be legacy oculus stuff
                {

                    GoOvrPlayer = GameObject.Find("/SurrealVRSetup");
                }
                // A rig is spawned only when none exists and either VR is forced or a headset is
                // detected.
                if (GoOvrPlayer == null)
                {
                    if (bForceOculus)
                    {
                        Debug.LogWarning("about to instantiate our Oculus prefab prefab at " + DateTime.Now);
                        GoOvrPlayer = GameObject.Instantiate(Resources.Load(playerObjectLocation)) as GameObject;
                    }
                    else if (OVRManager.display != null && OVRManager.isHmdPresent)
                    {
                        Debug.LogWarning("about to instantiate our Oculus prefab prefab because display was present at " + DateTime.Now);
                        GoOvrPlayer = GameObject.Instantiate(Resources.Load(playerObjectLocation)) as GameObject;
                    }
                }


                // if we have one of these, we need to bind it to our manager
                if (GoOvrPlayer != null)
                {
                    if (GoOvrPlayer.name.ToLower().Contains("cardboard"))
                    {
                        Cardboard cardboardScript = GoOvrPlayer.GetComponentInChildren<Cardboard>();
                        if (cardboardScript != null)
                        {
                            cardboardScript.VRModeEnabled = MonoOrStereoCardboard.UserChoseCardboard();
                        }
                    }
                    // Instantiated copies get a "(Clone)" suffix; trimming it, for example
                    // "SurrealVRSetup(Clone)" to "SurrealVRSetup", lets the root-level Find calls
                    // above match it after the next scene load.
                    if (GoOvrPlayer.name.Contains("("))
                    {
                        GoOvrPlayer.name = GoOvrPlayer.name.Substring(0, GoOvrPlayer.name.IndexOf('('));
                    }

                    RainFrequencyManager rfm = GoOvrPlayer.GetComponent<RainFrequencyManager>();

                    if (rfm)
                    {
                        rfm.OddsOfRain = OddsOfRain;
                        rfm.MinutesUntilRainStarts = MinutesUntilRainStarts;
                        rfm.SecondsItRainsPlusThirty = SecondsItRainsPlusThirty;
                    }
                    // The cardboard prefab has no OVRManager component, so ovrManager is looked up
                    // only outside cardboard mode.
                    if (!SurrealCameraInfoManager.InCardboardMode)
                    {
                        ovrManager = GoOvrPlayer.GetComponent<OVRManager>();
                    }//else leave null since we don't have a ovrmanager script in our cardboard prefab

                    if (VR_UIs != null)
                    {
                        foreach (Transform t in VR_UIs)
                        {
                            t.gameObject.SetActive(true);
                        }
                    }
                }
            }
            catch
            {
                Debug.LogWarning("crashed trying to instantiate Oculus at " + DateTime.Now);
            }
        }


        bool hmdPresent;
        // Headset detection has its own guard, so a failing display query counts as no headset.
        try
        {
            if (OVRManager.display == null)
            {
                hmdPresent = false;
            }
            else
            {
                hmdPresent = OVRManager.isHmdPresent;
            }
        }
        catch
        {
            hmdPresent = false;
        }

        Debug.LogWarning("Oculus present or forced was " + StereoscopicModeOn + " BEFORE HMD check at " + DateTime.Now);

        if (hmdPresent || bForceOculus)
        {
            // Stereoscopic mode needs an active rig as well as a detected or forced headset.
            if (GoOvrPlayer !=null && GoOvrPlayer.activeSelf == true)
            {
                StereoscopicModeOn = true;
            }
        }//else we're not in Oculus mode

        if (FarClipPlane == 0)
        {
            FarClipPlane = 500;
        }

        if (StereoscopicModeOn == true)
        {
            if (!SurrealCameraInfoManager.InCardboardMode)
            {
                // Outside cardboard mode the main camera gets the clip distance; in cardboard mode
                // every camera under the rig does instead.
                Camera.main.farClipPlane = FarClipPlane;
            }
            else
            {
                Camera[] cameras = GoOvrPlayer.GetComponentsInChildren<Camera>();

                foreach (Camera cam in cameras)
                {
                    cam.farClipPlane = FarClipPlane;
                }
            }
        }

        Debug.LogWarning("Oculus present or forced was " + StereoscopicModeOn + " AFTER HMD check at " + DateTime.Now);

        Debug.LogWarning("LocationManager: Level was " + Application.loadedLevelName + " at " + DateTime.Now);

        if (NPCPlayerTour != null && NPCPlayerTour.Count > 0)
        {
            Debug.LogWarning("In LocationManager NPC PLayer Tour Count is " + NPCPlayerTour.Count);
        }

        // Takes the first direct child whose name ends in "_colliders", ignoring case; if there is
        // none, ColliderTreeTransform keeps its previous value.
        foreach (Transform t in this.transform)
        {
            if (t.name.ToLower().EndsWith("_colliders"))
            {
                ColliderTreeTransform = t;
                break;
            }
        }

        // FindObjectsOfType returns only active objects, so selectors on inactive objects are
        // neither in EntireNPCList nor in any tour list.
        UnityEngine.Object[] objects = FindObjectsOfType(typeof(SurrealNPCRoleSelector));
        foreach (UnityEngine.Object ob in objects)
        {
            SurrealNPCRoleSelector snrs = (SurrealNPCRoleSelector)ob;
            EntireNPCList.Add(snrs);

            switch (snrs.Role)
            {
                case SurrealNPCRoleSelector.NPCRoles.Bartender:
                    NPCBarTour.Add(snrs);
                    break;
                case SurrealNPCRoleSelector.NPCRoles.BlackJackDealer:
                    NPCBlackJackDealerTour.Add(snrs);
                    break;
                case SurrealNPCRoleSelector.NPCRoles.CrapsDealer:
                    NPCCrapsDealerTour.Add(snrs);
                    break;
                case SurrealNPCRoleSelector.NPCRoles.PokerDealer:
                    NPCPokerDealerTour.Add(snrs);
                    break;
                case SurrealNPCRoleSelector.NPCRoles.RouletteDealer:
                    NPCRouletteDealerTour.Add(snrs);
                    break;
                case SurrealNPCRoleSelector.NPCRoles.Hairdresser:
                    NPCHairdresserTour.Add(snrs);
                    break;
                case SurrealNPCRoleSelector.NPCRoles.TattooArtist:
                    NPCTattooArtistTour.Add(snrs);
                    break;
                default:
                    // Selectors with any other role join the player tour only if their name is
                    // empty, is "TestNPC" or contains "npc" in any case; the rest are still kept
                    // in EntireNPCList.
                    if (snrs.NPCName == string.Empty || snrs.NPCName == "TestNPC" || snrs.NPCName.ToLower().Contains("npc"))
                    {
                        NPCPlayerTour.Add(snrs);
                    }
                    break;
            }
        }

        bLocationsLoaded = true;
        Debug.LogWarning("in LocationManager,loaded " + NPCPlayerTour.Count + " locations at " + DateTime.Now);
    }

    void Update()
    {
    }

    /// <summary>
    /// Message-box callback: choice 0 proceeds with the friend invite and any other choice cancels;
    /// in both cases the box is then closed through the same callback and level.
    /// </summary>
    void PromptToInviteChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, String EnteredText = null)
    {
        if (iChoice == 0)
        {
            OnProceedInvite();
        }
        else
        {
            OnCancelInvite();
        }

        Surreal.CloseMessageBox(PromptToInviteChoice, mbLevel);
    }

    void OnProceedInvite()
    {
        Debug.LogWarning("proceeding to invite!");
        FBRouter.FBInviteAllFriends(true);
    }

    void OnCancelInvite()
    {
        Debug.LogWarning("cancelling invite!");
        //do nothing
    }

    /// <summary>
    /// Polls every 0.1 seconds until hotSunavi exists and no transition background is showing, then
    /// shows the Yes/No invite prompt whose answer goes to PromptToInviteChoice.
    /// </summary>
    IEnumerator PromptToInviteFriends(string strKey)
    {
        while ((Hotspot.hotSunavi == null) || (Surreal.t2dTransitionBackground != null))
        {
            yield return new WaitForSeconds(0.1f);
        }

        Surreal.ShowMessageBox(PromptToInviteChoice, "Have More Surreal Fun Together!", "Invite your friends to try our app and sail the virtual world together!", strKey, null, MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Attention, string.Empty, "#736c40", null);
    }

    /// <summary>
    /// Unity calls this after each scene load; the lists must be cleared before
    /// LocationsSurrealStart refills them, or selectors from the previous scene would stay in
    /// EntireNPCList and the tours.
    /// </summary>
    void OnLevelWasLoaded(int iLevel)
    {
        Debug.LogWarning("in LocationManager, OnLevelLoaded for level iLevel was " + iLevel + " and " + Application.loadedLevelName + " at "+DateTime.Now);

        //one for each level
        bLocationsLoaded = false;

        EntireNPCList.Clear();
        NPCBarTour.Clear();
        NPCBlackJackDealerTour.Clear();
        NPCCrapsDealerTour.Clear();
        NPCPokerDealerTour.Clear();
        NPCRouletteDealerTour.Clear();
        NPCHairdresserTour.Clear();
        NPCTattooArtistTour.Clear();
        NPCPlayerTour.Clear();

        LocationsSurrealStart();
    }
}

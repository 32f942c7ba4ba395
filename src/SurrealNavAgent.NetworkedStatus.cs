using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using PelriRa;
using PelriRa.Bones;
using PelriRa.Head;

using RootMotion.FinalIK;

public partial class SurrealNavAgent : MonoBehaviour
{
    private ExitGames.Client.Photon.Hashtable
    AddGameControlStates(Animator ani, ExitGames.Client.Photon.Hashtable hashProps)
    {
        if (ani != null)
        {
            AnimatorStateInfo gameState = ani.GetCurrentAnimatorStateInfo((int)InterludeLayers.GameInterludeLayer);

            hashProps[SurrealNetworkState[SurrealNetworkStates.gamecontrolstate]] = gameState.nameHash;
            hashProps[SurrealNetworkState[SurrealNetworkStates.gamecontroltime]] = gameState.normalizedTime;
        }

        return hashProps;
    }

    private ExitGames.Client.Photon.Hashtable
    AddBaseGameControlStates(Animator ani, ExitGames.Client.Photon.Hashtable hashProps)
    {
        if (ani != null)
        {
            AnimatorStateInfo baseState = ani.GetCurrentAnimatorStateInfo((int)InterludeLayers.BaseInterludeLayer);

            hashProps[SurrealNetworkState[SurrealNetworkStates.basegamecontrolstate]] = baseState.nameHash;
            hashProps[SurrealNetworkState[SurrealNetworkStates.basegamecontroltime]] = baseState.normalizedTime;
        }

        return hashProps;
    }


    public ExitGames.Client.Photon.Hashtable CurrentState()
    {
        ExitGames.Client.Photon.Hashtable hashProps = new ExitGames.Client.Photon.Hashtable();

        // state variables
        hashProps[SurrealNetworkState[SurrealNetworkStates.status]] = name;    

        // sync the important values that conttrol the state and avatar position
        hashProps = AddCommonNavProperties(hashProps);
        hashProps = AddMecanimStates(animator, hashProps);
        hashProps = AddBaseGameControlStates(animator, hashProps);
        hashProps = AddGameControlStates(animator, hashProps);

        hashProps["time"] = PhotonNetwork.time;

        if( CurrentInteractor != null )
        {
            hashProps["CurrentInteractorPath"] = GetPath(CurrentInteractor);
        }
        else
        {
            hashProps["CurrentInteractorPath"] = null;
        }


        return hashProps;
    }

    public void UpdateNetworkedStatus(bool bSpawn, bool bSingle, ExitGames.Client.Photon.Hashtable hashProps,
                                      List<PhotonPlayer> specificPlayers = null)
    {
        if( bSingle )
        {
            hashProps[SurrealNetworkState[SurrealNetworkStates.otherplayer]] = null;
        }

        // sync my modified avatar json
        if( name == PhotonNetwork.player.name )
        {
            hashProps[SurrealNetworkState[SurrealNetworkStates.avi]] = HotelServices.AvatarJson;
        }

        // manage and sync the unique command sequence #
        int iMyNewCommand = iNetworkCommand + 1;
        hashProps[SurrealNetworkState[SurrealNetworkStates.sequence]] = iMyNewCommand;

        // a spawning agent might broadcast its name, once
        if (bSpawn)
        {
            hashProps[SurrealNetworkState[SurrealNetworkStates.status]] = name;
        }
        else
        {
            hashProps[SurrealNetworkState[SurrealNetworkStates.status]] = null;     // don't care
        }


        // sync the important values that conttrol the state and avatar position
        hashProps = AddCommonNavProperties(hashProps);
        hashProps = AddMecanimStates(animator, hashProps);
        hashProps = AddBaseGameControlStates(animator, hashProps);
        hashProps = AddGameControlStates(animator, hashProps);
        hashProps["time"] = PhotonNetwork.time;

        if( CurrentInteractor != null )
        {
            hashProps["CurrentInteractorPath"] = GetPath(CurrentInteractor);
        }
        else
        {
            hashProps["CurrentInteractorPath"] = null;
        }

        // try sending the new command
        if( PhotonNetwork.player.name == name )
        {
            // this character is ours, we should send it out ...
            iNetworkCommand = iMyNewCommand;

            if( specificPlayers == null )
            {
                Hotspot.Router.RPC("LookForNetworkInput", PhotonTargets.All, hashProps);
            }  
            else
            {
                if (specificPlayers.Count == 0)
                {
                    Hotspot.Router.RPC("LookForNetworkInput", PhotonTargets.All, hashProps);
                }
                else
                {
                    if (specificPlayers.Count == PhotonNetwork.otherPlayers.Length)
                    {
                        Hotspot.Router.RPC("LookForNetworkInput", PhotonTargets.Others, hashProps);
                    }
                    else
                    {
                        foreach ( PhotonPlayer sp in specificPlayers )
                        {
                            Hotspot.Router.RPC("LookForNetworkInput", sp, hashProps);
                        }
                    }
                }
            }
        }
        else
        if( IsNPCController() && PhotonNetwork.room != null )
        {
            // this character is an NPC and we are the NPC controller, package it into our top-level
            // room hashtable as a controller

            ExitGames.Client.Photon.Hashtable roomhash =  null;
            if( roomhash == null )
            {
                roomhash = new ExitGames.Client.Photon.Hashtable();
            }

            // find his sub-hash ...
            ExitGames.Client.Photon.Hashtable agentsubhash;
            if (roomhash.ContainsKey(name))
            {
                agentsubhash = (ExitGames.Client.Photon.Hashtable)roomhash[name];
            }
            else
            {
                agentsubhash = new ExitGames.Client.Photon.Hashtable();
            }

            // iterate over all new updated commands, and replace the repository copy for this agent ...
            foreach (string prop in hashProps.Keys)
            {
                agentsubhash[prop] = hashProps[prop];
            }

            // save updates overall
            roomhash[name] = agentsubhash;

            bool bSaved = false;
            try
            {
                roomhash[SurrealNetworkState[SurrealNetworkStates.npcs]] = name;
                Hotspot.Router.RPC("RoomPropertiesUpdate", PhotonTargets.AllBuffered, roomhash);
                bSaved = true;
            }
            catch ( Exception e)
            {
                Debug.LogWarning("failed to upload props!");
            }

            iNetworkCommand = iMyNewCommand;
        }
    }

    private void AnimatorGenderUpdate()
    {
        if (animator != null)
        {
            // handle the female update special case
            AnimatorOverrideController aoc = new AnimatorOverrideController();
            aoc.runtimeAnimatorController = animator.runtimeAnimatorController;

            // get the bundle loader
            GameObject goBundleLoader = GameObject.Find("/BundleLoader");
            AssetBundleLoader bl = goBundleLoader.GetComponent<AssetBundleLoader>();

            aoc["walk_basic"] = bl.FemaleWalk;
            animator.runtimeAnimatorController = aoc;
        }
    }

    private bool IsNetworkedPlayerPositioned(ExitGames.Client.Photon.Hashtable hashNetworkProps, GameObject gameObject)
    {
        bool bPositioned = false;

        Vector3 vPos = Vector3.zero;
        Quaternion qRot = new Quaternion(0, 0, 0, 0);
        Vector3 vDest = Vector3.zero;

        // use the passed explicit network information, if any
        ExitGames.Client.Photon.Hashtable hashProps = hashNetworkProps;

        if (hashProps == null && PhotonNetwork.connected && PhotonNetwork.room != null)
        {
            foreach (PhotonPlayer pp in PhotonNetwork.playerList)
            {
                if (pp.name == gameObject.name)
                {
                    hashProps = pp.customProperties;
                    break;
                }
            }

            
        }

        if (hashProps == null)
            return bPositioned;

        // i'm starting to wonder whether the following is really needed - since a 
        // players state shouldn't be synced until a player has selected an avatar and such ...

        if ( hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.status]) )
        {
            if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.position]))
            {
                vPos = (Vector3)hashProps[SurrealNetworkState[SurrealNetworkStates.position]];
            }
            if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.rotation]))
            {
                qRot = (Quaternion)hashProps[SurrealNetworkState[SurrealNetworkStates.rotation]];
            }
            if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.destination]))
            {
                vDest = (Vector3)hashProps[SurrealNetworkState[SurrealNetworkStates.destination]];
            }

            if (vPos == gameObject.transform.position && qRot == gameObject.transform.rotation)
            {
                bPositioned = true;
            }

            // check the semantics of the mecanim state
            if (bPositioned)
            {
                bPositioned = IsNetworkedMecanimStateSynched(hashProps, gameObject.GetComponent<Animator>());
            }
        }

        return bPositioned;
    }

    private Vector3 PositionNetworkedPlayer(ExitGames.Client.Photon.Hashtable hashNetworkProps, GameObject gameObject, out Quaternion qRot)
    {
        Vector3 vPos = Vector3.zero;

        ExitGames.Client.Photon.Hashtable hashProps = hashNetworkProps;
        qRot = Quaternion.identity;

        if (hashProps == null && PhotonNetwork.connected && PhotonNetwork.room != null)
        {
            foreach (PhotonPlayer pp in PhotonNetwork.playerList)
            {
                if (pp.name == gameObject.name)
                {
                    hashProps = pp.customProperties;
                    break;
                }
            }            
        }

        if (hashProps != null && hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.status]))
        {
            // move the avatar to that state
            Vector3 vLocalPos = new Vector3(0, 0, 0);
            NavMeshAgent nm = GetComponent<NavMeshAgent>();
            if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.position]))
            {
                vLocalPos = (Vector3)hashProps[SurrealNetworkState[SurrealNetworkStates.position]];
            }
            vPos = vLocalPos;
            if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.rotation]))
            {
                qRot = (Quaternion)hashProps[SurrealNetworkState[SurrealNetworkStates.rotation]];
            }

            // move or place the players into coordinates
            if (nm != null)
            {
                nm.Warp(vLocalPos);
                nm.enabled = false;
                transform.rotation = qRot;
                nm.enabled = true;

                if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.destination]))
                {
                    Vector3 vDestination = (Vector3)hashProps[SurrealNetworkState[SurrealNetworkStates.destination]];
                    bHaveDestination = true;
                }
            }
        }

        return vPos;
    }

    private Vector3 PositionNetworkedNPC(ExitGames.Client.Photon.Hashtable hashNetworkProps, GameObject gameObject)
    {
        Vector3 vPos = Vector3.zero;

        // find the room player state that relates to us
        ExitGames.Client.Photon.Hashtable hashProps = hashNetworkProps;

        if (hashProps == null && PhotonNetwork.connected && PhotonNetwork.room != null)
        {
            ExitGames.Client.Photon.Hashtable roomProps = PhotonNetwork.room.customProperties;

            // find our avatar information embedded into the room properties 
            if (roomProps.ContainsKey(gameObject.name))
            {
                hashProps = (ExitGames.Client.Photon.Hashtable)roomProps[gameObject.name];
            }
        }

        if (hashProps != null && hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.status]))
        {
            // move the avatar to that state
            Vector3 vLocalPos = new Vector3(0, 0, 0);
            Quaternion newQ = new Quaternion(0, 0, 0, 0);
            if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.position]))
            {
                vLocalPos = (Vector3)hashProps[SurrealNetworkState[SurrealNetworkStates.position]];
            }
            if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.rotation]))
            {
                newQ = (Quaternion)hashProps[SurrealNetworkState[SurrealNetworkStates.rotation]];
            }

            if (vLocalPos != transform.position || newQ != transform.rotation )
            {
                vPos = vLocalPos;

                NavMeshAgent myAgent = GetComponent<NavMeshAgent>();
                if( myAgent != null )
                {
                    myAgent.enabled = false;
                }
                transform.position = vLocalPos;
                transform.rotation = newQ;

                if (myAgent != null)
                {
                    myAgent.enabled = true;
                    myAgent.Warp(vLocalPos);
                }
            }
        }

        return vPos;
    }

    NavMeshAgent SetAgentProperties()
    {
        NavMeshAgent agent = gameObject.AddComponent<NavMeshAgent>();

        if (agent != null)
        {
            agent.updateRotation = !SurrealLocationManager.IsOculusPresentForCamPurposes();
            agent.updatePosition = !SurrealLocationManager.IsOculusPresentForCamPurposes();

            agent.autoRepath = true;
            agent.autoBraking = true;

            agent.radius = (agent.radius/3);

            agent.autoTraverseOffMeshLink = false;

            agent.stoppingDistance = agent.radius;
            agent.speed = MaxAgentWalkSpeed;
        }

        return agent;
    }

    void UpdateMasterColliderData()
    {
        ColliderTreeTransform = monoLocationManager.ColliderTreeTransform;

        // start the bar list over
        if (Bars != null && Bars.Count > 0)
        {
            Bars.Clear();
        }

        // sort the colliders into pool bottoms, dance floors, bars and doors
        if (ColliderTreeTransform != null)
        {
            foreach (Transform trCollider in ColliderTreeTransform)
            {
                if (trCollider.gameObject.layer == 8)
                {
                    PoolBottoms.Add(trCollider);
                }
                else
                if (trCollider.gameObject.layer == ciLayerDanceFloor)
                {
                    DanceFloors.Add(trCollider);
                }
                else
                if (trCollider.name.ToLower().StartsWith("barset_"))
                {
                    Transform trBarTable = trCollider.Find("bar_table_000");
                    if (trBarTable != null)
                    {
                        Bars.Add(trBarTable);
                    }
                }
                else
                if (trCollider.gameObject.layer == ciLayerDoor)
                {
                    trCollider.GetComponent<Collider>().isTrigger = true;
                }
            }
        }

        // the pool transitions
        if (!OffMeshTransitions.ContainsKey("pool_getin"))
        {
            OffMeshTransitions.Add("pool_getin", new OffMeshTransition("pool_getout", "pool.pool_idle"));
        }
        if (!OffMeshTransitions.ContainsKey("pool_getout"))
        {
            OffMeshTransitions.Add("pool_getout", new OffMeshTransition("pool_getin", "Locomotion.Idle"));
        }
    }

    public void ShowAviRenderers(bool bShow)
    {
        myskins.Clear();
        SkinnedMeshRenderer[] meshes = this.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (meshes != null && meshes.Length > 0)
        {
            foreach (SkinnedMeshRenderer mesh in meshes)
            {
                myskins.Add(mesh);
            }
        }

        foreach(SkinnedMeshRenderer smr in myskins)
        {
            smr.enabled = bShow;
        }
    }

    void Awake()
    {
		fbik = GetComponent<FullBodyBipedIK>();
        myskins = new List<SkinnedMeshRenderer>();
    }

    void Start()
	{
        ShowAviRenderers(false);

        // seed the random generator with something
        UnityEngine.Random.seed = Animator.StringToHash(this.name) + (int)System.DateTime.Now.Ticks;

        StartCoroutine(WalkToTarget());
        StartCoroutine(SurrealStart());
    }

    public IEnumerator AssignHeadFollowObject(GameObject goHeadFollowObject)
    {
		while(headFollow == null)
        {
            yield return 0;
        }

        while (!bInitialized)
        {
            yield return 0;
        }

        while (Hotspot.hotSunavi == null)
        {
            yield return 0;
        }
        while (!Hotspot.hotSunavi.bInitialized)
        {
            yield return 0;
        }

        if (headFollow != null)
        {
            Transform trHead = animator.GetBoneTransform(HumanBodyBones.Head);
            Vector3 vNewPos = trHead.position + (trHead.forward * 0.3f) + (trHead.up * 0.06f);

            // only assign once 
            if (bInitialized && headFollow.FollowProvider == null)
            {
                headFollow.FollowProvider = goHeadFollowObject.GetComponent<OculusFollowProvider>();
                headFollow.bFullyInitialized = false;
                headFollow.Awake();
                yield return StartCoroutine(headFollow.Start());
            }

            // OVR mod means turn off leap
            GetComponent<HandAnimator>().myLeap = false;
        }
    }

    IEnumerator TalkingProcessor()
    {
        // first time, this has to be the case always
        float fLastTalkingPoint = Time.time;
        float fSimulatedTime = Time.time;

        fLastTalkingPoint = Time.time;
        while (true)
        {
            yield return 0;

            if (animator == null)
                continue;

            int iTalkingElement = -1;
            while (TalkingQueue.Count > 0)
            {
                iTalkingElement = TalkingQueue.Dequeue();
            }

            // if there's an unhandled talking event... process it!
            if (iTalkingElement > 0)
            {
                AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo((int)InterludeLayers.TalkingInterludeLayer);
                if (astate.IsTag("donttalk"))
                {
                    int iNewTalkingState = UnityEngine.Random.Range(1, 4);

                    string sAnimToPlay = "talk" + iNewTalkingState.ToString();
                    animator.Play(sAnimToPlay, (int)InterludeLayers.TalkingInterludeLayer);
                }

                // record eitehr way
                fLastTalkingPoint =  Time.time;
            }
            else
            if (Time.time - fLastTalkingPoint > 1f)
            {
                AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo((int)InterludeLayers.TalkingInterludeLayer);
                if (astate.IsTag("talk"))
                {
                    animator.Play("talk0", (int)InterludeLayers.TalkingInterludeLayer);
                }
            }
        }
    }

    IEnumerator AddPlayerComponent(GameObject go, string strRole)
    {
        // add a component based on role if one doesn't exist
        if ( go.GetComponent(strRole) == null)
        {
            UnityEngine.Object oComp = null;
            switch (strRole)
            {
                case "Bartender":
                    oComp = go.AddComponent<Bartender>();
                break;
                
                case "Hairdresser":
                    oComp = go.AddComponent<Hairdresser>();
                break;
                
                case "TattooArtist":
                    oComp = go.AddComponent<TattooArtist>();
                break;

                case "PokerDealer":
                    oComp = go.AddComponent<PokerDealer>();
                break;

                case "BlackJackDealer":
                    oComp = go.AddComponent<BlackJackDealer>();
                break;

                case "RouletteDealer":
                    oComp = go.AddComponent<RouletteDealer>();
                break;

                case "CrapsDealer":
                    oComp = go.AddComponent<CrapsDealer>();
                break;
            }

            if( oComp == null)
            {
                Debug.LogWarning(go.name + ":no " + strRole + " component present");
            }
        }

        yield return 0;
    }

    bool IsAgentEnabledAndRelevant()
    {
        bool bInformed = false;

        // for server/client case we send times so that agent animations can be synched - a particular client shouldn't
        // interpret local walking animations on the agent, just process them simply
        if (agent != null && agent.enabled && bIsNavigatable)
        {
            bInformed = true;
        }

        return bInformed;
    }

#if (true)
    void OVRSwipeEventReset()
    {
        this.bOVRTouchPadSwipeDown = this.bOVRTouchPadSwipeLeft = this.bOVRTouchPadSwipeRight = this.bOVRTouchPadSwipeUp = false;
    }

    void HandleTouchHandler(object sender, EventArgs e)
    {

        if (MonoOrStereoCardboard.iCardboardModeChosen != -1)
            return;


        OVRTouchpad.TouchArgs touchArgs = (OVRTouchpad.TouchArgs)e;
        if (touchArgs.TouchType == OVRTouchpad.TouchEvent.SingleTap)
        {
            this.bOVRTouchPadTap = true;
        }
        else
        {
            switch (touchArgs.TouchType)
            {
                case OVRTouchpad.TouchEvent.Down:
                    this.bOVRTouchPadSwipeDown = true;
                    break;
                case OVRTouchpad.TouchEvent.Left:
                    this.bOVRTouchPadSwipeLeft = true;
                    break;
                case OVRTouchpad.TouchEvent.Right:
                    this.bOVRTouchPadSwipeRight = true;
                    break;
                case OVRTouchpad.TouchEvent.Up:
                    this.bOVRTouchPadSwipeUp = true;
                    break;
            }
        }
    }
#endif

    IEnumerator StartPseudoCardboardWalk() 
    {
        PseudoWalkFromCardboardTrigger = 1f;
        yield return new WaitForSeconds(cfAuraHeightMultiplier);
        PseudoWalkFromCardboardTrigger = 0;
    }

    IEnumerator LaunchBallIfNoDoubleClick()
    {
        bool bWorthTheWait = false;
        // in cardboard mode, the user's tapping to chooses to walk ... if not chosen (use of menu) don't wait for double-click
        if (MonoOrStereoCardboard.iCardboardModeChosen == 0)
        {
            yield return new WaitForSeconds(0.35f);
            bWorthTheWait = menu.vCurrPage == Menu.MenuPage.None;
        }
        else
        {
            bWorthTheWait = true;
        }


        // do we have ball abilities ... and is some other state, such as menu activity going on ...
        if (!Input.GetMouseButton(0) || ((MonoOrStereoCardboard.UserChoseCardboard()) && bWorthTheWait) )
        {
            if( bWorthTheWait || ((Time.time - fLastTouchTapTime) > SurrealNavAgent.DOUBLETAP_TIME))
            {
                Hotspot.LaunchBall();
            }
        }
    }

    void SDK_OnTrigger()
    {
        this.bOVRTouchPadTap = true;
    }
}

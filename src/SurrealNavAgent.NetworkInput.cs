/*
 * Turns the local user's pointer taps into raycast hits. Offline, a hit goes straight to
 * ProcessInput; in a Photon room it is packed into a Hashtable and sent with PhotonTargets.All, so
 * every client, the sender included, applies it in LookForNetworkInput. LookForNetworkInput drops
 * commands whose sequence number is not newer than iNetworkCommand. It then applies usable-object
 * snapshots, position and Mecanim parameter sync, replayed input, facial expressions and animator
 * state jumps. The remaining coroutines wait on animator state names or locomotion completion
 * before handing control back to the NavMeshAgent for waypoint hops and off-mesh-link jumps. The
 * paths share state through iNetworkCommand, iUserInputCounterCommand, bSitting and
 * bProcessingNetworkCommand.
 */
#region Using Directives

using System; using System.Collections; using System.Collections.Generic;

using ExitGames.Client.Photon;

using UnityEngine;

using PhatRobit;

#endregion Using Directives

public partial class SurrealNavAgent : MonoBehaviour
{
    // Agent looking
    public void LookForUserInput(PointingInput opi, SimpleRpgCamera scam, SurrealReticle sureticle)
    {
        // The camera is stored on every call before any early return, so it is set even when opi
        // is null.
        ourStalkingCam = scam;        

        // A disabled agent on a navigatable avatar is re-enabled before the input checks;
        // otherwise the agent.enabled guard below would reject every tap. When bIsNavigatable is
        // false the agent stays disabled and taps are ignored.
        if (agent != null && !agent.enabled && bIsNavigatable)
            agent.enabled = true;

        if (opi == null) return;
        if (opi.NewEvent)
        {
            // A tap counts as a first tap when both drag-start offsets are zero. With an Oculus
            // present every event counts as a first tap, which lets a MouseUp through even while
            // the stalking camera's GameObject is inactive.
            bool bFirstTap = (opi.fDXStart == 0 && opi.fDYStart == 0);
            if (SurrealLocationManager.IsOculusPresent())
                bFirstTap = true;

            // A wide horizontal drag while the camera is active takes this branch and never
            // reaches the raycast, so such drags do not move the agent.
            if ((Mathf.Abs(opi.fDXStart) > Screen.width / SurrealNavAgent.ciLayerPoolSidewalls) &&
                (scam.gameObject.activeSelf))
            {
                float fAngle = 360 * opi.fDX / Screen.width;
            }
            else
            {
                // Only a MouseUp can lead to a raycast; every other event goes to guiCallback
                // alone in the else branch.
                if ((opi.iEventType == (int)PointingInput.Events.MouseUp) &&
                    ((scam.gameObject.activeSelf) ||
                    ((SurrealLocationManager.IsOculusPresent()) && (bFirstTap))))
                {
                    if (agent == null) return;
                    if (!agent.enabled) return;

                    // The GUI callback sees the tap first. A true result means it consumed the
                    // tap, and the world raycast is skipped.
                    if (guiCallback != null)
                    {
                        if (guiCallback(opi)) // true - 'handled'
                            return;
                    }

                    // A MouseUp within 30 frames of the last accepted one is dropped unless it is
                    // a double click. Accepted at frame 100, a tap at frame 120 is ignored (20 <
                    // 30) and one at frame 130 is accepted. iLastEventUpFrame moves only when a
                    // tap is accepted.
                    if ((opi.iEventFrame - opi.iLastEventUpFrame >= 30) || opi.bDoubleClick)
                    {
                        opi.iLastEventUpFrame = opi.iEventFrame;
                        
                        RaycastHit hit;
                        if (HighlightAwareRaycastHit(scam, sureticle, out hit))
                        {                                
                            // The collider is sent as a transform path rather than an object
                            // reference, so that a receiving client can look up the object by that
                            // path.
                            string sHitName         = GetPath(hit.collider.transform);
                            Vector3 hitPoint        = hit.point;
                            Vector3 hitNormal       = hit.normal;
                            float hitDistance       = hit.distance;

                            // if network available, send the input to all players
                            if ((PhotonNetwork.room != null))
                            {
                                // In a room, input is broadcast only by the client whose player
                                // name equals this avatar's GameObject name. Taps on any other
                                // avatar's agent do nothing here.
                                if (PhotonNetwork.player.name == base.gameObject.name)
                                { 
                                    ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
                                    
                                    // A double click is sent as the DoubleClick event type, so
                                    // receivers can rebuild the double-click flag without the
                                    // PointingInput object.
                                    hash.Add(SurrealNetworkState[SurrealNetworkStates.userinput], opi.bDoubleClick ? (int)PointingInput.Events.DoubleClick : opi.iEventType );
                                    // Both counters are sent as current value + 1 but are not
                                    // incremented here. The local copies advance when the RPC
                                    // returns to this client, because LookForNetworkInput accepts
                                    // only values greater than the stored ones.
                                    hash.Add(SurrealNetworkState[SurrealNetworkStates.userinputcounter], iUserInputCounterCommand + 1);

                                    hash.Add(SurrealNetworkState[SurrealNetworkStates.player], base.gameObject.name);
                                    hash.Add(SurrealNetworkState[SurrealNetworkStates.sequence], iNetworkCommand + 1);
                                    hash.Add(SurrealNetworkState[SurrealNetworkStates.collider], sHitName);

                                    hash.Add(SurrealNetworkState[SurrealNetworkStates.hitPoint], hitPoint);
                                    hash.Add(SurrealNetworkState[SurrealNetworkStates.hitNormal], hitNormal);
                                    hash.Add(SurrealNetworkState[SurrealNetworkStates.hitDistance], hitDistance);
                                    // Every key just sent is copied into hashLastNetworkProps,
                                    // replacing any earlier value stored under the same key.
                                    foreach (object oKey in hash.Keys)
                                    {
                                        hashLastNetworkProps[oKey] = hash[oKey];
                                    }
                                    // In a room the tap is not processed locally at this point.
                                    // ProcessInput runs when the RPC is delivered, on this client
                                    // as well, so all clients handle the input through the same
                                    // path.
                                    Hotspot.Router.RPC("LookForNetworkInput", PhotonTargets.All, new object[1] {hash});
                                }
                            }
                            else
                            {
                                // With no room, the hit is processed at once with the live pointer
                                // and camera; no counters change.
                                ProcessInput(sHitName, hitPoint, hitNormal, hitDistance, opi, scam, opi.bDoubleClick);
                            }
                        }
                    }
                }
                else
                {
                    if (guiCallback != null)
                    {
                        guiCallback(opi);
                    }
                }
            }

            // Clearing the flag marks this event as handled, so the next call does not process it
            // again.
            opi.ResetNewEventFlag();
        }
    }

    /// <summary>
    /// Returns true when every Mecanim parameter in the command that Hotspot.MecanimParams lists,
    /// apart from AngularSpeed, Speed and Direction, already equals the animator's value. The loop
    /// stops at the first mismatch. Keys not listed leave the result unchanged, so a command with
    /// no listed keys yields true. The foreach casts each key to string.
    /// </summary>
    public bool IsNetworkedMecanimStateSynched(ExitGames.Client.Photon.Hashtable hashNetworkCommand, Animator anime)
    {
        bool bRet = true;
        foreach (string sParam in hashNetworkCommand.Keys)
        {
            if ((Hotspot.MecanimParams.ContainsKey(sParam)) && (sParam != "AngularSpeed") && (sParam != "Speed") && (sParam != "Direction"))
            {
                // The type declared in MecanimParams, not the type of the received value, picks
                // the getter and the unboxing cast; a value of another type throws
                // InvalidCastException. Floats are compared for exact equality.
                if (Hotspot.MecanimParams[sParam].GetType() == typeof(System.Single))
                {
                    bRet = (anime.GetFloat(sParam) == (float)hashNetworkCommand[sParam]);
                }
                else if (Hotspot.MecanimParams[sParam].GetType() == typeof(System.Int32))
                {
                    bRet = (anime.GetInteger(sParam) == (int)hashNetworkCommand[sParam]);
                }
                else if (Hotspot.MecanimParams[sParam].GetType() == typeof(System.Boolean))
                {
                    bRet = (anime.GetBool(sParam) == (bool)hashNetworkCommand[sParam]);
                }
                else if (Hotspot.MecanimParams[sParam].GetType() == typeof(Vector3))
                {
                    bRet = (anime.GetVector(sParam) == (Vector3)hashNetworkCommand[sParam]);
                }
                if (!bRet) break;
            }
        }
        return bRet;
    }

    /// <summary>
    /// Writes received Mecanim parameters onto anime, skipping keys MecanimParams does not list and
    /// doing nothing for a null animator. For each key, strRole decides whether the value becomes
    /// an animator parameter or is handed to a role component.
    /// </summary>
    public void SyncMecanimStates(Animator anime, ExitGames.Client.Photon.Hashtable hashNetworkCommand)
    {
        if (anime != null)
        {
            foreach (object oKey in hashNetworkCommand.Keys)
            {
                if (Hotspot.MecanimParams.ContainsKey(oKey))
                {
                    bool bUpdate = false;
                    // Players and agents with an empty role accept every listed parameter.
                    if ((strRole == "Player") || (strRole == string.Empty))
                    {
                        bUpdate = true;
                    }
                    else if (strRole == "Bartender")
                    {
                        // For a bartender, the "bartender" key is not written as a parameter; its
                        // int value is cast to Bartending and passed to MakeBartenderMove. All
                        // other keys are written.
                        bUpdate = (oKey.ToString() != "bartender") ? true : false;
                        if (!bUpdate)
                        {
                            Bartender bartender = anime.gameObject.GetComponent<Bartender>();
                            if (bartender != null)
                            {
                                bartender.MakeBartenderMove(null, (Bartender.Bartending)(int)hashNetworkCommand[oKey]);
                            }
                        }
                    }
                    else if (strRole == "BlackJackDealer")
                    {
                        // For the blackjack dealer, only the "blackjack" key can set bUpdate. A
                        // value below MIN_BILLIARDS_GOODEXPRESSIONS is written as a parameter; any
                        // other value goes to MakeDealerMove as a Dealing. Every other key leaves
                        // bUpdate false and is not written for this role.
                        if (oKey.ToString() == "blackjack")
                        {
                            bUpdate = ((oKey.ToString() != "blackjack") || ((int)hashNetworkCommand[oKey] < MIN_BILLIARDS_GOODEXPRESSIONS)) ? true : false;
                            if (!bUpdate)
                            {
                                BlackJackDealer dealer = anime.gameObject.GetComponent<BlackJackDealer>();
                                if (dealer != null)
                                {
                                    dealer.MakeDealerMove((BlackJackDealer.Dealing)(int)hashNetworkCommand[oKey]);
                                }
                            }
                        }
                    }
                    else if (strRole == "PokerDealer")
                    {
                        // The poker dealer follows the same rule as the blackjack case, keyed on
                        // "poker" and PokerDealer.Dealing.
                        if (oKey.ToString() == "poker")
                        {
                            bUpdate = ((oKey.ToString() != "poker") || ((int)hashNetworkCommand[oKey] < MIN_BILLIARDS_GOODEXPRESSIONS)) ? true : false;
                            if (!bUpdate)
                            {
                                PokerDealer dealer = anime.gameObject.GetComponent<PokerDealer>();
                                if (dealer != null)
                                {
                                    dealer.MakeDealerMove((PokerDealer.Dealing)(int)hashNetworkCommand[oKey]);
                                }
                            }
                        }
                    }
                    else if (strRole == "RouletteDealer")
                    {
                        // The roulette dealer follows the same rule, keyed on "roulette" and
                        // RouletteDealer.Dealing.
                        if (oKey.ToString() == "roulette")
                        {
                            bUpdate = ((oKey.ToString() != "roulette") || ((int)hashNetworkCommand[oKey] < MIN_BILLIARDS_GOODEXPRESSIONS)) ? true : false;
                            if (!bUpdate)
                            {
                                RouletteDealer dealer = anime.gameObject.GetComponent<RouletteDealer>();
                                if (dealer != null)
                                {
                                    dealer.MakeDealerMove((RouletteDealer.Dealing)(int)hashNetworkCommand[oKey]);
                                }
                            }
                        }
                    }
                    else if (strRole == "CrapsDealer")
                    {
                        // The craps dealer follows the same rule, keyed on "craps" and
                        // CrapsDealer.Dealing.
                        if (oKey.ToString() == "craps")
                        {
                            bUpdate = ((oKey.ToString() != "craps") || ((int)hashNetworkCommand[oKey] < MIN_BILLIARDS_GOODEXPRESSIONS)) ? true : false;
                            if (!bUpdate)
                            {
                                CrapsDealer dealer = anime.gameObject.GetComponent<CrapsDealer>();
                                if (dealer != null)
                                {
                                    dealer.MakeDealerMove((CrapsDealer.Dealing)(int)hashNetworkCommand[oKey]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any role not named above accepts every listed parameter, as a player
                        // does.
                        bUpdate = true;
                    }

                    // Locomotion values and "distance" are never copied from the network, even
                    // when the role accepted the key.
                    if (
                        (bUpdate) &&
                        (oKey.ToString() != "AngularSpeed") &&
                        (oKey.ToString() != "Speed") &&
                        (oKey.ToString() != "Direction") &&
                        (oKey.ToString() != "distance")
                    )
                    {
                        // bSitting follows the received "sit" value before it is written to the
                        // animator; the unboxing cast throws if the value is not a bool.
                        if (oKey.ToString() == "sit")
                        {
                            bSitting = ((bool)hashNetworkCommand[oKey] == true);
                        }

                        // As in IsNetworkedMecanimStateSynched, the type declared in MecanimParams
                        // picks both the setter and the cast.
                        if (Hotspot.MecanimParams[oKey].GetType() == typeof(System.Single))
                        {
                            anime.SetFloat(oKey.ToString(), (float)hashNetworkCommand[oKey]);
                        }
                        else if (Hotspot.MecanimParams[oKey].GetType() == typeof(System.Int32))
                        {
                            anime.SetInteger(oKey.ToString(), (int)hashNetworkCommand[oKey]);
                        }
                        else if (Hotspot.MecanimParams[oKey].GetType() == typeof(System.Boolean))
                        {
                            anime.SetBool(oKey.ToString(), (bool)hashNetworkCommand[oKey]);
                        }
                        else if (Hotspot.MecanimParams[oKey].GetType() == typeof(Vector3))
                        {
                            anime.SetVector(oKey.ToString(), (Vector3)hashNetworkCommand[oKey]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recreates a usable object from its path. The last '/' segment must split on '_' into at
    /// least four parts, read as root name, class type, drink color and drink style. For example,
    /// "Glass_DrinkObject_Red_Tall" gives root "Glass" and color "Red" and creates a drink through
    /// Bartender.CreateExistingDrink. With fewer than four parts the method returns without doing
    /// anything.
    /// </summary>
    void CreateUsableObject(string sObjectPath, ExitGames.Client.Photon.Hashtable hashProps)
    {
        string[] sSplit = sObjectPath.Split(new char[] { '/' });
        if (sSplit.Length < 1) return;

        string sLastPart        = sSplit[sSplit.Length - 1];
        string[] sSecondSplit   = sLastPart.Split(new char[] { '_' });
        string sRootName        = string.Empty;
        string sUsableClassType = string.Empty;
        string sDrinkColor      = string.Empty;
        string sDrinkStyle      = string.Empty;

        if (sSecondSplit.Length > 0)
        {
            if (sSecondSplit.Length < 4) return;
            if (sSecondSplit.Length >= 4)
            {
                sRootName           = sSecondSplit[0];
                sUsableClassType    = sSecondSplit[1];
                sDrinkColor         = sSecondSplit[2];
                sDrinkStyle         = sSecondSplit[3];
            }
        }
        switch (sUsableClassType)
        {
            case "DrinkObject":
                Bartender.CreateExistingDrink(hashProps, sLastPart, sRootName, sDrinkColor);
                break;
            // A class type other than DrinkObject is only logged as a warning; nothing is created.
            default:
                Debug.LogWarning("unimplemented usable object:" + sObjectPath);
                break;
        }
    }
    //
    // Walk through all our USABLE OBJECTS to make sure they exist and are refreshed...
    // 
    public void CreateUsableObjectsIfNeeded(ExitGames.Client.Photon.Hashtable UsableObjects)
    {
        // UsableObjects maps transform paths to property Hashtables; a null or empty map does
        // nothing.
        if (UsableObjects == null)
            return;

        if (UsableObjects.Count == 0)
            return;

        // Resources.FindObjectsOfTypeAll also returns inactive objects, so handlers on disabled
        // GameObjects still match by path. The array is built once, before the key loop.
        UnityEngine.Object[] UsableObjectsArray = Resources.FindObjectsOfTypeAll<UsableObjectHandler>();
        
        foreach (string sKey in UsableObjects.Keys)
        {
            string[] sObjectSplit = sKey.Split(new char[] { '/' });
            if (sObjectSplit.Length < 1)
                continue;
            
            ExitGames.Client.Photon.Hashtable hashProps = (ExitGames.Client.Photon.Hashtable)UsableObjects[sKey];
            if (hashProps != null)
            {            
                // A handler whose path matches the key is refreshed from its uocustomprops
                // snapshot instead of being recreated. If several handlers share the path, each is
                // refreshed.
                bool bFound = false;
                foreach (UnityEngine.Object oUsableObject in UsableObjectsArray)
                {
                    if (oUsableObject.GetType() == typeof(UsableObjectHandler))
                    {
                        UsableObjectHandler uoh = ((UsableObjectHandler)oUsableObject).gameObject.GetComponent<UsableObjectHandler>();
                        if (GetPath(uoh.transform) == sKey)
                        {
                            // A handler without a SetUsableObjectProperties delegate, or props
                            // without custom props, still counts as found and is left unchanged.
                            if ((uoh.SetUsableObjectProperties != null) && (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.uocustomprops])))
                            {
                                ExitGames.Client.Photon.Hashtable Snapshot = (ExitGames.Client.Photon.Hashtable)hashProps[SurrealNetworkState[SurrealNetworkStates.uocustomprops]];
                                uoh.SetUsableObjectProperties((ExitGames.Client.Photon.Hashtable)Snapshot, true);
                            }
                            bFound = true;
                        }
                    }
                }

                if (bFound)
                    continue;

                // If the props carry a parent entry whose uoname starts with this key and that
                // name resolves through transform.Find, the object is taken as present. A null
                // parent entry or an empty or missing name also skips creation.
                if (hashProps.ContainsKey(SurrealNetworkState[SurrealNetworkStates.uoparent]))
                {
                    ExitGames.Client.Photon.Hashtable hashParent = (ExitGames.Client.Photon.Hashtable)hashProps[SurrealNetworkState[SurrealNetworkStates.uoparent]];
                    if (hashParent == null)
                        continue;
                    
                    string sUOName = (string)hashParent[SurrealNetworkState[SurrealNetworkStates.uoname]];
                    if (sUOName == null) continue;
                    if (sUOName == string.Empty) continue;

                    if (sUOName.IndexOf(sKey) == 0)
                    {
                        Transform trObject = transform.Find(sUOName);
                        if (trObject != null)
                            continue;
                    }
                }

                
                // Creation is reached when no handler matched the path and the parent check did
                // not resolve; props without a parent entry also reach it.
                CreateUsableObject(sKey, hashProps);
            }
        }
    }

    /// <summary>
    /// Applies one command Hashtable, such as the one built in LookForUserInput.
    /// bProcessingNetworkCommand stays true from entry until the command is applied or dropped,
    /// including the frames spent waiting for bInitialized.
    /// </summary>
    public IEnumerator LookForNetworkInput(ExitGames.Client.Photon.Hashtable hashNetworkCommand)
    {
        bProcessingNetworkCommand = true;

        // yield return 0 waits a single frame, so the command is held until initialization
        // finishes.
        while(!bInitialized)
            yield return 0;

        // A disabled agent is re-enabled; if the field is still null it is fetched below, but not
        // enabled in this call.
        if (agent != null && !agent.enabled)
            agent.enabled = true;

        if (agent == null)
            agent = GetComponent<NavMeshAgent>();

        if (animator == null)
            animator = GetComponent<Animator>();

        int iNewNetworkCommand = -1;
        if (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.sequence]))
            iNewNetworkCommand = (int)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.sequence]];
                
        // A command without a sequence number is dropped.
        if (!hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.sequence]))
        {
            bProcessingNetworkCommand = false;
            yield break;
        }

        // Only strictly newer commands are applied. With iNetworkCommand at 5, sequence 4 or 5 is
        // dropped, while 6 is applied and stored.
        if (iNewNetworkCommand <= iNetworkCommand)
        {
            bProcessingNetworkCommand = false;
            yield break;
        }

        if (iNewNetworkCommand > iNetworkCommand)
        {
            if (iNewNetworkCommand >= 0)
                iNetworkCommand = iNewNetworkCommand;

            if (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.usableobjects]))
            {
                CreateUsableObjectsIfNeeded((ExitGames.Client.Photon.Hashtable)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.usableobjects]]);            
            }

            // The status key triggers positioning and then Mecanim parameter sync, in that order.
            // NPCs and player avatars are positioned by separate helpers.
            if (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.status]))
            {
                // compute where the agent and avatar should be... handling the case where the avatar may have translated/rotated

                if (bIsAnNPC)
                {
                    Vector3 vTest = PositionNetworkedNPC(hashNetworkCommand, base.gameObject);
                    // A client that is not the NPC controller follows the received waypoint index.
                    // The role selector is looked up by path; if the lookup fails, the surre
                    // already stored is used, and without one no waypoint is taken.
                    if ((hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.npcs_waypoint])) && (!IsNPCController()))
                    {
                        int iWayPoint = (int)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.npcs_waypoint]];

                        string sFullyQualifiedSurrePath = (string)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.npcs_surre]];
                        if (sFullyQualifiedSurrePath != null)
                        {
                            Transform trSurre = transform.Find(sFullyQualifiedSurrePath);
                            if (trSurre)
                            {
                                surre = trSurre.gameObject.GetComponent<SurrealNPCRoleSelector>();
                            }
                        }
                        if (surre != null)
                        {
                            GotoNPCWayPoint(false, false, iWayPoint);
                        }
                    }
                }
                else
                {
                    // Players are placed by PositionNetworkedPlayer; its returned position and
                    // rotation are not used further here.
                    Quaternion qRotNetworked = Quaternion.identity;
                    Vector3 vTest = PositionNetworkedPlayer(hashNetworkCommand, base.gameObject, out qRotNetworked);
                }

                SyncMecanimStates(animator, hashNetworkCommand);
            }

            if (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.otherplayer]))
            {
                // The nested otherplayer table carries another avatar's name under the status key.
                // That avatar is looked up under /Avatars/ and synced with SyncMecanimStates,
                // which filters with this agent's strRole, not the other avatar's.
                ExitGames.Client.Photon.Hashtable hashSecond = (ExitGames.Client.Photon.Hashtable)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.otherplayer]];

                if ((hashSecond != null) && (hashSecond.ContainsKey(SurrealNetworkState[SurrealNetworkStates.status])))
                {
                    string sName = (string)hashSecond[SurrealNetworkState[SurrealNetworkStates.status]];

                    Transform trOtherAvi = transform.Find("/Avatars/" + sName);
                    if (trOtherAvi != null)
                    {
                        Animator otherAnim = trOtherAvi.gameObject.GetComponent<Animator>();
                        if (otherAnim != null)
                        {
                            SyncMecanimStates(otherAnim, hashSecond);
                        }
                    }
                }            
            }

            if (
                (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.userinput])) &&
                (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.userinputcounter]))
            )
            {
                int iActualEvent = (int)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.userinput]];
                int iNewUserInputCounter = (int)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.userinputcounter]];
                // Input is replayed only when its counter is newer than the last one applied,
                // independently of the sequence check. With a stored counter of 3, counter 4 is
                // replayed and stored, and a repeat of 4 is skipped. The pointer and camera are
                // passed as null, and the double-click flag is rebuilt from the event type.
                if (iNewUserInputCounter > iUserInputCounterCommand)
                {
                    iUserInputCounterCommand = iNewUserInputCounter;
                    
                    string sFullyQualifiedHitName = (string)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.collider]];
                    Vector3 hitPoint = (Vector3)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.hitPoint]];
                    Vector3 hitNormal = (Vector3)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.hitNormal]];
                    float hitDistance = (float)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.hitDistance]];
                    ProcessInput(sFullyQualifiedHitName, hitPoint, hitNormal, hitDistance, null, null, (iActualEvent == (int)PointingInput.Events.DoubleClick) ? true : false);
                }
            }

            if (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.emotion]))
            {
                // The strength, time and revert keys are read from the same command whenever the
                // emotion key is present.
                CommonFacialExpressions ce = (CommonFacialExpressions)(int)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.emotion]];
                float fstrength = (float)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.emotionstrength]];
                float ftime = (float)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.emotiontime]];
                bool bRevert = (bool)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.emotionrevert]];
                MakeCommonFacialExpression(ce, fstrength, ftime, bRevert);
            }

            if (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.gamecontrolstate]))
            {
                // The start time is shifted by the time elapsed since the command was stamped.
                // With a sent time of 0.2, a "time" stamp of 100.0 and PhotonNetwork.time at
                // 100.3, layer 5 plays iState from 0.5. The "time" value must be boxed as a
                // double.
                int iState = (int)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.gamecontrolstate]];
                float fTime = (float)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.gamecontroltime]];
                fTime = fTime + (float)(PhotonNetwork.time - (double)hashNetworkCommand["time"]);
                animator.Play(iState, 5, fTime);
            }

            if (hashNetworkCommand.ContainsKey(SurrealNetworkState[SurrealNetworkStates.basegamecontrolstate]))
            {
                int iState = (int)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.basegamecontrolstate]];
                float fTime = (float)hashNetworkCommand[SurrealNetworkState[SurrealNetworkStates.basegamecontroltime]];
                fTime = fTime + (float)(PhotonNetwork.time - (double)hashNetworkCommand["time"]);
                // The interactor named in the command is set before the base-layer state jump; an
                // empty or unresolved path leaves the current interactor unchanged.
                if (hashNetworkCommand.ContainsKey("CurrentInteractorPath"))
                {
                    string FullInteractorPath = (string)hashNetworkCommand["CurrentInteractorPath"];
                    if (FullInteractorPath != null)
                    {
                        if (FullInteractorPath != string.Empty)
                        {
                            Transform trInteractor = transform.Find(FullInteractorPath);
                            if (trInteractor != null)
                            {
                                SetCurrentInteractor(trInteractor);
                            }
                        }
                    }
                }
                animator.Play(iState, 0, fTime);
            }
        }
        bProcessingNetworkCommand = false;
        yield break;
    }

    // =========================
    // NPC AGENT FUNCTIONALITY
    // =========================
    public  IEnumerator PrepareForNextNPCWayPoint(float StayHere)
    {
        // Polls once a second: it waits for initialization, for the walk to its target to end and,
        // when an animator exists, for locomotion to finish. It then waits StayHere seconds and
        // calls GotoNPCWayPoint with -1 instead of a received waypoint index.
        while (!bInitialized)
            yield return new WaitForSeconds(1);

        while(bWalkingToTarget)
            yield return new WaitForSeconds(1);

        if (animator != null)
        {
            bool bCompleted = false;
            while (!bCompleted)
            {
                yield return new WaitForSeconds(1);
                if (IsLocomotionComplete(animator))
                    bCompleted = true;
            }
        }

        yield return new WaitForSeconds(StayHere);

        GotoNPCWayPoint(false, false, -1);
    }

    public IEnumerator EnableAgentAfterStep(string statecheck, Vector3 point, bool bFromNetwork)
    {
        // Checks base layer 0 once per frame until the state named statecheck is active, then
        // enables the agent and sets its destination. If that state is never reached, the
        // coroutine keeps waiting.
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        while (!state.IsName(statecheck))
        {
            yield return 0;
            state = animator.GetCurrentAnimatorStateInfo(0);
        }
        agent.enabled = true;
        agent.destination = point;
    }

    // ***** ANIMATOR BOOLEANS ARE MY NEW FRIEND *****
    public IEnumerator ExecuteStepAfterStep(string statecheck, string newstate)
    {
        // bInExecuteStepAfterStep is true while the coroutine waits and is cleared after the
        // booleans are set.
        bInExecuteStepAfterStep = true;

        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

        // newstate is a comma-separated list of bool parameter names, each set to true; names are
        // not trimmed, so "a, b" sets " b". An empty statecheck skips the wait.
        string[] animbooleans = newstate.Split(new char[] { ',' });

        if (statecheck != string.Empty)
        {
            while (!state.IsName(statecheck))
            {
                yield return 0;
                state = animator.GetCurrentAnimatorStateInfo(0);
            }
        }

        foreach (string anb in animbooleans)
        {
            animator.SetBool(anb, true);
            if (anb == "sit")
            {
                bSitting = true;
            }
        }

        bInExecuteStepAfterStep = false;
    }

    public void MatchOurTarget(
        AvatarTarget aviTarget, 
        Vector3 vTargetPosition, 
        Quaternion qTargetRotation,
        MatchTargetWeightMask mtMask
    )
    {
        // Parameter names come from the lowercased target name; AvatarTarget.Root reads
        // "rootmatchstart" and "rootmatchend". Matching starts only while the start value is above
        // zero, and both values are passed to MatchTarget as normalized start and end times.
        string sLowerCaseTargetName = aviTarget.ToString().ToLower();
        float fMatchStart           = animator.GetFloat(sLowerCaseTargetName + "matchstart");
        float fMatchEnd             = animator.GetFloat(sLowerCaseTargetName + "matchend");

        if (fMatchStart > 0)
        {
            animator.MatchTarget(vTargetPosition, qTargetRotation, aviTarget, mtMask, fMatchStart, fMatchEnd);
        }
    }

    /// <summary>
    /// Lands the jump on the off-mesh link's end, facing along the link, while the animation's
    /// "rootmatchstart" curve is set.
    /// </summary>
    void MatchOurTargets(OffMeshLinkData offdata)
    {
        MatchOurTarget(AvatarTarget.Root, offdata.endPos, OffMeshLinkRotation, new MatchTargetWeightMask(Vector3.one, 1f));
    }

    public IEnumerator ExecuteOffMeshLinkAfterJump(string initialcondition, string statecheck)
    {
        // Runs a scripted jump across the agent's current off-mesh link. It turns the agent toward
        // the link and moves it to the link start, target-matches the root to the link end, then
        // completes the link and resumes the agent once the animation reaches statecheck or nears
        // its end.
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

        OffMeshLinkData offdata = agent.currentOffMeshLinkData;
        // The link is deactivated while the scripted jump runs and reactivated once the match
        // animation is nearly through.
        agent.ActivateCurrentOffMeshLink(false);
        
        // do any repositioning here ( i.e. character is not aligned with the plane))
        Quaternion startRot = this.transform.rotation;
        Vector3 startPos = this.transform.position;

        float blendTime = 1.0f;
        float tblend = 0.0f;
        
        // Height is removed so LookRotation gives a yaw-only rotation along the link.
        Vector3 alignDir = offdata.endPos - offdata.startPos;
        alignDir.y = 0; // ignore height for orientation

        // OffMeshLinkRotation must be set before MatchOurTargets runs, because the match uses it
        // as the target rotation.
        OffMeshLinkRotation = Quaternion.LookRotation(alignDir);

        // slerp it nicely back first rotation....
        do
        {
            // Position and rotation blend over blendTime, one second; at tblend 0.5 the agent is
            // halfway to the link start. The last frame may stop short of 1, so the position is
            // set exactly after the loop.
            this.transform.position = Vector3.Lerp(startPos, offdata.startPos, tblend / blendTime);
            this.transform.rotation = Quaternion.Slerp(startRot, OffMeshLinkRotation, tblend / blendTime);
            yield return 0;
            tblend += Time.deltaTime;            
        } while (tblend < blendTime);

        this.transform.position = offdata.startPos; // reset to start position
        
        MatchOurTargets(offdata);

        // wait for target match to settle
        do
        {
            // This loop waits for the target match: it exits once the current state's
            // normalizedTime passes 0.98 or reaches 1.
            yield return 0;
            state = animator.GetCurrentAnimatorStateInfo(0);
            // break out we got pretty close...
            if (state.normalizedTime > .98f)
            {
                break;
            }

        } while (state.normalizedTime < 1.0f);

        // assuming we've gone mostly through the animation 
        agent.ActivateCurrentOffMeshLink(true);

        // Matching is stopped before the landing phase so it no longer pulls the root.
        animator.InterruptMatchTarget();        

        Vector3 vCurrentPos = this.transform.position;

        do
        {
            // The loop exits once normalizedTime passes 0.98 or the state named statecheck is
            // reached.
            state = animator.GetCurrentAnimatorStateInfo(0);
            float tlerp = state.normalizedTime;
            Vector3 newpos = Vector3.Lerp(vCurrentPos, offdata.endPos, tlerp);
            tlerp *= 3.14159f;
            newpos.y = 0.4f * Mathf.Sin(tlerp);
            
            if (state.normalizedTime > .98f)
            {
                break;
            }

            yield return 0;
        } while (!state.IsName(statecheck));
        

        // Completing the link, clearing the bool that started the jump and resuming the agent hand
        // movement back to navigation.
        agent.CompleteOffMeshLink();
        animator.SetBool(initialcondition, false);        
        agent.Resume();
    }
    
    public IEnumerator GotoWayPointAfterTransition(string statecheck)
    {
        // Polls once a second until base layer 0 is in statecheck, then takes the next waypoint.
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

        while (!state.IsName(statecheck))
        {
            yield return new WaitForSeconds(1); // let's not busy loop ourselves
            state = animator.GetCurrentAnimatorStateInfo(0);
        }

        // we're first off NOT already in a transition to the state...
        // so we wait until animator is in finished transition to that state...
        if ((waypoints != null) && (!animator.IsInTransition(0)) && (waypoints.Count > 0))
        {
            // If the animator is still transitioning when the state is first seen, no waypoint is
            // taken and the coroutine ends. A dequeued waypoint at Vector3.zero is consumed
            // without setting a destination.
            WayPoint wp = waypoints.Dequeue();
            if (wp != null)
            {
                if (wp.point != Vector3.zero)
                {
                    agent.destination = wp.point;
                }
            }
        }
    }

    public void OnTriggerStay(Collider other)
    {
        // Runs on each physics step while another collider stays in this trigger; only colliders
        // on the ciLayerPoolWater layer whose name contains "pool_water", ignoring case, get past
        // these checks.
        if (other.gameObject.layer == ciLayerPoolWater)
        {
            if (other.gameObject.name.ToLower().Contains("pool_water"))
            {
                if (animator.GetBool("pool_walk_swim") == true)
                {
                    animator.SetBool("pool_walk_swim", true);
                    animator.SetBool("pool_swim_walk", false);
                }
            }
        }
    }
}

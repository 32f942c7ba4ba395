/*
 * Drives the avatar's activity animations and the behaviour of non-player characters. Most
 * Make*Move methods write a move value into an Animator integer named for the activity. They are
 * gated so that only the star or the client controlling an NPC writes it, and then call
 * UpdateNetworkedStatus. For NPCs, GenerateRandomSpawnPoint picks a role selector and stores it in
 * the shared surre field, and RoleAdjustedSpawnLocation turns it into a position. GotoNPCWayPoint
 * and NPCActionController later read that field to pick waypoints and to issue periodic random
 * moves. Seat claims go through monoLocationManager.SeatDestinations, keyed by transform path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class SurrealNavAgent : MonoBehaviour
{
    /// <summary>
    /// Yields one frame, then reads the base layer's state. Only when that state carries the
    /// tattoo_sit tag does it dress the actor in "private", and it skips the dressing when that is
    /// already the last dress code, so repeated events don't redress.
    /// </summary>
    private IEnumerator ReactoToTattooSitEvent(int iEvent)
    {
        yield return 0;
        AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);
        if (astate.IsTag("tattoo_sit"))
        {
            if(Surreal.FindActor(gameObject).LastDressCode != "private")
            {
                Surreal.FindActor(gameObject).DressAvatar(gameObject, "private", false);
            }
        }
    }
    
    /// <summary>
    /// Hands the work to the coroutine above, so the state check runs on the next frame rather than
    /// inside this call.
    /// </summary>
    private void TattooSitEvent(int iEvent)
    {
        StartCoroutine(ReactoToTattooSitEvent(iEvent));
    }

    /// <summary>
    /// Does nothing unless there is an animator and this client is the star or the NPC's
    /// controller. The interactor is recorded before the tattoosit parameter is set. A nonzero move
    /// also switches the dress code to private. A zero move clears the parameter but leaves the
    /// current clothing. The closing UpdateNetworkedStatus call carries an empty extra-state table.
    /// </summary>
    public void MakeTattooMove(TattooSit tattooMove, Transform trInteractor)
    {
        if( animator != null)
        {
            if (bIsStar || IsNPCController())
            {
                SetCurrentInteractor(trInteractor);
                animator.SetInteger("tattoosit", (int)tattooMove);
                if ( (int)tattooMove != 0 && Surreal.FindActor(gameObject).LastDressCode != "private")
                {
                    Surreal.FindActor(gameObject).DressAvatar(gameObject, "private", false);
                }
                UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
            }
        }
    }

    public void gymIdleMove(int iMove)
    {
    }

    /// <summary>
    /// Freezes the whole animator at speed 0 while the base layer is in a gym_yoga_loop-tagged
    /// state, holding the pose. The freeze lasts until MakeGymMove sets the speed back to 1.
    /// </summary>
    public void yogaMove(int iMoveCount)
    {
        if (animator != null)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsTag("gym_yoga_loop"))
            {
                animator.speed = 0f;
            }
        }
    }

    public bool IsInGymMove(Transform trGymApparatus)
    {
        bool bInGymMove = false;

        Animator animatorOther = null;
        if (trGymApparatus != null)
        {
            animatorOther = trGymApparatus.gameObject.GetComponent<Animator>();
        }

        GymMove gMove = (GymMove)animator.GetInteger("gym");
        bInGymMove = (int)gMove != 0 && (int)gMove < 91 || (int)gMove > 102;
        return bInGymMove;
    }
    
    /// <summary>
    /// Follows the same pattern as the slots, blackjack, poker, craps and roulette methods below.
    /// It writes the move as an integer to the parameter for that activity, but only on the star's
    /// client or the NPC's controlling client, then calls UpdateNetworkedStatus with an empty
    /// table. A value of 0 is written like any other value.
    /// </summary>
    public void MakeServicePersonMove(ServicePersonMove serviceMove)
    {
        if (animator != null)
        {
            if (bIsStar || IsNPCController())
            {
                animator.SetInteger("serviceperson", (int)serviceMove);
                UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
            }
        }
    }
    
    /// <summary>
    /// Unlike the casino methods, this has no star or controller gate and no network update. It
    /// resumes a frozen animator, handles leaving a gym mat mid-yoga, and then sets the gym value
    /// on the avatar, the apparatus animator and the apparatus's handlers.
    /// </summary>
    public void MakeGymMove(GymMove gymMove, Transform trGymApparatus)
    {
        if (animator != null)
        {
            // A pose frozen by yogaMove is released here, so any following gym move, including the
            // one that ends the activity, actually plays.
            if (animator.speed == 0f)
            {
                animator.speed = 1f;
            }
            Animator animatorOther = null;
            if (trGymApparatus != null)
            {
                animatorOther = trGymApparatus.gameObject.GetComponent<Animator>();
            }
            
            // Leaving a gym mat while still in the yoga loop plays the reverse clip from the
            // mirrored point. For example, a normalizedTime of 0.3 starts the reverse at 0.7, so
            // the pose unwinds from where it currently is.
            if(trGymApparatus != null && trGymApparatus.name.Contains("gymmat") && gymMove == GymMove.no_gym )
            {
                AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);
                if (astate.IsTag("gym_yoga_loop"))
                {
                    animator.Play("gym_yoga_loop_reverse", 0, 1 - astate.normalizedTime);
                }
            }
            
            Debug.LogWarning("for " + animator.name + "setting gym value to " + gymMove + " at " + System.DateTime.Now);
            // The apparatus animator, when the apparatus has one, receives the same number, so
            // both state machines are driven by one value.
            animator.SetInteger("gym", (int)gymMove);
            if (animatorOther != null)
            {
                animatorOther.SetInteger("gym", (int)gymMove);
            }
            if (trGymApparatus != null)
            {
                // Every GymHandler anywhere under the apparatus is pointed at this agent while the
                // move value is nonzero, and reset to null when it is 0.
                GymHandler [] handlers = trGymApparatus.gameObject.GetComponentsInChildren<GymHandler>();
                foreach( GymHandler handler in handlers)
                {
                    handler.mySunavi = (int)gymMove != 0 ? this : null;
                }
            }
            
        }
    }
    
    /// <summary>
    /// Has no star or controller gate and makes no network call. The interactor is set only for
    /// nonzero moves. Picking up the ball sets the integer and also fires the bowlingballpickup
    /// trigger.
    /// </summary>
    public void MakeBowlingMove(BowlingMove bowlingMove, Transform trBall)
    {
        if (animator != null)
        {
            if ((int)bowlingMove != 0)
            {
                SetCurrentInteractor(trBall);
            }
            if (bowlingMove == BowlingMove.bowling_pickupball)
            {
                animator.SetInteger("bowling", (int)bowlingMove);
                animator.SetTrigger("bowlingballpickup");
            }
            else
            {
                animator.SetInteger("bowling", (int)bowlingMove);
            }
            // Throwing or putting the ball down releases the right-hand hold by setting
            // righthandhold to 0.
            if (bowlingMove == BowlingMove.bowling_throw1 || bowlingMove == BowlingMove.bowling_throw2 || bowlingMove == BowlingMove.bowling_putdownball)
            {
                animator.SetInteger("righthandhold", 0);
            }
            // For a throw, trBall must be non-null and carry a BowlingBallController. Its state is
            // switched to BeingThrown here.
            if (bowlingMove == BowlingMove.bowling_throw1 || bowlingMove == BowlingMove.bowling_throw2)
            {
                BowlingBallController ballControl = trBall.gameObject.GetComponent<BowlingBallController>();
                ballControl.ballState = BowlingBallController.BowlingBallState.BeingThrown;
            }
        }
    }
    
    public void MakeSlotsMove(SlotsMove slotsMove)
    {
        if (animator != null)
        {
            if (bIsStar || IsNPCController())
            {
                animator.SetInteger("slots", (int)slotsMove);
                UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
            }
        }
    }
    
    public void MakeBlackJackMove(BlackJackMove blackjackMove)
    {
        if (animator != null)
        {
            if (bIsStar || IsNPCController())
            {
                animator.SetInteger("blackjack", (int)blackjackMove);
                UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
            }
        }
    }
    
    public void MakePokerMove(PokerMove pokerMove)
    {
        if (animator != null)
        {
            if (bIsStar || IsNPCController())
            {
                animator.SetInteger("poker", (int)pokerMove);
                UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
            }
        }
    }
    
    public void MakeCrapsMove(CrapsMove crapsMove)
    {
        if (animator != null)
        {
            if (bIsStar || IsNPCController())
            {
                animator.SetInteger("craps", (int)crapsMove);
                UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
            }
        }
    }
    
    public void MakeRouletteMove(RouletteMove rouletteMove)
    {
        if (animator != null)
        {
            if (bIsStar || IsNPCController())
            {
                animator.SetInteger("roulette", (int)rouletteMove);
                UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
            }
        }
    }
    
    /// <summary>
    /// Returns true only when a free seat was claimed. Sending the agent to a door, or finding
    /// neither seats nor doors, returns false.
    /// </summary>
    public bool GotoRandomSeat(SurrealNPCRoleSelector surre, Transform wayPoint)
    {
        List<Transform> listChairs = new List<Transform>();
        List<Transform> listDoors = new List<Transform>();
        // GetComponentsInChildren includes the waypoint itself, so a waypoint on a seat or door
        // layer is a candidate along with its descendants.
        Transform[] kids = wayPoint.GetComponentsInChildren<Transform>();
        
        foreach( Transform kid in kids)
        {
            if (kid.gameObject.layer == SurrealNavAgent.ciLayerSeat ||  kid.gameObject.layer == SurrealNavAgent.ciLayerChaiseLounge ||  kid.gameObject.layer == SurrealNavAgent.ciLayerBarStool)
            {
                listChairs.Add(kid);
            }
            else if( kid.gameObject.layer == SurrealNavAgent.ciLayerDoor)
            {
                listDoors.Add(kid);
            }
        }
        bool bSitting = false;
        if (listChairs.Count > 0)
        {
            foreach (Transform chair in listChairs)
            {
                string strChairPath = GetPath(chair);
                // The first chair in hierarchy order whose full transform path is not yet a key
                // wins. Keying by path keeps two same-named chairs in different groups apart. The
                // value stored is the claiming agent's name.
                if (!monoLocationManager.SeatDestinations.ContainsKey(strChairPath))
                {
                    // The seat isn't taken, so claim it and go sit there.

                    surre.NextWayPoint = chair;

                    bSitting = true;
                    monoLocationManager.SeatDestinations.Add(strChairPath, agent.name);
                    
                    Debug.LogWarning(agent.name + " is going to " + chair.GetComponent<Collider>().name + " at " + System.DateTime.Now);

                    GotoSeat(chair.GetComponent<Collider>(), Vector3.zero);
                    break;
                }
            }
        }
        // The door fallback runs only when no seat was claimed. The chosen door becomes the
        // selector's next waypoint before the door request is made.
        if (listDoors.Count > 0 && !bSitting)
        {
            int iIndex = Random.Range(0, listDoors.Count - 1);
            surre.NextWayPoint = listDoors[iIndex];
            ProcessDoorRequest(listDoors[iIndex], false);
        }
        return bSitting;
    }

    /// <summary>
    /// Returns true for the three seating layers: chaise lounge, bar stool and seat.
    /// GotoNPCWayPoint uses it to decide whether a waypoint can be sat on directly.
    /// </summary>
    public bool IsSeatLayer(int layer)
    {
        bool bSeat = false;
        switch( layer)
        {
            case SurrealNavAgent.ciLayerChaiseLounge:
            case SurrealNavAgent.ciLayerBarStool:
            case SurrealNavAgent.ciLayerSeat:
                bSeat = true;
                break;
            default:
                bSeat = false;
                break;
        }
        return bSeat;
    }
    
    /// <summary>
    /// Starts the HighlightDoor coroutine for the current interactor, tagged with this object's
    /// name. The event integer is not read.
    /// </summary>
    public void DoorOpenEventFromAnimation(int iEvent)
    {
        StartCoroutine(HighlightDoor(CurrentInteractor, name));
    }

    /// <summary>
    /// Runs as the arrival callback that GotoNPCWayPoint passes to ActuallyGo, with the waypoint
    /// transform as user data. Anything other than a Transform would fail the cast. On a door layer
    /// it sets the poses integer to 7.
    /// </summary>
    public void ArrivedAtNPCDestination(object oUserData)
    {
        Transform tr = (Transform)oUserData;
        if( tr.gameObject.layer == ciLayerDoor)
        {
            animator.SetInteger("poses", 7);
        }
    }
    
    public void GotoNPCWayPoint( bool bStartTour, bool bResetTour = false, int iWayPointToGo = -1)
    {
        if (!bIsAnNPC)
        {
            if (iWayPointToGo == -1)
            {
                Debug.LogWarning(name + " Deciding on NPC Waypoint with starttour " + bStartTour + " at " + System.DateTime.Now);
            }
            else
            {
                Debug.LogWarning(name + " received waypoint " + iWayPointToGo + " at " + System.DateTime.Now);
            }
        }
        // -1 means the waypoint is chosen here. Any other value is an index already chosen, for
        // example one received from the network, and it skips both selection and the broadcast.
        if (iWayPointToGo == -1)
        {
            // First see if we have any we definitely want to go to

            for (int iWayPoint = 0; iWayPoint < surre.NPCWayPoints.Count; iWayPoint++)
            {
                // Starting a tour takes the first non-null waypoint in list order and stops
                // scanning.
                if (bStartTour)
                {
                    if (surre.NPCWayPoints[iWayPoint].WayPoint != null)
                    {
                        iWayPointToGo = iWayPoint;
                        surre.NextWayPoint = surre.NPCWayPoints[iWayPoint].WayPoint;
                        break;
                    }
                }
                else
                {
                    // In loop mode, each search first looks forward from the index after
                    // iCurrentWayPointStep. Only if nothing is found does it look from 0 up to
                    // that step. For example, with 5 slots and a step of 2, it tries 3 and 4, then
                    // 0 and 1.
                    if (surre.LoopWayPoints)
                    {
                        // find the next one
                        for (int iTry = surre.iCurrentWayPointStep + 1; iTry < surre.NPCWayPoints.Count; iTry++)
                        {
                            if (surre.NPCWayPoints[iTry].WayPoint != null)
                            {
                                // We found one!
                                iWayPointToGo = iTry;
                                surre.NextWayPoint = surre.NPCWayPoints[iTry].WayPoint;

                                // Move along so next time we find the next one.
                                surre.iCurrentWayPointStep++;
                                if (surre.iCurrentWayPointStep > surre.NPCWayPoints.Count)
                                {
                                    surre.iCurrentWayPointStep = 0;
                                }
                                break;
                            }
                        }
                        if (iWayPointToGo == -1)
                        {
                            // find the next one
                            for (int iTry = 0; iTry < surre.iCurrentWayPointStep; iTry++)
                            {
                                if (surre.NPCWayPoints[iTry].WayPoint != null)
                                {
                                    // We found one!
                                    iWayPointToGo = iTry;
                                    surre.NextWayPoint = surre.NPCWayPoints[iTry].WayPoint;

                                    // Move along so next time we find the next one.
                                    surre.iCurrentWayPointStep++;
                                    if (surre.iCurrentWayPointStep > surre.NPCWayPoints.Count)
                                    {
                                        surre.iCurrentWayPointStep = 0;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Random mode draws at most five indices on each pass of the outer loop.
                        // It keeps the first draw that lands on a non-null waypoint, and draws on
                        // null slots use up tries.
                        int iTryCount = 0;
                        while (iWayPointToGo != iWayPoint && iTryCount++ < 5)
                        {
                            // Random.Range with ints excludes the upper bound, so Count lets every
                            // waypoint come up, the last one included.
                            int iTry = UnityEngine.Random.Range(0, surre.NPCWayPoints.Count);
                            if (surre.NPCWayPoints[iTry].WayPoint != null)
                            {
                                // We found one!
                                iWayPointToGo = iTry;
                                surre.NextWayPoint = surre.NPCWayPoints[iTry].WayPoint;

                                // Move along so next time we find the next one.
                                surre.iCurrentWayPointStep++;
                                if (surre.iCurrentWayPointStep > surre.NPCWayPoints.Count)
                                {
                                    surre.iCurrentWayPointStep = 0;
                                }
                                break;
                            }
                        }
                    }
                }
            }

            // Only a locally chosen index is broadcast, and only by the controlling client. The
            // payload is the index plus the selector's PublicPath, which pairs the index with its
            // waypoint list.
            if (iWayPointToGo >= 0 && IsNPCController())
            {
                // Send off the Waypoint to the Network
                ExitGames.Client.Photon.Hashtable hashNPCState = new ExitGames.Client.Photon.Hashtable();
                hashNPCState[SurrealNetworkState[SurrealNetworkStates.npcs_waypoint]] = iWayPointToGo;
                hashNPCState[SurrealNetworkState[SurrealNetworkStates.npcs_surre]] = surre.PublicPath;
                UpdateNetworkedStatus(true, true, hashNPCState, null);
            }
        }

        // The range check also covers indices passed in from outside. An out-of-range index or a
        // null slot results in no movement at all.
        if (iWayPointToGo >= 0 && iWayPointToGo < surre.NPCWayPoints.Count )
        {
            if (surre.NPCWayPoints[iWayPointToGo].WayPoint != null)
            {

                // Chooses how to get there: a seat-layer waypoint is sat on directly; a collider
                // group is handed to GotoRandomSeat to pick among its children; anything else is a
                // plain navigation whose arrival calls ArrivedAtNPCDestination.
                if (IsSeatLayer(surre.NPCWayPoints[iWayPointToGo].WayPoint.gameObject.layer))
                {
                    GotoSeat(surre.NPCWayPoints[iWayPointToGo].WayPoint.gameObject.GetComponent<Collider>(), Vector3.zero);
                }
                else if (IsColliderGroup(surre.NPCWayPoints[iWayPointToGo].WayPoint))
                {
                    GotoRandomSeat(surre, surre.NPCWayPoints[iWayPointToGo].WayPoint);
                }
                else
                {
                    ActuallyGo(surre.NPCWayPoints[iWayPointToGo].WayPoint.transform, surre.NPCWayPoints[iWayPointToGo].WayPoint.transform.position, Vector3.zero, false, NavigationRequestTarget.TargetTransform, new ClientArrivalNotification(ArrivedAtNPCDestination), surre.NPCWayPoints[iWayPointToGo].WayPoint.transform);
                }
                // Only the controller schedules the following waypoint, using the waypoint's
                // StayThere value. Door waypoints do not schedule it here.
                if( IsNPCController() && surre.NPCWayPoints[iWayPointToGo].WayPoint.gameObject.layer != ciLayerDoor)
                {
                    StartCoroutine(PrepareForNextNPCWayPoint(surre.NPCWayPoints[iWayPointToGo].StayThere));
                }
            }
        }
    }
    
    /// <summary>
    /// Always false for avatars that are not NPCs. For NPCs, it is true on the master client, or
    /// when Hotspot.Router is null, so that offline play still drives them.
    /// </summary>
    public bool IsNPCController()
    {
        bool bIsControlClient = (PhotonNetwork.isMasterClient || Hotspot.Router == null) && bIsAnNPC; // Only Control it if the npc is theirs
        
        return bIsControlClient;
    }
    
    public void StartNPCTour( SurrealNPCRoleSelector surre )
    {
        
    }

    /// <summary>
    /// After an optional delay, applies the selector's initial Animator value according to its
    /// value type, then calls the interactor's click callback with null.
    /// </summary>
    private IEnumerator SetNPCInitialState(string stateName, string initValue, float fDelay, Interactor ic = null)
    {
        if (fDelay != 0)
        {
            yield return new WaitForSeconds(fDelay);
        }
        SurrealNPCRoleSelector.InitialStateValueType iType = surre.ValueType;
        switch (iType)
        {
            case SurrealNPCRoleSelector.InitialStateValueType.Boolean:
                // Boolean values are true unless the text is empty or "false" in any letter case.
                // So "0" or "no" still give true.
                bool bValue = surre.InitialValue != string.Empty && surre.InitialValue.ToLower() != "false";
                animator.SetBool(surre.InitialStateName, bValue);
                break;
            case SurrealNPCRoleSelector.InitialStateValueType.Floating:
                // float.Parse and int.Parse throw on malformed text. The exception ends the
                // coroutine before the click callback runs.
                float fValue = float.Parse(surre.InitialValue);
                animator.SetFloat(surre.InitialStateName, fValue);
                break;
            case SurrealNPCRoleSelector.InitialStateValueType.Integer:
                int iValue = int.Parse(surre.InitialValue);
                animator.SetInteger(surre.InitialStateName, iValue);
                break;
            default:
                Debug.LogWarning("really?");
                break;
        }
        if( ic != null && ic.ClickHandlerCallback != null)
        {
            ic.ClickHandlerCallback(null);
        }
        
   }

    /// <summary>
    /// Also copies the selector's CanNavigate into bIsNavigatable. The dealer cases pull the spawn
    /// point back along the selector's forward axis.
    /// </summary>
    public Vector3 RoleAdjustedSpawnLocation(string strRole, SurrealNPCRoleSelector surre)
    {
        Interactor ic = null;
        Vector3 vPosition = Vector3.zero;
        bIsNavigatable = surre.CanNavigate;
        if (surre.name == "CRAPSplayer2")
        {
            Debug.LogWarning("break here");
        }
        switch (strRole)
        {
            case "Bartender":
                vPosition = surre.transform.position;
                if (!bIsNavigatable)
                {
                    // A bartender who cannot navigate takes the selector's facing on both the root
                    // and body rotations. Navigable bartenders keep their own facing.
                    animator.rootRotation = surre.transform.rotation;
                    animator.bodyRotation = surre.transform.rotation;
                }
                break;
            case "BlackJackDealer":
                // correct for the center of the mass being toward the butt
                vPosition = surre.transform.position - surre.transform.forward * 0.66f;
                break;
            case "PokerDealer":
                // correct for the center of the mass being toward the back
                vPosition = surre.transform.position - surre.transform.forward * 1.0f;
                break;
            case "RouletteDealer":
                // correct for the center of the mass being toward the back
                vPosition = surre.transform.position - surre.transform.forward * 0.66f - surre.transform.right * 0.16f;
                break;
            case "CrapsDealer":
                // correct for the center of the mass being toward the back
                vPosition = surre.transform.position - surre.transform.forward * 1.0f;
                break;
            default:
                // With no spawn collider, the selector's prefab is network-instantiated. Its name
                // is carried in the instantiation data and used to rename the instance.
                Transform transformInside = surre.SpawnCollider;
                if (transformInside == null)
                {
                    if (surre.PrefabName != null && surre.PrefabName != string.Empty)
                    {
                        object[] specialData = new object[1];
                        specialData[0] = this.name + "-" + surre.name + "-" + surre.PrefabName;

                        GameObject trGO = PhotonNetwork.Instantiate(surre.PrefabName, surre.transform.position, surre.transform.rotation, 0, specialData);
                        if (trGO != null)
                        {
                            trGO.name = (string)specialData[0];
                            Transform transformSpawnPoint = trGO.transform.Find("SpawnPoint");
                            if (transformSpawnPoint != null)
                            {
                                transformInside = transformSpawnPoint;
                                // Caching the prefab's SpawnPoint in SpawnCollider makes later
                                // calls for this selector reuse it instead of instantiating again.
                                // Without a SpawnPoint child, the instance's own transform is used
                                // and nothing is cached.
                                surre.SpawnCollider = transformInside;
                            }
                        }
                        if (trGO != null && transformInside == null)
                        {
                            transformInside = trGO.transform;
                        }
                    }
                }
                // An interactor with an ideal interaction location sends the NPC to that location
                // instead of to the interactor itself.
                if (transformInside != null && transformInside.gameObject.layer == ciLayerInteractor)
                {
                    ic = transformInside.GetComponent<Interactor>();
                    if (ic != null && ic.TransformIdealInteractionLocation != null)
                    {
                        transformInside = ic.TransformIdealInteractionLocation;
                    }
                }

                MeshFilter filter = surre.gameObject.GetComponent<MeshFilter>();
                if (transformInside == null)
                {
                    if (surre.PrefabName == null || surre.PrefabName == string.Empty)
                    {
                        transformInside = surre.transform;
                    }
                }
                // Seats use the seat-adjusted destination. A selector with no mesh, or one that
                // cannot navigate, uses the exact transform position. Otherwise a random point on
                // the selector's plane is chosen.
                int layerInside = transformInside.gameObject.layer;
                if (layerInside == SurrealNavAgent.ciLayerSeat || layerInside == SurrealNavAgent.ciLayerBarStool || layerInside == SurrealNavAgent.ciLayerChaiseLounge)
                {
                    vPosition = SeatAdjustedDestinationPosition(transformInside, new Vector3(0, 0, 0));
                }
                else if (filter == null || !surre.CanNavigate)
                {
                    vPosition = transformInside.position;
                }
                else
                {
                    vPosition = GetRandomPointOnPlane(surre.gameObject.transform);
                }
                // The facing comes from whichever transform won above, such as the interaction
                // location or the seat. It is applied to the object and to the animator's root and
                // body alike.
                transform.rotation = transformInside.rotation;
                animator.rootRotation = transformInside.rotation;
                animator.bodyRotation = transformInside.rotation;
                // The initial state is applied by a coroutine, after the selector's Delay, once
                // the NPC has been placed.
                if (surre.InitialStateName != string.Empty)
                {
                    StartCoroutine(SetNPCInitialState(surre.InitialStateName, surre.InitialValue, surre.Delay));
                }
                
                break;
        }
        return vPosition;
    }
    
    /// <summary>
    /// Returns the origin when nothing matches. Any exception inside the try is swallowed by the
    /// empty catch, and vCursor is returned as it stood at that point.
    /// </summary>
    public Vector3 GenerateRandomSpawnPoint(GameObject goAvatar)
    {
        Vector3 vCursor = new Vector3(0,0,0);
        try
        {
            // A star with a spawn name in the player's custom properties is placed from it. The
            // lookup tries GameObject.Find first and falls back to searching the collider tree by
            // name.
            if (bIsStar && ColliderTreeTransform != null && PhotonNetwork.player != null)
            {
                // Load up Where stars go
                ExitGames.Client.Photon.Hashtable hashProperties = PhotonNetwork.player.customProperties;
                if( hashProperties != null)
                {
                    if( hashProperties.ContainsKey(SurrealNetworkState[SurrealNetworkStates.spawn]))
                    {
                        string strSpawn = (string)hashProperties[SurrealNetworkState[SurrealNetworkStates.spawn]];
                        GameObject goSpawn = GameObject.Find(strSpawn);
                        if (goSpawn == null)
                        {
                            Transform TransformCollider = FindColliderByName(ColliderTreeTransform, strSpawn);
                            if (TransformCollider != null)
                            {
                                goSpawn = TransformCollider.gameObject;
                            }
                        }
                        if (goSpawn != null)
                        {
                            Transform TransformCollider = goSpawn.transform;
                            if (TransformCollider != null)
                            {
                                if (TransformCollider.gameObject.layer == ciLayerDoor)
                                {
                                    // One unit in front of the door, lowered by half the
                                    // collider's height to reach the floor. For example, a door
                                    // centred at y 1.0 with extents.y 1.0 gives y 0.
                                    vCursor = TransformCollider.position + TransformCollider.forward * 1.0f;
                                    vCursor -= TransformCollider.up * TransformCollider.GetComponent<Collider>().bounds.extents.y;
                                }
                                else if (TransformCollider.tag == "stateroom_id")
                                {
                                    // find locomotion door for current state room
                                    foreach (Transform kid in TransformCollider)
                                    {
                                        if (kid.name.StartsWith("Door_"))
                                        {
                                            vCursor = kid.position + kid.forward * 1.0f;
                                            vCursor -= kid.up * kid.GetComponent<Collider>().bounds.extents.y * 2;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    vCursor = TransformCollider.position;
                                }
                                goAvatar.transform.rotation = TransformCollider.rotation;
                            }
                            return vCursor;
                        }
                    }
                }
            }

            // Load up where Role NPC's go
            List<SurrealNPCRoleSelector> possibleCharacters = new List<SurrealNPCRoleSelector>();
            List<SurrealNPCRoleSelector> unoccupiedCharacters = new List<SurrealNPCRoleSelector>();
            // strRole picks which location-manager list to use. Any unlisted role falls back to
            // the player tour.
            switch (strRole)
            {
                case "Bartender":
                    possibleCharacters = monoLocationManager.NPCBarTour;
                    break;
                case "BlackJackDealer":
                    possibleCharacters = monoLocationManager.NPCBlackJackDealerTour;
                    break;
                case "PokerDealer":
                    possibleCharacters = monoLocationManager.NPCPokerDealerTour;
                    break;
                case "RouletteDealer":
                    possibleCharacters = monoLocationManager.NPCRouletteDealerTour;
                    break;
                case "CrapsDealer":
                    possibleCharacters = monoLocationManager.NPCCrapsDealerTour;
                    break;
                case "Hairdresser":
                    possibleCharacters = monoLocationManager.NPCHairdresserTour;
                    break;
                case "TattooArtist":
                    possibleCharacters = monoLocationManager.NPCTattooArtistTour;
                    break;
                default:
                    possibleCharacters = monoLocationManager.NPCPlayerTour;
                    break;

            }
            if (possibleCharacters != null && possibleCharacters.Count > 0)
            {
                int iIndex = 0;
                bool bFound = false;
                GameObject goAvatars = GameObject.Find("/Avatars");
                SurrealNavAgent[] agents = goAvatars.transform.GetComponentsInChildren<SurrealNavAgent>();
                for (int iTry = 0; iTry < possibleCharacters.Count; iTry++)
                {
                    if (possibleCharacters[iTry] != null)
                    {
                        // Stars consider only Player-role selectors. A selector counts as occupied
                        // if another agent stands within 0.5 units of it, or if another agent's
                        // current interactor is the selector's spawn collider.
                        if( bIsStar && possibleCharacters[iTry].Role == SurrealNPCRoleSelector.NPCRoles.Player)
                        {
                            bool bNotTooClose = true;
                            if (agents.Length > 1)
                            {
                                foreach (SurrealNavAgent agent in agents)
                                {
                                    if (agent != this)
                                    {
                                        // Check occupied spots for being too close

                                        if ((Vector3.Distance(agent.transform.position, possibleCharacters[iTry].transform.position) < 0.5f) ||
                                            (possibleCharacters[iTry].SpawnCollider == agent.CurrentInteractor && possibleCharacters[iTry].SpawnCollider != null))
                                        {
                                            bNotTooClose = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (bNotTooClose)
                            {
                                unoccupiedCharacters.Add(possibleCharacters[iTry]);
                            }
                        }
                        else
                        {
                            // Named NPCs need to be named
                            if (possibleCharacters[iTry].NPCName == this.gameObject.name)
                            {
                                iIndex = iTry;
                                bFound = true;
                                break;
                            }
                        }
                    }
                }
                if (bIsStar && unoccupiedCharacters.Count > 0 )
                {
                    iIndex = UnityEngine.Random.Range(0, unoccupiedCharacters.Count - 1);
                    bFound = true;
                }
                // Without a name match, the index is a random float in 0 to Count-1, rounded. With
                // 3 selectors this gives 0 and 2 with a quarter chance each and 1 with half.
                if (!bFound && possibleCharacters.Count > 1)
                {
                    float fIndex = UnityEngine.Random.Range(0f, possibleCharacters.Count - 1f);
                    iIndex = Mathf.RoundToInt(fIndex);
                }
                // The pick is stored in the surre field, which GotoNPCWayPoint, SetNPCInitialState
                // and NPCActionController read afterwards. Stars index the unoccupied list, so
                // when that list is empty the lookup throws and ends in the catch.
                if (!bIsStar)
                {
                    surre = possibleCharacters[iIndex];
                }
                else
                {
                    surre = unoccupiedCharacters[iIndex];
                }
                if (surre != null)
                {
                    vCursor = RoleAdjustedSpawnLocation(strRole, surre);
                }
            }
        }
        catch
        {
            
        }
        return vCursor;
    }
    
    private void MakeRandomSitPose()
    {
        // The integer Range excludes its top, so the pose is 0 to 3. The RPC sends this
        // transform's path so that every client sets poses on the same avatar.
        int iPose = UnityEngine.Random.Range(0, 4);
        Hotspot.Router.RPC("SetInteger", PhotonTargets.All, new object[] { GetPath(this.transform), "poses", iPose } );
    }

    private void MakeRandomDanceMove()
    {
        DanceMoves dm = (DanceMoves)UnityEngine.Random.Range(1, ciLayerSceneProps);
        MakeDanceMove(dm);
    }

    private void MakeRandomPokerMove()
    {
        // The integer Range gives a move value from 1 to 4.
        PokerMove pokerMove = (PokerMove)UnityEngine.Random.Range(1, 5);
        PokerMove pokerMoveIdle = PokerMove.poker_chips_knuckle_idle;
        // do a ratio of 4:1 on one poker move, idles
        if (System.DateTime.Now.Ticks % 5 == 0)
            MakePokerMove(pokerMoveIdle);
        else
        {
            MakePokerMove(pokerMove);
        }
    }
    
    private void MakeRandomBlackjackMove()
    {

    }
    
    private void MakeRandomCrapsMove()
    {
        CrapsMove crapsMove = (CrapsMove)((System.DateTime.Now.Ticks % 2 == 0) ? 2 : 2);
        MakeCrapsMove(crapsMove);
    }
    
    private void MakeRandomRouletteMove()
    {
        RouletteMove rouletteMove = RouletteMove.roulette_bet;
        MakeRouletteMove(rouletteMove);
    }
    
    /// <summary>
    /// Runs for the object's lifetime. On each frame it turns the head toward the player returned
    /// by LookAtPlayer. About every 3 to 9 seconds, the controlling client performs at most one
    /// action from a fixed priority order.
    /// </summary>
    private IEnumerator NPCActionController()
    {
        GameBoss gb = null;

        // By passing any NPC with billiards in it, if the first one is a billiards, they won't be available for 
        // billiards so they have to be interred on a game boss with billiards action
        if (animator != null && animator.GetInteger("billiards") > 0)
        {
            if (gb == null)
            {
                gb = FindObjectOfType<GameBoss>();
            }
            if( gb != null)
            {
                gb.GiveCuesTONPC(this);
            }
        }
        yield return new WaitForSeconds(5f);
        float fLastCheckTime = Time.time;
        // The integer Range gives 3 to 9 whole seconds until the first action check.
        float fNextCheck = UnityEngine.Random.Range(3, 10);
        GameObject goLookAt = null;
        int iSittingPoseChanges = -1;
        while (true)
        {
            yield return 0;
            // The counter grows every frame, so the even test in the sit branch depends on the
            // frame on which the check fires.
            iSittingPoseChanges++;
            bool bConversational = false;
            goLookAt = LookAtPlayer();
            if (goLookAt != null)
            {    
                MakeLookAtExpression(goLookAt, HumanBodyBones.Head, 0.5f, 2f);
            }
            // This is Time.time > last + interval. For example, with the last check at 10 s and an
            // interval of 4, the check fires on the first frame after 14 s.
            if (Time.time - fNextCheck > fLastCheckTime)
            {
                fLastCheckTime = Time.time;
                if (!bConversational)
                {
                    fNextCheck = UnityEngine.Random.Range(3, 10);
                }
                else
                {
                    fNextCheck = UnityEngine.Random.Range(1, 3);
                }
                // Priority runs in this order: gym, dance, sitting or lounging, poker, craps,
                // roulette, billiards, then conversation. The first branch that matches is the
                // only one that acts.
                if (IsNPCController())
                {
                    bConversational = false;
                    int iGymMode = animator.GetInteger("gym");
                    if (iGymMode != 0)
                    {
                        // Gym values from 91 up to the billiards limit are broadcast so all
                        // clients play the same apparatus move; offline there is no one to tell.
                        if ( iGymMode >= 91 && iGymMode < MIN_BILLIARDS_GOODEXPRESSIONS)
                        {
                            // The broadcast needs both a spawn collider, whose path identifies the
                            // apparatus, and a router. It sends the path, the gym value and this
                            // agent's name.
                            if (surre.SpawnCollider != null && Hotspot.Router != null)
                            {
                                string ApparatusPath = GetPath(surre.SpawnCollider);
                                Hotspot.Router.RPC("GymNPCMoveBroadcast", PhotonTargets.All, new object[] { ApparatusPath, iGymMode, this.name });
                            }
                        }
                    }
                    else if (animator.GetInteger("dance") != 0)
                    {
                        MakeRandomDanceMove();
                    }
                    else if ((animator.GetBool("lounge") || animator.GetBool("sit")) && iSittingPoseChanges % 2 == 0)
                    {
                        // Send a broadcast every other time, if we are already in idle, no need to resend

                        if (animator.GetCurrentAnimatorStateInfo(0).IsTag("LocomotionComplete.sit"))
                        {
                            MakeRandomSitPose();
                        }
                    }
                    else if (animator.GetInteger("poker") > 0 && animator.GetInteger("poker") < SurrealNavAgent.MIN_BILLIARDS_GOODEXPRESSIONS)
                    {
                        MakeRandomPokerMove();
                    }
                    else if (animator.GetInteger("craps") > 0 && animator.GetInteger("craps") < MIN_BILLIARDS_GOODEXPRESSIONS)
                    {
                        MakeRandomCrapsMove();
                    }
                    else if (animator.GetInteger("roulette") > 0 && animator.GetInteger("roulette") < MIN_BILLIARDS_GOODEXPRESSIONS)
                    {
                        MakeRandomRouletteMove();
                    }
                    else if (animator.GetInteger("billiards") > 0)
                    {
                        // By Passing any NPC with Billiards in it, if the first NPC bound to this boss has Billiards, they'll still be in Billiards mode, so the boss won't know
                        // if they have billiards or not - so it has to interrogate its NPCs until one tells it to play some pool
                        
                        if (gb == null)
                        {
                            gb = FindObjectOfType<GameBoss>();
                            if (gb != null)
                            {
                                gb.GiveCuesTONPC(this);
                            }
                        }
                    }
                    else if (IsThisNPCCharacterNearOtherNPCCharactersForConversation(false, true))
                    {
                        bConversational = true;
                        MakeIdleExpression(IdleExpressions.conversation);
                    }
                }
            }
        }
    }
}

/*
 * Handles doors, teleport pads, walking up to other avatars, and the commands on the player's own
 * menu. Door requests come in locally or from the network through ProcessDoorRequestNetworked.
 * They branch on the door object's name into an elevator menu, a scene change, or a short walk for
 * NPCs. Teleport pads move the agent directly, and the local star then broadcasts the move through
 * UpdateNetworkedStatus. GotoAvatar picks a standing point near another avatar and passes it to
 * ActuallyGo with OnInteractionPointArrival as the arrival callback, which opens the interaction
 * menu. PerformSpecialCommand dispatches menu option numbers, and several choices go through a
 * message box whose delegate closes the box and applies the choice.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using PhatRobit;
using JsonFx.Json;
using ExitGames.Client.Photon;
using Leap;

public partial class SurrealNavAgent : MonoBehaviour {

    #region Common Functions That Works The Same For Both Surreal User And NPC

    /// <summary>
    /// Generic entry point allowing this entity's state to be packed into a hash table for network transmission
    /// </summary>
    /// 
    /// <param name="hashit"></param>
    /// 
    /// <returns></returns>
    public ExitGames.Client.Photon.Hashtable AddCommonNavProperties(ExitGames.Client.Photon.Hashtable hashit)
    {
        // Without an animator nothing is written, and the caller's table comes back unchanged.
        // Otherwise the table is filled in place and the same instance is returned, so the caller
        // can chain further keys onto it.
        if (animator != null)
        {
            hashit[SurrealNetworkState[SurrealNetworkStates.player]] = animator.name;
            Vector3 NetPosition = transform.position;
            // While locomotion is still running, the position sent is sampled along the agent's
            // current path instead of taken from the transform. Mask -1 covers all areas, and a
            // distance of agent.speed looks about one second of full-speed travel ahead, so remote
            // copies receive a point the avatar is moving toward.
            if (!IsLocomotionComplete(animator))
            {
                if (agent != null && agent.enabled)
                {
                    NavMeshHit hit;
                    agent.SamplePathPosition(-1, agent.speed, out hit);
                    NetPosition = hit.position;
                }
            }
            hashit[SurrealNetworkState[SurrealNetworkStates.position]] = NetPosition;
            hashit[SurrealNetworkState[SurrealNetworkStates.rotation]] = transform.rotation;
            // Destination is set to null first, so an avatar with a missing or disabled agent is
            // sent as having no destination instead of keeping an entry from an earlier pack of
            // the same table.
            hashit[SurrealNetworkState[SurrealNetworkStates.destination]] = null;
            if (agent != null && agent.enabled)
            {
                hashit[SurrealNetworkState[SurrealNetworkStates.destination]] = agent.destination;
            }
        }
        return hashit;
    }

    /// <summary>
    /// Payload from remote sender that indicates door request processing by proxy
    /// </summary>
    /// 
    /// <param name="ColliderName"></param>
    public void ProcessDoorRequestNetworked(string ColliderName)
    {
        // The sender's collider name is looked up among this avatar's children first, then in the
        // whole scene. An unknown name is silently ignored.
        Transform trDoor = transform.Find(ColliderName);
        if (trDoor == null)
        {
            GameObject goDoor = GameObject.Find(ColliderName);
            if (goDoor != null)
                trDoor = goDoor.transform;
        }
        if (trDoor != null)
            ProcessDoorRequest(trDoor, true);
    }

    /// <summary>
    /// Use door by teleporting rather than navigating
    /// </summary>
    /// 
    /// <param name="trDoor"></param>
    private void ProcessTeleport(Transform trDoor, bool bFromNetwork)
    {
        // Only a door that carries an enabled TeleportManager with a non-null TargetLocation moves
        // the avatar. If any of these pieces is absent, the call does nothing.
        if (trDoor != null)
        {
            bool bEnabled = (trDoor.gameObject.GetComponent<TeleportManager>() != null);
            if (bEnabled)
                bEnabled = trDoor.gameObject.GetComponent<TeleportManager>().enabled;
            if (bEnabled)
            {
                Transform trDest = trDoor.gameObject.GetComponent<TeleportManager>().TargetLocation;
                if (trDest != null)
                {
                    string strAnimState = trDoor.gameObject.GetComponent<TeleportManager>().TargetAnimationState;
                    string sLocationName = trDest.name;
                    // Targets whose names begin with "Door_" are treated as exits: the avatar
                    // lands one unit in front of the target and is lowered by the collider's
                    // vertical half-extent, putting the feet at the bottom of its bounds.
                    bool bClosetExit = sLocationName.StartsWith("Door_");
                    // The agent is turned off while the transform is set directly, then turned
                    // back on and moved with Warp. Warp relocates a NavMeshAgent without planning
                    // a path to the new spot.
                    agent.enabled = false;
                    Vector3 vNewPosition;
                    if (bClosetExit)
                    {
                        // Example: a target at (10,0,5) facing +Z with bounds extents.y of 1 gives
                        // (10,0,6) minus (0,1,0), which is (10,-1,6).
                        vNewPosition = trDest.position + (trDest.forward * 1.0f) - (trDest.up * trDest.GetComponent<Collider>().bounds.extents.y);
                        transform.rotation = trDest.rotation;
                    }
                    else
                    {
                        // Non-exit targets place the avatar at the collider's transform, lowered
                        // by the collider's half-height along the avatar's own up axis. The
                        // transform is also set here, before the Warp below.
                        vNewPosition = trDest.GetComponent<Collider>().transform.position - (transform.up * trDest.GetComponent<Collider>().bounds.extents.y);
                        transform.rotation = trDest.rotation;
                        transform.position = vNewPosition;
                    }
                    agent.enabled = true;
                    agent.Warp(vNewPosition);
                    // An empty or "Idle" state leaves the animator as it is. Any other state name
                    // is fired as an any-state transition once the avatar has been moved.
                    if (strAnimState != string.Empty && strAnimState != "Idle")
                        SetAnyStateTransition(strAnimState);
					// Only the local star broadcasts, sending the destination collider's layer and
					// its hierarchy path. A teleport replayed from the network arrives with
					// bFromNetwork true and is not sent again, so it does not echo back to other
					// clients.
					if(bIsStar && !bFromNetwork)
					{
						ExitGames.Client.Photon.Hashtable hashit = new ExitGames.Client.Photon.Hashtable();
						hashit.Add(SurrealNetworkState[SurrealNetworkStates.colliderlayer], trDest.GetComponent<Collider>().gameObject.layer);
						hashit.Add(SurrealNetworkState[SurrealNetworkStates.teleport], this.GetPath(trDest.GetComponent<Collider>().transform));
						this.UpdateNetworkedStatus(true, true, hashit);
					}
                }
            }
        }
    }

    /// <summary>
    /// Process any door request from another Surreal user
    /// </summary>
    /// 
    /// <param name="trDoor"></param>
    /// <param name="bFromNetwork"></param>
    public void ProcessDoorRequest(Transform trDoor, bool bFromNetwork = false)
    {
        // Both a door transform and an animator are required. Dashes in the object name are turned
        // into slashes before the name is parsed, and only names starting with "Door_" (any case)
        // are acted on.
        if (trDoor != null && animator != null)
        {
            string sLocationName = trDoor.gameObject.name;
            sLocationName = trDoor.gameObject.name.Replace("-", "/");
            if (sLocationName.StartsWith("Door_", StringComparison.OrdinalIgnoreCase))
            {
                // NPC controllers write the door layer into the animator's targetcolliderlayer
                // integer before any movement starts.
                if (IsNPCController())
                    animator.SetInteger("targetcolliderlayer", ciLayerDoor);
                // The text after the five-character "Door_" prefix names the level. For example,
                // "Door_Lobby" gives "Lobby", and "Door_Elevator-2" becomes "Door_Elevator/2" and
                // then "Elevator/2".
                string sLevelName = sLocationName.Substring(5); // original - lobby, lounges, etc.
                if (sLevelName.StartsWith("Elevator", StringComparison.OrdinalIgnoreCase))
                {
                    // Elevator doors open the elevator menu with GotoLevel as its callback, but
                    // only for the local star. For every other avatar an elevator door does
                    // nothing.
                    if (bIsStar)
                    {
                        Surreal.menu.OpenMenu(trDoor.gameObject, (Texture2D)null, "UI/Menu/ElevatorAtlas", aiElevatorMenu, new SurrealMenu.Del(GotoLevel), string.Empty);
                    }
                }
                else
                {
                    // Non-NPCs load the named scene. NPCs do not change scene; they walk to a
                    // point 1.2 units in front of the door instead.
                    if (!bIsAnNPC)
                        GotoNewScene(sLevelName, trDoor, 0);
                    else
                    {
                        Vector3 vTargetLocation = trDoor.position + (trDoor.forward * 1.2f);
                        Goto(vTargetLocation, false);
                    }
                }
            }
        }
    }

    private void OnInteractionPointArrival(object sObject)
    {
        // The payload is the sobjData handed to ActuallyGo. GotoAvatar passes the selected avatar
        // GameObject, and a payload of any other type makes this cast throw.
        GameObject goSelectedAvatar = (GameObject)sObject;
        if (goSelectedAvatar != null)
        {
            // stand face to face with the interacting avatar
            if (bIsStar)
            {
                // The meeting point lies PROPER_AVATAR_INTERACTION_OFFSET in front of the other
                // avatar. Distance is measured on the XZ plane only, so differences in height are
                // ignored.
                Vector3 adjust = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * this.PROPER_AVATAR_INTERACTION_OFFSET;
                float distanceFromDest = Vector2.Distance(new Vector2(adjust.x, adjust.z), new Vector2(transform.position.x, transform.position.z));
                // A pending two-person expression (any value other than -1) plays only if we
                // stopped within one agent diameter of that point. For example, with radius 0.3 we
                // must be closer than 0.6 on the ground plane.
                if (distanceFromDest < (agent.radius * 2f) && iCurrentTwoPersonExpression != -1)
                {
                    MakeTwoPersonExpression((TwoPersonExpressions)iCurrentTwoPersonExpression, goSelectedAvatar.GetComponent<Animator>());
                }
            }
            if (bIsStar)
            {
                // The option list is built for the chosen avatar, and a headshot of it is rendered
                // by the FaceCamMgr on the FaceCam object. Both go to the menu, with
                // PlayMenuDrivenAnimation receiving the selection.
                int[] aintargetcolliderlayer = InteractionMenuGenerator(goSelectedAvatar);
                // camFaces is found by name on first use and reused on later arrivals.
                if (camFaces == null)
                    camFaces = GameObject.Find("FaceCam");
                FaceCamMgr sCamMgr = (FaceCamMgr)camFaces.GetComponent("FaceCamMgr");
                Texture2D headshotTexture = (Texture2D)sCamMgr.Headshot(goSelectedAvatar.gameObject);
                Surreal.menu.OpenMenu(goSelectedAvatar.gameObject, headshotTexture, AvatarMenuAtlas(), aintargetcolliderlayer, new SurrealMenu.Del(this.PlayMenuDrivenAnimation), goSelectedAvatar.name);
            }
        }
    }

    private void OnBarArrival(object sObject)
    {
        // This only runs when the location manager has a non-empty NPCBarTour. Every Bartender
        // whose bar is this exact Transform gets the agent as a new customer and opens its own
        // menu, so bartenders sharing one bar each open a menu in turn.
        Transform trBar = (Transform)sObject;

        if (trBar != null)
        {
            if (monoLocationManager != null && monoLocationManager.NPCBarTour != null && monoLocationManager.NPCBarTour.Count > 0)
            {
                Bartender[] mBartenders = GameObject.FindObjectsOfType<Bartender>();
                if (mBartenders != null)
                {
                    foreach (Bartender mBartender in mBartenders)
                    {
                        if (mBartender.bar == trBar)
                        {
                            mBartender.NewCustomer(this);
                            int[] aintargetcolliderlayer = InteractionMenuGenerator(mBartender.gameObject);
                            if (camFaces == null)
                                camFaces = GameObject.Find("FaceCam");
                            FaceCamMgr sCamMgr = (FaceCamMgr)camFaces.GetComponent("FaceCamMgr");
                            Texture2D headshotTexture = (Texture2D)sCamMgr.Headshot(mBartender.gameObject);
                            Surreal.menu.OpenMenu(mBartender.gameObject, headshotTexture, AvatarMenuAtlas(), aintargetcolliderlayer, new SurrealMenu.Del(this.PlayMenuDrivenAnimation), mBartender.name);
                        }
                    }
                }
            }
        }
    }

    public void GotoServingPoint(Vector3 vDest, GameObject goPlayer, GameObject goServingPoint, ClientArrivalNotification onArrival, object sobjData)
    {
        // The destination flag, the future interactor and the interacting player are all set
        // before ActuallyGo is called. The serving point is the transform target, vDest is the
        // fixed point, and a zero vector is passed as the rotation argument.
        bHaveDestination = true;
        FutureInteractor = goServingPoint.transform;
        CurrentInteractingPlayer = goPlayer;
        ActuallyGo(goServingPoint.transform, vDest, Vector3.zero, false, NavigationRequestTarget.TargetPoint, onArrival, sobjData);
    }

    public void GotoThroughDoor(Transform trDoor)
    {
        // The target is two agent radii behind the door along its forward axis, which is the side
        // opposite to the 1.2-unit front point used by ProcessDoorRequest for NPCs. For example,
        // radius 0.5 puts the point 1 unit behind the door.
        Vector3 vTargetLocation = trDoor.position - (trDoor.forward * (agent.radius*2.0f));
        Goto(vTargetLocation, false);
    }

    /// <summary>
    /// Main call to move in the direction of selected avatar
    /// </summary>
    /// 
    /// <param name="hitDistance"></param>
    /// <param name="goSelectedAvatar"></param>
    public void GotoAvatar(float hitDistance, GameObject goSelectedAvatar)
    {
        // This overload throws away the avatar reported through the out parameter.
        GameObject goAvatar;
        this.GotoAvatar(hitDistance, goSelectedAvatar, out goAvatar);
    }

    public void GotoAvatar(float hitDistance, GameObject goSelectedAvatar, out GameObject goNewSelectedAvatar, bool bPositionForInteraction = false)
    {
        // In this method the out value always equals the input avatar. It is also the payload
        // passed to OnInteractionPointArrival.
        goNewSelectedAvatar = goSelectedAvatar;
        if (goSelectedAvatar != this.gameObject && goSelectedAvatar != null)
        {
            Vector3 vTargetLocation = Vector3.zero;
            SurrealNavAgent sAvatar = (SurrealNavAgent)goSelectedAvatar.GetComponent<SurrealNavAgent>();
            Animator mAvatar = goSelectedAvatar.GetComponent<Animator>();
            // A target without both a SurrealNavAgent and an Animator is ignored before anything
            // is computed.
            if (sAvatar == null || mAvatar == null)
                return;
            // Adjacency is measured once, before any movement, and is reused for the
            // FutureInteractor decision further down.
            bool bAdjacent = CloseEnoughForAction(animator, mAvatar);
            // relPos places the other avatar in our local space, so z > 0 means it stands in front
            // of us. angle is the absolute yaw difference in degrees, and a value between 145 and
            // 215 means the two face roughly opposite ways.
            Vector3 relPos = transform.InverseTransformPoint(mAvatar.transform.position);
            float angle = Mathf.Abs(transform.rotation.eulerAngles.y - mAvatar.transform.rotation.eulerAngles.y);
            bool leftOrRight = (relPos.x > 0f);
            bool oppositeFacing = relPos.z > 0f;
            // After this block, oppositeFacing is true when the other avatar is in front of us but
            // not facing back, or behind us while facing away. Example: other in front (z=2) with
            // yaws 0 and 180 gives angle 180, which is in the band, so the flag becomes false.
            if(oppositeFacing)
            {
                oppositeFacing = !(angle > 145f && angle < 215f);
            }
            else
            {
                oppositeFacing = (angle > 145f && angle < 215f);
            }
            // A busy NPC only triggers a chat note for the local star. The approach still goes
            // ahead.
            if (sAvatar.bIsAnNPC && bIsStar && !IsLocomotionComplete(mAvatar))
                    Surreal.chat.AddSystemMessage("Surreal:The NPC " + sAvatar.name + " may be busy at this time...");
            if (sAvatar != null && mAvatar != null)
            {
                // target aura a little above the other avatar's feet by our custom configured aura height.
                // if their aura is occupied by another avatar, select a nearby clear aura

                float distAway = Vector3.Distance(transform.position, goSelectedAvatar.transform.position);
                // There are four placement cases. bPositionForInteraction uses the exact
                // interaction point in front of the target. Non-bartenders use an aura search. A
                // bartender already within AVATAR_INTERACTION_RADIUS gets a front point. Any other
                // bartender approach uses the bar rules.
                if (bPositionForInteraction)
                {
                    vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * this.PROPER_AVATAR_INTERACTION_OFFSET;
                    // Height is taken from the other avatar's animator root position, not from its
                    // transform.
                    vTargetLocation.y = mAvatar.rootPosition.y;
                }
                else if (sAvatar.strRole != "Bartender")
                {
                    Vector3 vAura = Vector3.zero;
                    // Only colliders on layer 12 (mask 4096 equals 1 << 12) within
                    // AVATAR_INTERACTION_RADIUS of the target are counted. More than two means
                    // occupied; exactly two means occupied unless one of them carries this agent's
                    // name.
                    Collider[] collidersLatch = Physics.OverlapSphere(goSelectedAvatar.transform.position, AVATAR_INTERACTION_RADIUS, 4096);
                    bool occupied = false;
                    if (collidersLatch != null)
                    {
                        if (collidersLatch.Length > 2)
                            occupied = true;
                        else if (collidersLatch.Length == 2)
                        {
                            occupied = true;
                            foreach (Collider otherCollider in collidersLatch)
                            {
                                if (otherCollider.name == this.name)
                                {
                                    occupied = false;
                                    break;
                                }
                            }
                        }
                    }
                    // A new aura point is picked when we are at least a full radius away, or when
                    // we are under three quarters of the radius and oppositeFacing differs from
                    // occupied. Example: radius 2, distance 1.2 (below 1.5), oppositeFacing true
                    // and occupied false picks a point; at distance 1.8 with the same flags, the
                    // target stays zero.
                    if ((distAway >= AVATAR_INTERACTION_RADIUS) || (oppositeFacing != occupied && distAway < 0.75f * AVATAR_INTERACTION_RADIUS))
                    {
                        // otherPerson becomes true as soon as any collider near the target has a
                        // name different from the target's, and that includes this agent's own
                        // collider.
                        bool otherPerson = false;
                        if(collidersLatch != null)
                        {
                            if (collidersLatch.Length > 0)
                            {
                                foreach (Collider otherCollider in collidersLatch)
                                {
                                    if (otherCollider.name != goSelectedAvatar.name)
                                    {
                                        otherPerson = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if(!otherPerson)
                        {
                            // With nobody else near, the target is cfAuraHeightMultiplier units
                            // straight in front of the other avatar.
                            vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * cfAuraHeightMultiplier;
                        }
                        else
                        {
                            // The sweep starts at -75 degrees and adds 15 after each blocked try,
                            // testing a 1-unit sphere on layer 12. It stops at the first spot that
                            // is empty or holds only this agent. The two bounds allow ten angles,
                            // from -75 to 60, and if every one is blocked the 60-degree point is
                            // kept anyway.
                            float fStart = -75f;
                            int iTotals = 0;
                            while (fStart < 75f && iTotals < 10)
                            {
                                // sweep around the front of the avatar in 15 degree steps looking for a clear spot
                                iTotals++;
                                Vector3 vDir = goSelectedAvatar.transform.forward;
                                Vector3 vInitial = new Vector3(0, fStart, 0);
                                Quaternion rotater = Quaternion.Euler(vInitial);
                                // The forward vector is rotated about Y by fStart degrees. A
                                // negative angle turns it to the target's left, so for a target
                                // facing +Z, -75 points mostly toward -X.
                                vDir = rotater * vDir;
                                vTargetLocation = goSelectedAvatar.transform.position + vDir * cfAuraHeightMultiplier;

                                Collider[] collidersClear = Physics.OverlapSphere(vTargetLocation, 1f, 4096);
                                if (collidersClear == null)
                                    break;
                                else if (collidersClear.Length == 0)
                                    break;
                                else if (collidersClear.Length == 1 && collidersClear[0].name == this.name)
                                    break;
                                else
                                    fStart += 15f;
                            }
                        }
                        vTargetLocation.y = mAvatar.rootPosition.y;
                    }
                    NavMeshPath nPath = new NavMeshPath();
                    bool bOCPath = agent.CalculatePath(vTargetLocation, nPath);
                    // When the path fails under these conditions, the right side, the left side
                    // and the back of the target are tried in that order, each
                    // PROPER_AVATAR_INTERACTION_OFFSET away. The back point is used without a path
                    // check.
                    if (!bOCPath && distAway < AVATAR_INTERACTION_RADIUS && bPositionForInteraction)
                    {
                        vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.right * this.PROPER_AVATAR_INTERACTION_OFFSET;

                        if (!agent.CalculatePath(vTargetLocation, nPath))
                        {
                            vTargetLocation = goSelectedAvatar.transform.position - goSelectedAvatar.transform.right * this.PROPER_AVATAR_INTERACTION_OFFSET;
                            if (!agent.CalculatePath(vTargetLocation, nPath))
                            {
                                vTargetLocation = goSelectedAvatar.transform.position - goSelectedAvatar.transform.forward * this.PROPER_AVATAR_INTERACTION_OFFSET;
                            }
                        }
                    }
                }
                else if (distAway < AVATAR_INTERACTION_RADIUS)
                {
                    vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * this.PROPER_AVATAR_INTERACTION_OFFSET;
                    vTargetLocation.y = mAvatar.rootPosition.y;
                }
                else
                {
                    // bartender case, rules are different
                    bool bAtBar = false;
                    if (Bars != null)
                        bAtBar = ((Bars.Count > 0));
                    bool callerNearBar = IsCharacterNearBar(animator);
                    bool avatarNearBar = IsCharacterNearBar(mAvatar);
                    // A seated caller gets no bar target, and so does a pair where neither avatar
                    // is near a bar. In both cases vTargetLocation stays zero.
                    bool callerSeated = animator.GetBool("sit");
                    if (!callerSeated)
                    {
                        if (callerNearBar || avatarNearBar)
                        {
                            RaycastHit hitInfo = new RaycastHit();
                            int layerMask = 1 << 24;
                            // A line cast from our body to theirs against layer 24 finds the bar.
                            // Collider position plus offset is just the hit point, so the target
                            // ends up 0.2 units from the hit along the bar collider's -forward.
                            // With no hit, the target is 2 units in front of the other avatar.
                            if (Physics.Linecast(animator.bodyPosition, mAvatar.bodyPosition, out hitInfo, layerMask))
                            {
                                Vector3 hitPoint = hitInfo.point;
                                Vector3 offset = hitPoint - hitInfo.collider.transform.position;
                                vTargetLocation = hitInfo.collider.transform.position + offset - hitInfo.collider.transform.forward * 0.2f;
                            }
                            else
                                vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * 2f;
                        }
                    }
                }
                // Being close enough makes the other avatar the FutureInteractor. Hairdresser and
                // TattooArtist agents then replace the target with a random point within a unit
                // sphere around the front aura, flattened to the target's root height, so repeated
                // calls land in slightly different spots.
                if (bAdjacent)
                {
                    FutureInteractor = goSelectedAvatar.transform;
                    if(this.strRole == "Hairdresser" || this.strRole == "TattooArtist")
                    {
                        Vector3 vAura = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * cfAuraHeightMultiplier;
                        vTargetLocation = vAura + UnityEngine.Random.insideUnitSphere;
                        vTargetLocation.y = mAvatar.rootPosition.y;
                    }
                }
            }
            // When no target was chosen and neither avatar is sitting, the agent compares its own
            // yaw with the yaw of LookRotation on the other avatar's position. A gap over 5
            // degrees makes its own position the target, so the move below can turn it in place;
            // otherwise no move is issued.
            if (vTargetLocation == (Vector3.zero))
            {
                Vector3 vAvatarLocation = goSelectedAvatar.transform.position;
                if (!animator.GetBool("sit") && !mAvatar.GetBool("sit"))
                {
                    Vector3 dir = vAvatarLocation - vTargetLocation;
                    Vector3 euler = Quaternion.LookRotation(dir).eulerAngles;
                    if (Mathf.Abs(euler.y - transform.rotation.eulerAngles.y) > 5f)
                        vTargetLocation = transform.position;
                }
            }

            if (vTargetLocation != Vector3.zero)
            {
                // A sitting caller approaching a bartender gets no move and no menu. In every
                // other case, euler2 is the facing from the chosen spot toward the other avatar.
                bool bShowMenu = sAvatar.strRole != "Bartender" || !animator.GetBool("sit");
                if (bShowMenu)
                {
                    // A non-empty special state means current transitions must finish first. The
                    // same move is then deferred into the GoAfterTransitions coroutine instead of
                    // calling ActuallyGo directly.
                    string state = ExtractFromSpecialState(false);
                    Vector3 dir2 = goSelectedAvatar.transform.position - vTargetLocation;
                    Vector3 euler2 = Quaternion.LookRotation(dir2).eulerAngles;
                    if (state == string.Empty)
                    {
                        ActuallyGo(goSelectedAvatar.transform, vTargetLocation, euler2, false, NavigationRequestTarget.TargetTransform, new ClientArrivalNotification(OnInteractionPointArrival), goNewSelectedAvatar);
                    }
                    else
                    {
                        StartCoroutine(GoAfterTransitions(goSelectedAvatar.transform, state, NavigationRequestTarget.TargetTransform, vTargetLocation, euler2, false, new ClientArrivalNotification(OnInteractionPointArrival), goNewSelectedAvatar));
                    }
                }
            }
        }
    }

    public void OldGotoAvatar(float hitDistance, GameObject goSelectedAvatar)
    {
        // This is a simpler approach than GotoAvatar: fixed 0.6-unit offsets, no aura search, a
        // zero facing argument and no arrival callback or payload.
        if (goSelectedAvatar != this.gameObject && goSelectedAvatar != null)
        {
            Vector3 vTargetLocation = Vector3.zero;
            SurrealNavAgent sAvatar = (SurrealNavAgent)goSelectedAvatar.GetComponent<SurrealNavAgent>();
            Animator mAvatar = goSelectedAvatar.GetComponent<Animator>();

            if (sAvatar != null && mAvatar != null)
            {
                // for known avatars maintain navigational awareness for every interaction scenario, generally as simple as moving to sidle up to their known location
                if (sAvatar.strRole != "Bartender" && !CloseEnoughForAction(animator, mAvatar))
                {
                    // Non-bartenders who are not yet close enough aim 0.6 units in front of the
                    // target. If no path exists there, the right side, then the left side, then
                    // the back are tried, and the back is taken unchecked.
                    vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * 0.6f;
                    vTargetLocation.y = mAvatar.rootPosition.y;
                    NavMeshPath nPath = new NavMeshPath();
                    bool bOCPath = agent.CalculatePath(vTargetLocation, nPath);
                    if (!bOCPath)
                    {
                        vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.right * 0.6f;
                        if (!agent.CalculatePath(vTargetLocation, nPath))
                        {
                            vTargetLocation = goSelectedAvatar.transform.position - goSelectedAvatar.transform.right * 0.6f;
                            if (!agent.CalculatePath(vTargetLocation, nPath))
                            {
                                vTargetLocation = goSelectedAvatar.transform.position - goSelectedAvatar.transform.forward * 0.6f;
                            }
                        }
                    }
                }
                else
                {
                    // bartender case or already close enough, rules are different
                    bool bAtBar = false;
                    if (Bars != null)
                        bAtBar = ((Bars.Count > 0));
                    bool callerNearBar = IsCharacterNearBar(animator);
                    bool avatarNearBar = IsCharacterNearBar(mAvatar);
                    bool callerSeated = animator.GetBool("sit");
                    if (!callerSeated)
                    {
                        if (callerNearBar || avatarNearBar)
                        {
                            RaycastHit hitInfo = new RaycastHit();
                            int layerMask = 1 << 24;
                            if (Physics.Linecast(animator.bodyPosition, mAvatar.bodyPosition, out hitInfo, layerMask))
                            {
                                Vector3 hitPoint = hitInfo.point;
                                Vector3 offset = hitPoint - hitInfo.collider.transform.position;
                                vTargetLocation = hitInfo.collider.transform.position + offset - hitInfo.collider.transform.forward * 0.2f;
                            }
                            else
                                vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * 2f;
                        }
                    }
                }

                // Adjacency is tested again after the target has been picked. Hairdresser and
                // TattooArtist agents then go straight to the 0.6-unit front point.
                if (CloseEnoughForAction(animator, mAvatar))
                {
                    FutureInteractor = goSelectedAvatar.transform;
                    if(this.strRole == "Hairdresser" || this.strRole == "TattooArtist")
                    {
                        vTargetLocation = goSelectedAvatar.transform.position + goSelectedAvatar.transform.forward * 0.6f;
                    }
                }
            }
            // A zero target, for example a seated caller at a bar, issues no movement at all.
            if (vTargetLocation != Vector3.zero)
            {
                string state = ExtractFromSpecialState(false);
                if (state == string.Empty)
                {
                    ActuallyGo(goSelectedAvatar.transform, vTargetLocation, Vector3.zero, false, NavigationRequestTarget.TargetTransform, null, null);
                }
                else
                {
                    StartCoroutine(GoAfterTransitions(goSelectedAvatar.transform, state, NavigationRequestTarget.TargetTransform, vTargetLocation, Vector3.zero, false, null, null));
                }
            }
        }
    }
    #endregion

    void PurchaseFromBalanceChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        string strSKU = string.Empty;
        // The box is closed before anything else. The button index follows the labels set in
        // BalanceRequestCompleted: 0 buys 100 Reals, 1 buys 1000, and 2 ("No Thanks") only closes.
        Surreal.CloseMessageBox(new MessageBox.MessageBoxDelegate(PurchaseFromBalanceChoice), mbLevel);
        if (iChoice != 2)
        {
            if (iChoice == 0)
            {
                strSKU = FBRouter.FBReals100;
            }
            else if (iChoice == 1)
            {
                strSKU = FBRouter.FBReals1000;
            }
            // BalanceRequestCompleted is the completion callback, so a finished purchase leads
            // straight back into the balance display below.
            StartCoroutine(Billing.BuyReals(this, strSKU, strKey, new Hotspot.ServerRequestCompleted(BalanceRequestCompleted)));
        }
    }

    private void BalanceRequestCompleted(string sResult, string sArgs)
    {
        string strTitle = "Current Balance: ";
        string strMsg = "Your current balance is ";
        // Any result other than BALANCE_UPDATED is parsed as ActivitySummary JSON. For example, a
        // RealsBalance of 250 gives the title "Current Balance: 250 Reals". A parse error or
        // missing field falls into the catch, which shows the error text but still offers the
        // purchase buttons.
        if (sResult != Billing.BALANCE_UPDATED)
        {
            try
            {
                Billing.Statements.ActivitySummary sum;
                JsonReader reader = new JsonReader(sResult);
                sum = (Billing.Statements.ActivitySummary)reader.Deserialize<Billing.Statements.ActivitySummary>();
                int bal = sum.CurrentBalance.RealsBalance;
                strMsg += (bal.ToString() + " Reals");
                strTitle += (bal.ToString() + " Reals");
            }
            catch
            {
                strTitle = "Unable To Retrieve Balance";
                strMsg = "Unable to retrieve your Reals balance at this time.  Please try again later.";
            }
            Surreal.ShowMessageBox(new MessageBox.MessageBoxDelegate(PurchaseFromBalanceChoice), strTitle, strMsg, string.Empty, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Normal, MessageBox.MessageBoxIcon.Information, "Buy 100 More Reals,Buy 1000 More Reals,No Thanks", SurrealNavAgent.STANDARD_BUTTON_COLOR, null);
        }
        else
        {
            this.PerformSpecialCommand(3); // we just updated our balance, try again with a new MessageBox with the balance as the title!
        }
    }

    void PromptNoRoomAccept(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        string strSKU = string.Empty;
        // The no-room notice is only closed here; the chosen button is not used.
        Surreal.CloseMessageBox(new MessageBox.MessageBoxDelegate(PromptNoRoomAccept), mbLevel);
    }

    /// <summary>
    /// Client handler to inform user his room is not ready for immediate teleportation
    /// </summary>
    /// 
    /// <param name="strKey"></param>
    void PromptRoomNotReadyYet(string strKey)
    {
        string strTitle = "Room is not ready yet";
        string strMsg = "Sorry, " + this.name + ", your room is not quite ready yet.  Please hang out in the mall for a bit longer; it should be ready shortly";
        // This is an OK box at System level. The key is passed through, and PromptNoRoomAccept
        // closes the box.
        Surreal.ShowMessageBox(new MessageBox.MessageBoxDelegate(PromptNoRoomAccept), strTitle, strMsg, strKey, null, MessageBox.MessageBoxType.OK, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Information, string.Empty, SurrealNavAgent.STANDARD_BUTTON_COLOR, null);
    }

    /// <summary>
    /// Centralized handler to perform special commands from the ui-driven menu
    /// </summary>
    /// 
    /// <param name="aiOption"></param>
    public void PerformSpecialCommand(int aiOption)
    {
        // Options are matched against SpecialStates values, and any number without a matching case
        // does nothing.
        switch (aiOption)
        {
            case (int)SpecialStates.exit:
                if (CurrentGameExitHandler != null)
                    CurrentGameExitHandler();
                break;

            case (int)SpecialStates.teleporthome:
                // With no room recorded yet, the user is told the room is not ready. Otherwise the
                // lower-cased room type is loaded as a scene, so a RoomType of "Suite" loads
                // "suite".
                if (HotelServices.myRoom == null)
                    PromptRoomNotReadyYet("exception");
                else
                    this.GotoNewScene(HotelServices.myRoom.RoomType.ToLower(), null, 0);
                break;

            case (int)SpecialStates.getbalance:
                StartCoroutine(Billing.GetActivitySummary(new Hotspot.ServerRequestCompleted(this.BalanceRequestCompleted)));
                break;

            case (int)SpecialStates.teleportcloset:
                // The current level name is kept in PreClosetRoomName before the closet scene
                // loads. TeleportToClosetChoice does the same.
                this.PreClosetRoomName = Application.loadedLevelName;
                this.GotoNewScene("closet", null, 0);
                break;

            case (int)SpecialStates.snapper:
                StartCoroutine(HotelServices.ScreenshotUploadToAmazonS3(true, false, true));
                break;

            case (int)SpecialStates.backgroundaudio:
            case (int)SpecialStates.backgroundaudiodefault:
                // The offset toggles between 0 and 1, and any other value is left as it is. Slot 4
                // of both self menus becomes backgroundaudio plus the offset, and the value is
                // saved under the agent's name plus ".BackgroundAudioState".
                if (iBackgroundAudioOffset == 1)
                    iBackgroundAudioOffset = 0;
                else if (iBackgroundAudioOffset == 0)
                    iBackgroundAudioOffset = 1;
                aiMenuSelf[4] = (int)SpecialStates.backgroundaudio + iBackgroundAudioOffset;
                aiMenuSelfWithObject[4] = (int)SpecialStates.backgroundaudio + iBackgroundAudioOffset;
                PlayerPrefs.SetInt(name + ".BackgroundAudioState", iBackgroundAudioOffset);
                break;

            case (int)SpecialStates.flipcontrols:
            case (int)SpecialStates.flipcontrolsdefault:
                // Nothing switches here. The user is asked first, with "Gamer" as the key when the
                // offset is 1 and "Casual" otherwise, and ControlSchemeSwitchChoice applies the
                // change.
                this.PromptToSwitchControlScheme((iFlipControlsOffset == 1) ? "Gamer" : "Casual");
                break;

            case (int)SpecialStates.throwaway:
                // A held cup is destroyed, and when nothing is in hand the case does nothing.
                DrinkObject theCup = DrinkInHand(true);
                if (theCup != null)
                {
                    bool bThrowAway = true;  // well, don't really throw the cup, just consume it into the barrel, but throw first is fun!
                    if (bThrowAway)
                    {
                        Destroy(theCup.gameObject);
                    }
                }
                break;

            case (int)SpecialStates.inviteallfriends:
                FBRouter.FBInviteAllFriends(false);
                break;
        }
    }

    public void ProcessFlipControls(int iFlipControlOffset)
    {
        // Offset 0 turns mouse look off and sets both sensitivities to (5,3). Any other offset
        // turns mouse look on, uses a rotation sensitivity of (5,1) and disables the camera while
        // unlocked. In both modes joystick use flips the X inversion, and without a camera nothing
        // changes.
        if (ourStalkingCam != null)
        {
            if (iFlipControlOffset == 0)
            {
                this.ourStalkingCam.mouseLook = false;
                if (!this.ourStalkingCam.useJoystick)
                {
                    this.ourStalkingCam.invertRotationX = false;
                    this.ourStalkingCam.invertRotationY = false;
                }
                else
                {
                    this.ourStalkingCam.invertRotationX = true;
                    this.ourStalkingCam.invertRotationY = false;
                }
                this.ourStalkingCam.rotationSensitivity = new Vector2 (5f, 3f);
                this.ourStalkingCam.mouseDragSensitivity = new Vector2(5f, 3f);
                this.ourStalkingCam.rotationSmoothing = 50f;
                this.ourStalkingCam.disableWhileUnlocked = false;
            }
            else
            {
                this.ourStalkingCam.mouseLook = true;
                if (!this.ourStalkingCam.useJoystick)
                {
                    this.ourStalkingCam.invertRotationX = true;
                    this.ourStalkingCam.invertRotationY = true;
                }
                else
                {
                    this.ourStalkingCam.invertRotationX = false;
                    this.ourStalkingCam.invertRotationY = true;
                }
                this.ourStalkingCam.rotationSensitivity = new Vector2(5f, 1f);
                this.ourStalkingCam.rotationSmoothing = 50f;
                this.ourStalkingCam.disableWhileUnlocked = true;
            }
        }
    }

    void TeleportToRoomChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        // Choice 0 loads the room scene before the box is closed. Every other choice only closes
        // the box.
        if (iChoice == 0)
        {
            this.GotoNewScene(HotelServices.myRoom.RoomType.ToLower(), null, 0);
        }
        Surreal.CloseMessageBox(new MessageBox.MessageBoxDelegate(TeleportToRoomChoice), mbLevel);
    }

    void TeleportToClosetChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        // Choice 0 records the current level and loads the closet. Other choices only close the
        // box.
        if (iChoice == 0)
        {
            this.PreClosetRoomName = Application.loadedLevelName;
            this.GotoNewScene("closet", null, 0);
        }
        Surreal.CloseMessageBox(new MessageBox.MessageBoxDelegate(TeleportToClosetChoice), mbLevel);
    }

    void PromptToTeleportToRoom(string strKey)
    {
        Surreal.ShowMessageBox(new MessageBox.MessageBoxDelegate(TeleportToRoomChoice), "Teleporting to Stateroom?", "Are you sure you want to teleport back to your stateroom?", strKey, null, MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Question, string.Empty, SurrealNavAgent.STANDARD_BUTTON_COLOR, null);
    }

    void PromptToTeleportToCloset(string strKey)
    {
        Surreal.ShowMessageBox(new MessageBox.MessageBoxDelegate(TeleportToClosetChoice), "Teleporting to your closet?", "Are you sure you want to teleport back to your closet?", strKey, null, MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Question, string.Empty, SurrealNavAgent.STANDARD_BUTTON_COLOR, null);
    }

    void ControlSchemeSwitchChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        // On choice 0 with a camera, the offset toggles, slot 5 of both self menus is updated, and
        // the value is saved under the agent's name plus ".ControlsSchemeFlipped" before the
        // camera is reconfigured. Without a camera only ProcessFlipControls is called, and it then
        // does nothing.
        if (iChoice == 0)
        {
            if (ourStalkingCam != null)
            {
                if (iFlipControlsOffset == 1)
                    iFlipControlsOffset = 0;
                else if (iFlipControlsOffset == 0)
                    iFlipControlsOffset = 1;
                aiMenuSelf[5] = (int)SpecialStates.flipcontrols + iFlipControlsOffset;
                aiMenuSelfWithObject[5] = (int)SpecialStates.flipcontrols + iFlipControlsOffset;
                PlayerPrefs.SetInt(name + ".ControlsSchemeFlipped", iFlipControlsOffset);
            }
            this.ProcessFlipControls(iFlipControlsOffset);
        }
        Surreal.CloseMessageBox(new MessageBox.MessageBoxDelegate(ControlSchemeSwitchChoice), mbLevel);
    }

    void PromptToSwitchControlScheme(string strKey)
    {
        string strCasual = "Casual";
        string strGamer = "Gamer";
        // strKey names the mode to switch to and strAlternate the current one. For example, key
        // "Gamer" gives "Switch to Gamer control mode?" and a message saying Casual is the current
        // mode.
        string strAlternate = (strKey == strGamer) ? strCasual : strGamer;

        string strTitle = "Switch to " + strKey + " control mode?";
        string strMsg = "You are currently in " + strAlternate + " control mode ";

        if (strAlternate == strGamer)
        {
            strMsg += "typical of RPG and MMO games. Are you sure you want to switch to " + strCasual + " mode, more typical of touch games and Google Maps?  This change will mirror your camera rotation, but you can always switch modes again.";
        }
        else
        {
            strMsg += "typical of touch games and similar to Google Maps.  Are you sure you want to switch to " + strGamer + " mode, more typical of RPG and MMO games? This change will mirror your camera rotation, but you can always switch modes again.";
        }

        Surreal.ShowMessageBox(new MessageBox.MessageBoxDelegate(ControlSchemeSwitchChoice), strTitle, strMsg, strKey, null, MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Question, string.Empty, SurrealNavAgent.STANDARD_BUTTON_COLOR, null);
    }

    /// <summary>
    /// Determines whether the specified ai option is a special command
    /// </summary>
    /// <param name="aiOption">The ai option.</param>
    /// <returns></returns>
    public bool IsSpecialCommand(int aiOption)
    {
        // Option numbers fall into inclusive bands: 0 to 15 here and 15 to 31 for idle
        // expressions. The value 15 passes both checks, so the order in which callers test them
        // decides how it is treated.
        return ((aiOption >= 0) && (aiOption <= 15));
    }

    public bool IsIdleExpression(int aiOption)
    {
        return ((aiOption >= 15) && (aiOption <= 31));
    }

    public bool IsTwoPersonExpression(int aiOption)
    {
        // The lower bound 31 is shared with the top of the idle-expression band.
        return ((aiOption >= 31) && (aiOption <= SurrealNavAgent.MAX_TWOPERSON_EXPRESSIONS));
    }

    /// <summary>
    /// Determines whether the option is a bartender command
    /// </summary>
    /// <param name="aiOption"></param>
    /// <returns></returns>
    public bool IsBartenderCommand(int aiOption)
    {
        // The lower bound 63 is shared with the top of the permanent facial expression band.
        return ((aiOption >= 63) && (aiOption <= SurrealNavAgent.MAX_BARTENDER_COMMAND));
    }

    /// <summary>
    /// Determines whether [is permament facial expression] [the specified ai option].
    /// </summary>
    /// <param name="aiOption">The ai option.</param>
    /// <returns></returns>
    public bool IsPermamentFacialExpression(int aiOption)
    {
        return ((aiOption >= SurrealNavAgent.MIN_PERMAMENT_FACIAL_EXPRESSIONS) && (aiOption <= 63));
    }

    /// <summary>
    /// Determines whether the specified ai option is a dance move
    /// </summary>
    /// <param name="aiOption">The ai option.</param>
    /// <returns></returns>
    public bool IsDanceMove(int aiOption)
    {
        // Both dance bounds are inclusive constants.
        return ((aiOption >= MIN_DANCE_MOVE) && (aiOption <= MAX_DANCE_MOVE));
    }

    /// <summary>
    /// Prepare myself for navigation to facilitate a 'two person expression' with NPC as an example.
    /// May be applicable to Avatar to Avatar in the future
    /// </summary>
    /// <param name="iExpression">The expression.</param>
    public void RequestTwoPersonExpression(int iExpression, string name)
    {
        // The actor name and expression are stored before the prompt is shown.
        // OnInteractionPointArrival later plays iCurrentTwoPersonExpression if the agent stops
        // close enough to the meeting point.
        this.sCurrentTwoPersonActorName = name;
        this.iCurrentTwoPersonExpression = iExpression;
        this.bPromptTwoPersonInteraction = true;
        this.PromptToConfirmTwoPersonInteractionWanted(iExpression, name);
    }
}

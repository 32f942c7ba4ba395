/*
 * Decides how a navigating character moves between Mecanim animator states and its NavMeshAgent,
 * keeping the two in step. OnAnimatorMove feeds root motion into the agent each frame, or starts
 * an animation for an off-mesh link. Stair and pool raycasts set or report ground-dependent state.
 * ExtractFromSpecialState pulls the character out of seated or posed states. SetAnyStateTransition
 * raises a bool that ProcessAnyStateTransitions later clears. The remaining helpers judge nearby
 * characters, bars and seats for conversations, drink buying and two-person menus.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class SurrealNavAgent : MonoBehaviour
{
    /// <summary>
    /// Leaves any seat, lie-down, gym or similar pose and returns the state name the caller should
    /// move to next. "Locomotion.Idle" means the character was posed or partway into a clip, and an
    /// empty string means it was already walking, swimming or done with locomotion. Every path ends
    /// with TurnOffLocomotionImpeders, so the pose parameters are always cleared.
    /// </summary>
    public string ExtractFromSpecialState(bool bJustGoto = false)
    {
        // Marks the current destination as interrupted before any other step, including when no
        // seat reservation is found.
        bDestinationInterrupted = true;
        string ret = string.Empty;
        AnimatorStateInfo stateCurrent = animator.GetCurrentAnimatorStateInfo(0);
        AnimatorTransitionInfo transCurrent = animator.GetAnimatorTransitionInfo(0);
        string destinationToClear = string.Empty;
        // SeatDestinations maps a seat key to the name of the agent holding it, and this frees the
        // first seat held by this agent's name.
        if ((monoLocationManager != null) && (monoLocationManager.SeatDestinations != null))
        {
            foreach (string key in monoLocationManager.SeatDestinations.Keys)
            {
                if ((agent != null) && (monoLocationManager.SeatDestinations[key] == agent.name))
                {
                    destinationToClear = key;
                    // The key is only removed after the loop ends, because removing from a
                    // Dictionary while enumerating its Keys would throw.
                    break;
                }
            }
            if (destinationToClear != string.Empty)
            {
                monoLocationManager.SeatDestinations.Remove(destinationToClear);
            }
        }
        // Any pose parameter still set means the character is in a special pose, so it is sent
        // back to idle.
        if ((animator.GetBool("lounge")) || (animator.GetBool("stool")) || (animator.GetInteger("liedown") != 0) ||
            (animator.GetInteger("gym") != 0) || (animator.GetInteger("tattoosit") != 0) ||
            (animator.GetInteger("serviceperson") != 0))
        {
            ret = "Locomotion.Idle";
        }
        else if (stateCurrent.IsName("lounge_idle"))
        {
            ret = "Locomotion.Idle";
        }
        else if (stateCurrent.IsTag("walk") || stateCurrent.IsTag("swim") || IsLocomotionComplete(animator))
        {
            ret = string.Empty;
        }
        else
        {
            // Keeps only the fractional part of normalizedTime, meaning progress within the
            // current loop of the clip. For example, 2.35 gives 0.35, which is at least 0.1 and
            // returns idle, while 3.05 gives 0.05 and falls through to the transition check.
            float stateStartingTime = stateCurrent.normalizedTime - (int) stateCurrent.normalizedTime;
            if (stateStartingTime > 0.0f && stateStartingTime >= 0.1f)
            {
                ret = "Locomotion.Idle";
            }
            else if (transCurrent.normalizedTime != 0.0f)
            {
                ret = "Locomotion.Idle";
            }
        }
        TurnOffLocomotionImpeders();
        return ret;
    }

    /// <summary>
    /// Resets every sit and pose parameter, so that no pose keeps the controller out of locomotion.
    /// It also un-pauses an animator whose speed was set to 0, and leaves any other speed as it
    /// was.
    /// </summary>
    private void TurnOffLocomotionImpeders()
    {
        animator.SetBool("sit", false);
        animator.SetBool("lounge", false);
        animator.SetBool("stool", false);
        animator.SetInteger("liedown", 0);
        animator.SetInteger("gym", 0);
        animator.SetInteger("serviceperson", 0);
        animator.SetInteger("tattoosit", 0);
        if (animator.speed == 0.0f) animator.speed = 1.0f;
    }

    /// <summary>
    /// Raises a bool parameter used as an Any State transition, at most once while it is still
    /// true. A name such as "sit_bar" also raises its prefix "sit", while a name with no underscore
    /// raises only itself. The name is stored so ProcessAnyStateTransitions can reset it.
    /// </summary>
    public void SetAnyStateTransition(string NewState)
    {
        // Fetches the animator lazily, because this can be called before the component's own
        // initialization has run.
        if (animator == null) animator = GetComponent<Animator>();
        if ((animator != null) && (animator.GetBool(NewState) == false))
        {
            animator.SetBool(NewState, true);
            sCurrentAnyStateTransition = NewState;
            string[] base_states = NewState.Split(new char[] {'_'});
            if (base_states.Length > 1)
            {
                animator.SetBool(base_states[0], true);
            }
        }
    }

    /// <summary>
    /// Casts straight down from both foot IK goals and from the body, and reports whether any of
    /// the three hits an object whose name starts with "navmesh_pool_bottom". The hits are returned
    /// so the caller can use the ground points. A ray that misses leaves its hit at default and
    /// does not count.
    /// </summary>
    private bool ProcessSwimmingPoolChanges(out RaycastHit rightHit, out RaycastHit leftHit, out RaycastHit bodyHit)
    {
        bool nearBottomStuff = false;
        bool bRightIKNearBottomStuff = false;
        bool bLeftIKNearBottomStuff = false;
        bool bBodyNearBottomStuff = false;
        //
        // raycast test
        //
        int dwMask = ((1 << 8) + (1 << 10));
        Vector3 vRightIK = animator.GetIKPosition(AvatarIKGoal.RightFoot);
        Vector3 vLeftIK = animator.GetIKPosition(AvatarIKGoal.LeftFoot);
        Vector3 vBody = animator.bodyPosition;
        if (Physics.Raycast(vRightIK, -Vector3.up, out rightHit, Mathf.Infinity, dwMask))
        {
            bRightIKNearBottomStuff =
                (rightHit.collider.gameObject.name.StartsWith("navmesh_pool_bottom"));
        }
        if (Physics.Raycast(vLeftIK, -Vector3.up, out leftHit, Mathf.Infinity, dwMask))
        {
            bLeftIKNearBottomStuff =
                (leftHit.collider.gameObject.name.StartsWith("navmesh_pool_bottom"));
        }
        if (Physics.Raycast(vBody, -Vector3.up, out bodyHit, Mathf.Infinity, dwMask))
        {
            bBodyNearBottomStuff =
                (bodyHit.collider.gameObject.name.StartsWith("navmesh_pool_bottom"));
        }
        nearBottomStuff = bRightIKNearBottomStuff || bLeftIKNearBottomStuff || bBodyNearBottomStuff;

        return nearBottomStuff;
    }

    /// <summary>
    /// Sets the animator's "steppingup" and "steppingdown" bools from the height of the agent's
    /// next corner relative to the root, and returns whether the feet or body stand over a "stairs"
    /// object. When processing is skipped it returns false with empty hits and leaves both animator
    /// bools unchanged.
    /// </summary>
    private bool ProcessStairChanges(out RaycastHit rightHit, out RaycastHit leftHit, out RaycastHit bodyHit)
    {
        bool nearStairs = false;
        bool bRightIKNearStairs = false;
        bool bLeftIKNearStairs = false;
        bool bBodyNearStairs = false;
        bool wantToBeSteppingUp = false;
        bool wantToBeSteppingDown = false;
        float HeightOfStair = 0.0f;
        bool bDoNotProcess = false;
        // Skips the work while loading, uninitialized, not navigating, or when the agent is
        // missing, disabled or has no distance left to cover.
        bDoNotProcess = (!bInitialized || bLevelLoading || (!bIsNavigatingMode));
        if (bDoNotProcess == false) bDoNotProcess = (animator == null);
        if (bDoNotProcess == false) bDoNotProcess = (agent == null);
        if (bDoNotProcess == false) bDoNotProcess = (agent.enabled == false);
        if (bDoNotProcess == false) bDoNotProcess = (agent.remainingDistance == 0.0f);
        Vector3 nextPoint = new Vector3(0, 0, 0);
        float remainingDistance = 0.0f;
        if (bDoNotProcess)
        {
            leftHit = new RaycastHit();
            rightHit = new RaycastHit();
            bodyHit = new RaycastHit();
            return false;
        }
        nextPoint = agent.steeringTarget;
        remainingDistance = agent.remainingDistance;
        Vector3 vRightIK = animator.GetIKPosition(AvatarIKGoal.RightFoot);
        Vector3 vLeftIK = animator.GetIKPosition(AvatarIKGoal.LeftFoot);
        Vector3 vBody = animator.bodyPosition;
        //
        // raycast test
        if (Physics.Raycast(vRightIK, -Vector3.up, out rightHit))
        {
            bRightIKNearStairs = (rightHit.collider.gameObject.name.ToLower().StartsWith("stairs"));
            // The collider under the right foot on layer 10 is recorded as myFloor.
            if (rightHit.collider.gameObject.layer == 10)
            {
                myFloor = rightHit.collider;
            }
        }
        if (Physics.Raycast(vLeftIK, -Vector3.up, out leftHit))
        {
            bLeftIKNearStairs = (leftHit.collider.gameObject.name.ToLower().StartsWith("stairs"));
        }
        if (Physics.Raycast(vBody, -Vector3.up, out bodyHit))
        {
            bBodyNearStairs =
                (bodyHit.collider.gameObject.name.StartsWith("stairs"));
        }
        nearStairs = (bRightIKNearStairs || bLeftIKNearStairs || bBodyNearStairs);
        // For example, a steering target at y = 1.5 with the root at y = 1.0 gives a height of
        // 0.5, which means stepping up whenever StairHeight is below 0.5.
        HeightOfStair = nextPoint.y - animator.rootPosition.y;
        if (HeightOfStair > StairHeight)
        {
            wantToBeSteppingUp = true;
        }
        else
        {
            wantToBeSteppingUp = false;
        }
        if (HeightOfStair < -StairHeight)
        {
            wantToBeSteppingDown = true;
        }
        else
        {
            wantToBeSteppingDown = false;
        }
        // Both flags can be true at once only when StairHeight is negative, and in that case
        // neither direction is used.
        if (wantToBeSteppingDown && wantToBeSteppingUp)
        {
            wantToBeSteppingUp = false;
            wantToBeSteppingDown = false;
        }
        bool bMecanimStateSteppingUp = (animator.GetBool("steppingup"));
        bool bMecanimStateSteppingDown = (animator.GetBool("steppingdown"));
        // A new step is only started while more than 0.6 of path remains. When stepping ends with
        // a foot on stairs and less than 0.4 remaining, the destination is moved to the current
        // root so the agent stops there and does not overshoot.
        if (wantToBeSteppingUp != bMecanimStateSteppingUp)
        {
            if (wantToBeSteppingUp)
            {
                wantToBeSteppingUp = (remainingDistance > 0.6f);
            }
            else
            {
                if (agent.speed > 0)
                {
                    if (bRightIKNearStairs || bLeftIKNearStairs)
                    {
                        if ((remainingDistance < 0.4f) && (agent != null) && agent.enabled)
                        {
                            agent.destination = (animator.rootPosition);
                        }
                    }
                }
            }
        }
        if (wantToBeSteppingDown != bMecanimStateSteppingDown)
        {
            if (wantToBeSteppingDown)
            {
                wantToBeSteppingDown = (remainingDistance > 0.6f);
            }
            else
            {
                if (agent.speed > 0)
                {
                    if (bRightIKNearStairs || bLeftIKNearStairs)
                    {
                        if ((remainingDistance < 0.4f) && (agent != null) && agent.enabled)
                        {
                            agent.destination = (animator.rootPosition);
                        }
                    }
                }
            }
        }
        // Stepping is only applied while actually over stairs, so a height difference elsewhere on
        // the path does not trigger it.
        bool bMustStopForStepping = (wantToBeSteppingUp && nearStairs);
        bool bMustStopForSteppingDown = (wantToBeSteppingDown && nearStairs);
        animator.SetBool("steppingup", bMustStopForStepping);
        animator.SetBool("steppingdown", bMustStopForSteppingDown);
        return nearStairs;
    }

    /// <summary>
    /// Clears the bool raised by SetAnyStateTransition on a later call, so it acts as a one-shot
    /// trigger. Only the full name is cleared, and a prefix bool raised alongside it stays true.
    /// </summary>
    void ProcessAnyStateTransitions()
    {
        if ((sCurrentAnyStateTransition != string.Empty) && (animator.GetBool(sCurrentAnyStateTransition)))
        {
            animator.SetBool(sCurrentAnyStateTransition, false);
            sCurrentAnyStateTransition = string.Empty;
        }
    }

    /// <summary>
    /// Searches depth first, in child order, for a descendant whose name matches ignoring case, and
    /// returns the first match or null. trParent's own name is never compared.
    /// </summary>
    private Transform FindColliderByName(Transform trParent, string colliderName)
    {
        Transform foundChild = null;
        foreach (Transform tr in trParent)
        {
            if (tr.name.ToLower() == colliderName.ToLower())
            {
                foundChild = tr;
                break;
            }
            else
            {
                foundChild = FindColliderByName(tr, colliderName);
                if (foundChild != null) break;
            }
        }
        return foundChild;
    }

    /// <summary>
    /// Gets the Mecanim bool name for an off-mesh link from the link's parent object name, dropping
    /// the last underscore and what follows it. For example, "pool_getin_01" gives "pool_getin". A
    /// name with no underscore makes Substring throw, and after logging the full parent name is
    /// returned, because the assignment before the throw already happened.
    /// </summary>
    private string FindOffMeshLinkMecanimEvent(OffMeshLinkData offdata)
    {
        string eventName = string.Empty;
        try
        {
            if ((offdata.valid) && (offdata.offMeshLink != null) && (offdata.offMeshLink.transform != null) &&
                (offdata.offMeshLink.transform.parent != null))
            {
                eventName = offdata.offMeshLink.transform.parent.name;
                eventName = eventName.Substring(0, eventName.LastIndexOf("_"));
            }
        }
        catch
        {
            Debug.LogError("something strange happend to offmesh link at "+System.DateTime.Now);
        }
        return eventName;
    }

    /// <summary>
    /// Builds a small sphere to use as a match target, and only for "pool_getin". The sphere sits
    /// three agent radii to the character's right of the link start. Every other command returns
    /// null. The new scene object is not destroyed here, so the caller owns it.
    /// </summary>
    GameObject CreateMatchTarget(OffMeshLinkData odata, string mecanimCommand)
    {
        GameObject matchingPoint = null;
        switch (mecanimCommand)
        {
            case "pool_getin":
                Vector3 vTarget = odata.startPos;
                vTarget = vTarget + (transform.right * agent.radius * 3.0f);
                matchingPoint = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                matchingPoint.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                matchingPoint.transform.position = vTarget;
                break;
            default:
                break;
        }
        return matchingPoint;
    }

    /// <summary>
    /// Returns true for the listed transitions and state tags, in which OnAnimatorMove must not
    /// copy root rotation or root velocity into the agent. Seated, dancing, dealer and two-person
    /// poses keep their own facing this way.
    /// </summary>
    bool DontRotateInthisTransitionOrState( AnimatorTransitionInfo trstateinfo, AnimatorStateInfo state )
    {
        bool dontRotate = false;
        if (trstateinfo.IsUserName("bartender_idle") || trstateinfo.IsUserName("lounge_idle1_lounge_idle"))
        {
            dontRotate = true;
        }
        if (state.IsTag("dance_nonreentrant") || state.IsTag("LocomotionComplete.dance") ||
            state.IsTag("LocomotionComplete.sit"))
        {
            dontRotate = true;
        }
        if (state.IsTag("roulettedealer_idle") || state.IsTag("crapsdealer_idle") ||
            state.IsTag("pokerdealer_idle") || state.IsTag("blackjackdealer_idle"))
        {
            dontRotate = true;
        }
        if (state.IsTag("blackjackdealer"))
        {
            dontRotate = true;
        }
        else if (state.IsTag("twoperson_nonreentrant"))
        {
            dontRotate = true;
        }
        return dontRotate;
    }

    /// <summary>
    /// Defining this callback means Unity does not apply root motion on its own, so this method
    /// decides per frame how root motion reaches the transform and the agent. It does nothing until
    /// the component is initialized.
    /// </summary>
    private void OnAnimatorMove()
    {
        if (!bInitialized) return;
        if ((animator != null) && (agent != null)) // then entire route opf motion through the animator
        {
            if (agent.isOnOffMeshLink == false) // then entire route opf motion through the animator
            {
                AnimatorStateInfo stateinfo = animator.GetCurrentAnimatorStateInfo(0);
                AnimatorTransitionInfo trstateinfo = animator.GetAnimatorTransitionInfo(0);
                AnimatorStateInfo stateinfoNext = animator.GetNextAnimatorStateInfo(0);
                // When rotation correction is disabled or manual WASD input is non-zero, the agent
                // is halted and the transform is driven by the animator instead. The position
                // moves 80% of the way to the root each frame, so from x = 0 toward a root at x =
                // 1 it lands on 0.8.
                if (      (stateinfo.IsTag("dontcorrectrotation") || (stateinfoNext.IsTag("dontcorrectrotation")))
                    ||  (animator.GetFloat("WASDX") != 0) || (animator.GetFloat("WASDY") != 0))
                {
                    agent.velocity = Vector3.zero;
                    transform.position = Vector3.Lerp(this.transform.position, animator.rootPosition, 0.8f);
                    transform.rotation = animator.rootRotation;
                }
                else if (!DontRotateInthisTransitionOrState(trstateinfo, stateinfo) &&
                         !(SurrealLocationManager.IsOculusPresentForCamPurposes()))
                {
                    // Converts this frame's root motion into agent velocity, so 0.05 units over
                    // 0.02 s gives 2.5 units per second.
                    agent.velocity = animator.deltaPosition/Time.deltaTime;
                    transform.rotation = animator.rootRotation;
                }
                // An NPC heading for a seat whose target is no longer open tries another seat. It
                // climbs at most five parents up from the next waypoint, calling GotoRandomSeat at
                // each level until one succeeds.
                if (IsNPCController() && IsSeatLayer(animator.GetInteger("targetcolliderlayer")))
                {
                    if (!monoLocationManager.DestinationLocationOpen(transform, agent.destination))
                    {
                        Transform tr2 = surre.NextWayPoint;
                        int iCounter2 = 0;
                        while ((tr2 != null) && ((iCounter2++) < 5))
                        {
                            if (tr2.parent == null) break;
                            if (GotoRandomSeat(surre, tr2.parent))
                                break;
                            tr2 = tr2.parent;
                        }
                    }
                }
            }
            else if (agent.isOnOffMeshLink)
            {
                OffMeshLinkData offdata = agent.currentOffMeshLinkData;
                if (!offdata.valid) return;
                // The link's Mecanim bool works as a start latch: the first frame on the link
                // raises it, stops the agent and starts the coroutine, and later frames follow
                // root motion exactly.
                string sMecanim = FindOffMeshLinkMecanimEvent(offdata);
                if (sMecanim != string.Empty)
                {
                    if (!animator.GetBool(sMecanim))
                    {
                        animator.SetBool(sMecanim, true);
                        agent.Stop(true);
                        string waitState = "Locomotion.Idle";
                        // Links listed in OffMeshTransitions supply their own wait state and clear
                        // their opposite direction's bool, while others wait in "Locomotion.Idle".
                        if (OffMeshTransitions.ContainsKey(sMecanim))
                        {
                            waitState = OffMeshTransitions[sMecanim].WaitState;
                            animator.SetBool(OffMeshTransitions[sMecanim].OppositeState, false);
                        }
                        StartCoroutine(ExecuteOffMeshLinkAfterJump(sMecanim, waitState));
                    }
                    else
                    {
                        {
                            transform.position = animator.rootPosition;
                            transform.rotation = animator.rootRotation;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only pool mode turns IK off. When it does, position and rotation weights for all four limb
    /// goals are zeroed as a side effect before true is returned.
    /// </summary>
    bool IKShouldBeInactive()
    {
        bool bRet = false;
        if (bPoolMode) bRet = true;
        if (bRet)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 0.0f);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0.0f);
            animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 0.0f);
            animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0.0f);
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0.0f);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0.0f);
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0.0f);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0.0f);
        }
        return bRet;
    }

    /// <summary>
    /// Resizes the agent to the character's current pose, except in walking or LocomotionComplete
    /// states. With a body renderer, the height is the body offset plus the renderer's half-height.
    /// Without one, it is twice the body offset, so an offset of 0.9 gives 1.8. Changes of 0.3 or
    /// less are ignored, so 2.0 is left as it is against 1.8.
    /// </summary>
    private void SetAgentHeight(AnimatorStateInfo state)
    {
        if ((animator == null) || (agent == null)) return;
        if (state.IsTag("LocomotionComplete") || (state.IsTag("walk")))
        {
            return;
        }
        else
        {
            float newHeight = 2.0f;
            if (smrBody != null)
            {
                newHeight = (animator.bodyPosition.y - animator.rootPosition.y + smrBody.bounds.extents.y);
            }
            else
            {
                newHeight = (animator.bodyPosition.y - animator.rootPosition.y)*2;
            }
            if (Mathf.Abs(agent.height - newHeight) > 0.3f)
            {
                agent.height = newHeight;
            }
        }
    }

    /// <summary>
    /// The other animator qualifies only when its SurrealNavAgent has role "Player" or "NPCPlayer".
    /// CloseEnoughForAction is called only after that role check passes.
    /// </summary>
    private bool TwoPersonEligible(Animator me, Animator otherguy)
    {
        bool bRet = false;
        if (otherguy != null)
        {
            SurrealNavAgent npcagent = otherguy.gameObject.GetComponent<SurrealNavAgent>();
            if (npcagent != null)
            {
                bRet = ((npcagent.strRole == "Player") || (npcagent.strRole == "NPCPlayer"));
            }
        }
        if (bRet)
        {
            bRet = CloseEnoughForAction(me, otherguy);
        }
        return bRet;
    }

    /// <summary>
    /// True only when both characters have role "Player", their roots are less than 5 units apart
    /// and each is near a bar.
    /// </summary>
    private bool IsBuyDrinkEligible(Animator onechar, Animator otherchar)
    {
        bool bRet = false;
        if ((onechar != null) && (otherchar != null))
        {
            SurrealNavAgent surre1 = onechar.gameObject.GetComponent<SurrealNavAgent>();
            SurrealNavAgent surre2 = otherchar.gameObject.GetComponent<SurrealNavAgent>();
            if ((surre1 != null) && (surre2 != null) && (surre1.strRole == "Player") && (surre2.strRole == "Player"))
            {
                if (Vector3.Distance(onechar.rootPosition, otherchar.rootPosition) < 5.0f)
                {
                    if (IsCharacterNearBar(onechar) && IsCharacterNearBar(otherchar))
                    {
                        bRet = true;
                    }
                }
            }
        }
        return bRet;
    }

    /// <summary>
    /// A character counts as near a bar within 5 units of any Bars transform or of any
    /// Bartender-role avatar under goAvatarHolder, measured from its body position. An exception,
    /// such as one from a destroyed character, is logged and the result found so far is returned.
    /// </summary>
    private bool IsCharacterNearBar(Animator character)
    {
        bool bRet = false;
        try
        {
            if ((Bars != null) && (character != null))
            {
                Vector3 vBody = character.bodyPosition;
                foreach (Transform trBar in Bars)
                {
                    if (Vector3.Distance(trBar.position, vBody) < 5.0f)
                    {
                        bRet = true;
                        break;
                    }
                }
                if ((!bRet) && (goAvatarHolder != null))
                {
                    foreach (Transform avtr in goAvatarHolder.transform)
                    {
                        SurrealNavAgent surre1 = avtr.GetComponent<SurrealNavAgent>();
                        if ((surre1 != null) && (surre1.strRole == "Bartender") &&
                            (Vector3.Distance(avtr.position, vBody) < 5.0f))
                        {
                            bRet = true;
                            break;
                        }
                    }
                }
            }
        }
        catch
        {
            Debug.LogError("crashed checking distance to player " +character+" may have left scene at "+System.DateTime.Now);
        }
        return bRet;
    }

    /// <summary>
    /// Returns the first walking character within 5 units, with less than 1.8 height difference, in
    /// front of this one, or null. It only looks while the "lookat_player" integer is 0.
    /// </summary>
    private GameObject LookAtPlayer()
    {
        bool bInPlayFrontView = false;
        GameObject lookTarget = null;
        if ((animator != null) && (animator.GetInteger("lookat_player") == 0))
        {
            // Only colliders on layer 12 that carry an AvatarCollisionDetector are considered, and
            // each leads to its SurrealNavAgent through sunavi.
            Collider[] hitColliders = Physics.OverlapSphere(animator.rootPosition, 5.0f, 1 << 12);
            if (hitColliders != null)
            {
                foreach (Collider otherCollider in hitColliders)
                {
                    AvatarCollisionDetector otherCollisionDetector =
                        otherCollider.GetComponent<AvatarCollisionDetector>();
                    if (otherCollisionDetector == null) continue;
                    SurrealNavAgent otherguy = otherCollisionDetector.sunavi;
                    if (otherguy == null) continue;
                    Transform plyr = otherguy.transform;
                    if ((otherguy != null) && (otherguy != this) &&
                        (Vector3.Distance(plyr.position, animator.bodyPosition) < 5.0f))
                    {
                        if (Mathf.Abs(plyr.position.y - animator.bodyPosition.y) < 1.8f)
                        {
                            Animator otheranimator = plyr.GetComponent<Animator>();
                            if (otheranimator != null)
                            {
                                AnimatorStateInfo otherstate = otheranimator.GetCurrentAnimatorStateInfo(0);
                                if (otherstate.IsTag("walk"))
                                {
                                    // The vector points from the other character to this one, so a
                                    // dot product of 0 or less with this forward axis means the
                                    // other is ahead or level with this character.
                                    Vector3 forward = transform.position - plyr.position;
                                    float dot = Vector3.Dot(forward, transform.forward);
                                    bInPlayFrontView = (dot <= 0);
                                    if (bInPlayFrontView)
                                    {
                                        lookTarget = plyr.gameObject;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return lookTarget;
    }

    /// <summary>
    /// Reports whether another NPC with the NPCPlayer role is within 2.5 units of this body. With
    /// both flags false, distance alone decides. With bRotatedOnly, the two root rotations must
    /// differ by more than 90 degrees. With bStandingOnly, the other must be in a
    /// LocomotionComplete state.
    /// </summary>
    private bool IsThisNPCCharacterNearOtherNPCCharactersForConversation(bool bStandingOnly, bool bRotatedOnly = true)
    {
        bool ret = false;
        Vector3 vCenter = transform.position;
        int iCounter = 1;
        if (animator != null)
        {
            Collider[] hitColliders = Physics.OverlapSphere(animator.rootPosition, 5.0f, 1 << 12);
            if (hitColliders != null)
            {
                foreach (Collider otherCollider in hitColliders)
                {
                    bool bOKForConversation = false;
                    AvatarCollisionDetector otherCollisionDetector =
                        otherCollider.GetComponent<AvatarCollisionDetector>();
                    if (otherCollisionDetector == null) continue;
                    SurrealNavAgent otherguy = otherCollisionDetector.sunavi;
                    if (otherguy == null) continue;
                    Transform plyr = otherguy.transform;
                    if ((otherguy != null) && (otherguy != this) && otherguy.bIsAnNPC && (otherguy.surre != null) &&
                        (otherguy.surre.Role == SurrealNPCRoleSelector.NPCRoles.NPCPlayer))
                    {
                        float distOfUs = Vector3.Distance(plyr.position, animator.bodyPosition);
                        if (distOfUs < 2.5f)
                        {
                            if ((!bRotatedOnly) && (!bStandingOnly))
                            {
                                bOKForConversation = true;
                            }
                            else
                            {
                                Animator otheranimator = plyr.GetComponent<Animator>();
                                if (otheranimator != null)
                                {
                                    AnimatorStateInfo otherstate = otheranimator.GetCurrentAnimatorStateInfo(0);
                                    if (bStandingOnly)
                                    {
                                        bOKForConversation = ((!bRotatedOnly) && (otherstate.IsTag("LocomotionComplete")));
                                    }
                                    else
                                    {
                                        bOKForConversation = ((!bRotatedOnly));
                                    }
                                    if (bRotatedOnly)
                                    {
                                        float diffAngle = Quaternion.Angle(otheranimator.rootRotation,
                                            animator.rootRotation);
                                        bOKForConversation = (diffAngle > 90) && (diffAngle < 270) &&
                                            ((!bStandingOnly) || otherstate.IsTag("LocomotionComplete"));
                                    }
                                }
                            }
                            if (bOKForConversation)
                            {
                                vCenter += otherguy.transform.position;
                                iCounter++;
                                ret = true;
                            }
                        }
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Chooses the interaction menu from whether both characters sit, whether either is near a bar,
    /// and whether they are close enough. The default menu is returned when one sits and the other
    /// does not, or when they are neither near a bar nor close enough.
    /// </summary>
    int[] TwoPersonSuggestedMenu(Animator me, Animator otherguy)
    {
        int[] ret = aiMenuOtherAvatar;
        bool iCounter = me.GetBool("sit");
        bool iOtherCounter = otherguy.GetBool("sit");
        bool bCloseToBarA = IsCharacterNearBar(me);
        bool bCloseToBarB = IsCharacterNearBar(otherguy);
        if ((iCounter) == (iOtherCounter))
        {
            if (iCounter)
            {
                if ((bCloseToBarA) || (bCloseToBarB))
                {
                    if (CloseEnoughForAction(me, otherguy))
                    {
                        ret = aiMenuOtherAvatarSittingBar;
                    }
                    else
                    {
                        ret = aiMenuOtherAvatarSittingTooFarBar;
                    }
                }
                else if (CloseEnoughForAction(me, otherguy))
                {
                    ret = aiMenuOtherAvatarSitting;
                }
            }
            else
            {
                if ((bCloseToBarA) || (bCloseToBarB))
                {
                    if (CloseEnoughForAction(me, otherguy))
                    {
                        ret = aiMenuOtherAvatarBar;
                    }
                    else
                    {
                        ret = aiMenuOtherAvatarSittingTooFarBar;
                    }
                }
                else if (CloseEnoughForAction(me, otherguy))
                {
                    ret = aiMenuOtherAvatar;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Only interactors on layers 19, 21 and 11 count as chairs, and a null interactor does not
    /// count.
    /// </summary>
    bool InteractorIsChair(Transform currentInteractor)
    {
        bool bIsChair = false;
        if (currentInteractor != null)
        {
            switch (currentInteractor.gameObject.layer)
            {
                case 19:
                case 21:
                case 11:
                    bIsChair = true;
                    break;
                default:
                    bIsChair = false;
                    break;
            }
        }
        return bIsChair;
    }
}

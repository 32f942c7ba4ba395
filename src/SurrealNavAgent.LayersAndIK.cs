/*
 * Runs the per-layer inverse-kinematics pass of a navigating character, driven mostly by Animator
 * parameters and state names. OnAnimatorIK does nothing until the agent is initialized, no level
 * is loading, and a NavMesh agent is available. On the base layer it then handles stair changes,
 * sitting, agent height and head look-at, and on layers 2 and 3 it switches the hand-holding
 * layers on or off. Sitting blends animator.bodyPosition between the animated pose and a
 * seat-adjusted position using curve parameters, and sets foot and hand IK weights from how the
 * seat height compares with AverageSeatHeight. Animator parameters act as shared state: the
 * look-at countdown and one-shot state-tag events are read and written back on each pass.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class SurrealNavAgent : MonoBehaviour {

    //==========================
   
    //FLOW CODE STARTS HERE
    
    //==========================

    private void ProcessSitting(int layerIndex, AnimatorStateInfo state)
    {

        // Sitting IK is applied only during the base layer's IK pass; calls for any other layer
        // leave the pose untouched.
        if (layerIndex != 0)
        {
            return;
        }

        // Every position below is derived from the seat transform, so without one there is nothing
        // to blend toward.
        if(CurrentInteractor == null)
        {
            return;
        }

        // The next state and the transition on layer 0 are read once here and shared by all the
        // state checks that follow.
        AnimatorStateInfo nextAnimationState = animator.GetNextAnimatorStateInfo(0);
        AnimatorTransitionInfo transinfo = animator.GetAnimatorTransitionInfo(0);

        bool bIsSittingDown = IsSitDownIK(state, nextAnimationState, transinfo);
        
        bool bIsGettingUpNonSync = false;

        // Getting up is tested only when not sitting down, so at most one of the two flags is true
        // in the blend branch below.
        if (!bIsSittingDown)
        {
            bIsGettingUpNonSync = IsGetUpIK();
        }

        bool bLoungeDown = IsLoungeDownIK(transinfo, state);

        bool bIsGettingUp = bIsGettingUpNonSync;

        
        // Stool idling counts both the idle state itself and the transition into it, so the seat
        // blend starts before the state is fully entered.
        bool bIsSittingIdling = state.IsName("sit.sit_idle_stool") || transinfo.IsUserName("idle_to_sit_stool");

        //CarNonReentrant
        bool bCarSitting = (state.IsName("sit.sit_car") || state.IsTag("sit_car")) && state.normalizedTime > 0.9f;
        // True when the current or next state carries the two-person non-reentrant tag; in that
        // case the body position is held further down rather than blended.
        bool bIsSittingAndKissing = IsSittingAndKissing(state, nextAnimationState);
        // While this parameter is set, foot IK targets and weights are not written, so the
        // animation alone controls the feet.
        bool bIsAdjustingAngle = animator.GetBool("adjusting_angle");
        bool sitting_idle_for_two_people = state.IsName("sit_idle.sit_idle_1") || state.IsName("sit_idle.sit_idle_2") || state.IsName("sit_idle.sit_idle_3");
        

        // Hand IK is skipped while an idle expression is playing (nonzero value) and during the
        // three two-person idle states.
        bool bIsHandIKNeeded = layerIndex == 0 && animator.GetInteger("idleexpressions") == 0 && !sitting_idle_for_two_people;

        // Once the car-sitting clip is past 90%, the root snaps onto the seat and the body is
        // lifted by half the seat collider's height plus 0.3; with extents.y of 0.25, the body
        // sits 0.55 along the seat's up axis.
        if (bCarSitting)
        {
            transform.position = CurrentInteractor.position;
            animator.bodyPosition = CurrentInteractor.position + CurrentInteractor.up * (CurrentInteractor.GetComponent<Collider>().bounds.extents.y + 0.3f); 
        }
        else if (bIsSittingIdling)
        {
            Vector3 vCurrentPosition=animator.bodyPosition;
            // A zero vector from SeatAdjustedSeatingPosition is treated as "no seat position", and
            // in that case the body is left where the animation put it.
            Vector3 vAdjustedSeatingPosition = SeatAdjustedSeatingPosition(CurrentInteractor, Vector3.zero);

            float fPct = 0;

            if (vAdjustedSeatingPosition != Vector3.zero)
            {
                // During the stool-to-idle transition the blend starts only after 75% and follows
                // the transition time; at 0.8 the body is 80% of the way to the seat. In the idle
                // state it is fully on the seat, and in any other case fPct stays 0, so the body
                // is unchanged.
                if (transinfo.IsUserName("sit_stool_to_sit_stool_idle") && transinfo.normalizedTime>0.75f)
                {
                    fPct = transinfo.normalizedTime;
                }
                else if (state.IsName("sit.sit_idle_stool"))
                {
                    fPct = 1;    
                }    
                animator.bodyPosition = Vector3.Lerp(vCurrentPosition, vAdjustedSeatingPosition, fPct);
            
            }
        }
        else if (bIsSittingDown || bIsGettingUp)
        {
            
            // Names the Animator float curve that gives the blend fraction for the current
            // direction of movement.
            string animparamstiming;

            if(bIsSittingDown)
            {
                animparamstiming = "sittingdowncurve";
            }
            else
            {
                animparamstiming = "sittingupcurve";
            }

            Vector3 vCurrentPosition = animator.bodyPosition;

            /* Begin fix for issues with characters moving to a different plane when getting up from a Welcome Animation/CarSitting Animation NON_REENTRANT TWOPERSON  */
            float max_y = animator.bodyPosition.y;
            // When getting up, a ray is cast straight down from the spine bone. If it hits an
            // object on a seat layer, that object's adjusted seating position becomes the blend
            // start, so the body leaves the seat it is actually over rather than
            // CurrentInteractor.
            if (bIsGettingUp)
            {
                RaycastHit hitInfo = new RaycastHit();
                if(Physics.Raycast(animator.GetBoneTransform(HumanBodyBones.Spine).transform.position, -Vector3.up, out hitInfo))
                {
                    /* Project the vCurrentPosition to the current seat */
                    if (IsSeatLayer(hitInfo.transform.gameObject.layer))
                    {
                        vCurrentPosition = SeatAdjustedSeatingPosition(hitInfo.transform, Vector3.zero);
                    }
                }
            }

            // When sitting down, the blend target comes from CurrentInteractor. max_y is then
            // taken from the first sibling whose name contains "table" and which has a Renderer:
            // its position plus half its renderer height along its own up axis.
            if (!bIsGettingUp && CurrentInteractor != null)
            {
                Transform seatTransform = CurrentInteractor;

                vCurrentPosition = SeatAdjustedSeatingPosition(seatTransform, Vector3.zero);

                if(seatTransform.parent != null){
                    foreach(Transform objChildTransform in seatTransform.parent)
                    {
                        if (objChildTransform.name.ToLower().Contains("table") && objChildTransform.GetComponent<Renderer>() != null)
                        {
                            max_y = (objChildTransform.position + objChildTransform.up * (objChildTransform.GetComponent<Renderer>().bounds.max.y-objChildTransform.GetComponent<Renderer>().bounds.min.y)/2).y; 
                            break;
                        }
                    }
                } 
            }

            // If no seat position was found, the current body position is used, so the later Lerp
            // has a real endpoint instead of the world origin.
            if(vCurrentPosition == Vector3.zero)
            {
                vCurrentPosition = animator.bodyPosition;
            }

            // The curve value from the animator is the blend fraction unless the motion is already
            // judged complete below.
            float fPct = animator.GetFloat(animparamstiming);

            bool bIsCurveCompleted = false;
            
            /* Note bodyPosition curve has been completed */
            if (bIsSittingDown)
            {
                // Sitting down counts as finished once in a sit idle or two-person state, or while
                // transitioning into sit_idle.
                bIsCurveCompleted = state.IsName("sit_idle.sit_idle") || sitting_idle_for_two_people || state.IsTag("twoperson_sit_nonreentrant");
                if (!bIsCurveCompleted)
                {
                    bIsCurveCompleted = animator.IsInTransition(0) && animator.GetNextAnimatorStateInfo(0).IsName("sit_idle.sit_idle");
                }
            }
            else if (bIsGettingUp)
            {
                // Getting up counts as finished once in a locomotion state, or while transitioning
                // into one; either completion forces fPct to 1.
                bIsCurveCompleted = state.IsName("Locomotion.Idle") || state.IsName("Locomotion.WalkRun") || state.IsName("Locomotion.TurnOnSpot");
                if (!bIsCurveCompleted)
                {
                    bIsCurveCompleted = animator.IsInTransition(0) && (nextAnimationState.IsName("Locomotion.Idle") || nextAnimationState.IsName("Locomotion.TurnOnSpot") || nextAnimationState.IsName("Locomotion.WalkRun"));
                }
            }
            
            // Forcing the fraction to 1 pins the body fully at the end of the blend even if the
            // curve has not yet reached 1.
            if (bIsCurveCompleted)
            {
                fPct = 1;
            }                     
            
            // Seat collider height minus AverageSeatHeight: positive for taller-than-average seats
            // and negative for lower ones. It stays 0 when getting up. For example, a 0.55 high
            // collider with an average of 0.45 gives 0.10 and takes the tall-seat branch.
            float fExtensionContraction = 0;
            if (bIsSittingDown)
            {
                if (CurrentInteractor != null)
                {
                    fExtensionContraction = (CurrentInteractor.GetComponent<Collider>().bounds.max.y - CurrentInteractor.GetComponent<Collider>().bounds.min.y) - AverageSeatHeight;
                }
            }
            if (fExtensionContraction > 0)
            {
                if (bIsSittingDown)
                {
                    // On a tall seat each foot target is moved to its hip joint pushed forward by
                    // fFootLength, keeping the animated foot height, so the feet sit below the
                    // knees instead of reaching for the floor.
                    Vector3 vLeftShinPlantPos = animator.GetIKPosition(AvatarIKGoal.LeftFoot);
                    Vector3 vRightShinPlantPos = animator.GetIKPosition(AvatarIKGoal.RightFoot);

                    Vector3 vLeftShinPos = lefthip_joint.position + transform.forward * fFootLength;
                    vLeftShinPos.y = vLeftShinPlantPos.y;
                    vLeftShinPlantPos = vLeftShinPos;

                    Vector3 vRightShinPos = righthip_joint.position + transform.forward * fFootLength;
                    vRightShinPos.y = vRightShinPlantPos.y;
                    vRightShinPlantPos = vRightShinPos;

                    // Negative curve values are clamped so IK weights never start below zero.
                    if (fPct < 0)
                        fPct = 0;

                    /* Drop the weight of hand ik and other settings when timestamp is greater than 0.8 or in a 3-person sitting animation */
                    float fIKPositionWeight = fPct;
                    // Above 0.8 the foot weight is reduced. In sit_down it becomes 1 minus the
                    // clip time (0.9 gives 0.1), fading the feet back to the animation. In idle or
                    // two-person states it drops straight to 0.
                    if (fIKPositionWeight > 0.8)
                    {
                        if (state.IsName("sit.sit_down"))
                        {
                            /**
                            * Switches fIKPositionWeight to move from 1 to 0 in sitting up
                            */
                            fIKPositionWeight = 1 - state.normalizedTime;
                        }
                        else if (state.IsTag("twoperson_sit_nonreentrant") || sitting_idle_for_two_people || state.IsName("sit_idle.sit_idle"))
                        {
                            /**
                            * Loosens the hands for people/objects within the frame rather than directly matched to the seat position (Car Scene, Waiter Scene)
                            */ 
                            fIKPositionWeight = 0;
                        }
                    }

                    // Foot IK is written only when no angle adjustment is running and not in a
                    // two-person idle.
                    if (!bIsAdjustingAngle && !sitting_idle_for_two_people)
                    {
                        animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, fIKPositionWeight);
                        animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, fIKPositionWeight);
                        animator.SetIKPosition(AvatarIKGoal.LeftFoot, vLeftShinPlantPos);
                        animator.SetIKPosition(AvatarIKGoal.RightFoot, vRightShinPlantPos);
                    }

                    if (!bIsAdjustingAngle && bIsHandIKNeeded)
                    {
                        // Hands get a light 0.25 position pull with no rotation, so they drift
                        // toward the knees without locking the arms.
                        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0.25f);
                        animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0.25f);
                        animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
                        animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
                    }

                    // Hand targets default to the animated positions. Where knee handle objects
                    // exist, the target becomes the handle's position with y raised to the top of
                    // its renderer bounds, so the handles need a Renderer.
                    Vector3 vLeftHandPos = animator.GetIKPosition(AvatarIKGoal.LeftHand);
                    Vector3 vRightHandPos = animator.GetIKPosition(AvatarIKGoal.RightHand);

                    if(goLeftKneeIKHandle != null) 
                    {
                        vLeftHandPos = goLeftKneeIKHandle.transform.position;
                        vLeftHandPos.y = goLeftKneeIKHandle.transform.GetComponent<Renderer>().bounds.max.y;
                        vLeftHandPos.z = goLeftKneeIKHandle.transform.position.z;
                    }

                    if(goRightKneeIKHandle != null) 
                    {
                        vRightHandPos = goRightKneeIKHandle.transform.position;
                        vRightHandPos.y = goRightKneeIKHandle.transform.GetComponent<Renderer>().bounds.max.y;
                        vRightHandPos.z = goRightKneeIKHandle.transform.position.z;
                    }

                    // Hand targets are left alone during the two-person seated state so the
                    // partner animation keeps control of the arms.
                    if (!bIsSittingAndKissing && bIsHandIKNeeded)
                    {
                        animator.SetIKPosition(AvatarIKGoal.LeftHand, vLeftHandPos);
                        animator.SetIKPosition(AvatarIKGoal.RightHand, vRightHandPos);
                    }

                    /**
                     * Should ensure that hand position is correct and nothing is rotated
                     */
                    animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0f);
                    // Foot rotation weights are zeroed so only foot position is constrained and
                    // the soles keep their animated orientation.
                    animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0f);
                    
                }
            }
            else if (fExtensionContraction<=0)
            {
                // Low or average seat branch. The weight is the smaller of |difference /
                // AverageSeatHeight| and fPct. A 0.35 seat with a 0.45 average gives 0.222, so
                // with fPct at 0.6 the weight is 0.222.
                if (bIsSittingDown)
                {
                    /*
                    * Sitting from radach/standing position, feet will adjust to the new feet position
                    */

                    float fInv = Mathf.Abs(fExtensionContraction / AverageSeatHeight);
                    float fPosWeight = Mathf.Abs(Mathf.Min(fInv, fPct));
                    float fOtherWEight = Mathf.Abs(Mathf.Min(fInv, fPct));

                    Vector3 vLeftShinPlantPos = animator.GetIKPosition(AvatarIKGoal.LeftFoot);
                    Vector3 vRightShinPlantPos = animator.GetIKPosition(AvatarIKGoal.RightFoot);

                    float vLeftAdjustTempY = vLeftShinPlantPos.y;
                    float vRightAdjustTempY = vRightShinPlantPos.y;

                    if (bIsGettingUp)
                    {
                        fPosWeight = 1 - fPosWeight;
                        fOtherWEight = fPosWeight;
                    }
                    else if (transinfo.IsUserName("sit_down_to_sit_idle"))
                    {
                        // During the sit_down_to_sit_idle transition the weights ramp up to a
                        // third of the transition time, reaching at most one third. The feet are
                        // placed one agent radius either side of the seat's destination point
                        // along its right axis, at the animated foot height clamped to 0 and
                        // raised by 0.04.
                        fOtherWEight = transinfo.normalizedTime / 3;
                        fPosWeight = transinfo.normalizedTime / 3;
                        Vector3 vPosition = SeatAdjustedDestinationPosition(CurrentInteractor, Vector3.zero);
                        vLeftShinPlantPos = vPosition + CurrentInteractor.right * (-agent.radius);
                        vRightShinPlantPos = vPosition + CurrentInteractor.right * (agent.radius);
                        vRightShinPlantPos.y = Mathf.Max(vRightAdjustTempY, 0);
                        vLeftShinPlantPos.y = Mathf.Max(vLeftAdjustTempY, 0);

                        /**
                         * Adjust slightly higher for feet in transition animation
                         */
                        vRightShinPlantPos.y += 0.04f;
                        vLeftShinPlantPos.y += 0.04f;
                    }
                    /* Sitting Idle for 2 People */
                    else if (sitting_idle_for_two_people)
                    {
                        // In two-person idles the feet use a fixed 0.25 weight and the same
                        // side-by-side placement around the seat destination.
                        fPosWeight =  0.25f;
                        fOtherWEight = 0.25f;

                        Vector3 vPosition = SeatAdjustedDestinationPosition(CurrentInteractor, Vector3.zero);
                        vLeftShinPlantPos = vPosition + CurrentInteractor.right * (-agent.radius);
                        vRightShinPlantPos = vPosition + CurrentInteractor.right * (agent.radius);
                        vRightShinPlantPos.y = Mathf.Max(vRightAdjustTempY, 0);
                        vLeftShinPlantPos.y = Mathf.Max(vLeftAdjustTempY, 0);
                        
                        /* Adjust slightly higher for feet in transition animation */
                        vRightShinPlantPos.y += 0.04f;
                        vLeftShinPlantPos.y += 0.04f;
                    }
                    else if (fPosWeight == 0)
                    {
                        // If the computed weight came out 0 (for example, a seat exactly at
                        // average height), a 0.25 weight is used so the feet still get some
                        // planting.
                        fPosWeight = fOtherWEight = 0.25f;
                    }

                    if (!bIsAdjustingAngle)
                    {
                        // Foot weights are set only for targets below 0.1 in height, that is, feet
                        // already near the ground; higher targets keep whatever weight they
                        // already had.
                        if (vRightShinPlantPos.y < 0.1f)
                        {
                            animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, fPosWeight);
                        }
                        if (vLeftShinPlantPos.y < 0.1f)
                        {
                            animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, fPosWeight);
                        }
                    }

                    if (!bIsSittingAndKissing && bIsHandIKNeeded)
                    {
                        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, fOtherWEight);
                        animator.SetIKPositionWeight(AvatarIKGoal.RightHand, fOtherWEight);
                    }

                    // Hand targets again start from the animated hand IK positions and are
                    // replaced by the top of each knee handle when the handle exists.
                    Vector3 vLeftShinPos = animator.GetIKPosition(AvatarIKGoal.LeftHand);
                    Vector3 vRightShinPos = animator.GetIKPosition(AvatarIKGoal.RightHand);

                    if (!bIsAdjustingAngle)
                    {
                        animator.SetIKPosition(AvatarIKGoal.LeftFoot, vLeftShinPlantPos);
                        animator.SetIKPosition(AvatarIKGoal.RightFoot, vRightShinPlantPos);
                    }

                    if(goLeftKneeIKHandle != null) 
                    {
                        vLeftShinPos = goLeftKneeIKHandle.transform.position;
                        vLeftShinPos.y = goLeftKneeIKHandle.transform.GetComponent<Renderer>().bounds.max.y;
                        vLeftShinPos.z = goLeftKneeIKHandle.transform.position.z;
                    }
                    if(goRightKneeIKHandle != null) 
                    {
                        vRightShinPos = goRightKneeIKHandle.transform.position;
                        vRightShinPos.y = goRightKneeIKHandle.transform.GetComponent<Renderer>().bounds.max.y;
                        vRightShinPos.z = goRightKneeIKHandle.transform.position.z;
                    }

                    if (!bIsSittingAndKissing && bIsHandIKNeeded)
                    {
                        animator.SetIKPosition(AvatarIKGoal.LeftHand, vLeftShinPos);
                        animator.SetIKPosition(AvatarIKGoal.RightHand, vRightShinPos);
                    }

                    /* should ensure that hand position is correct and nothing is rotated */
                    animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0f);
                    animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0f);
                }
            }

            // The blend start keeps the animated x and z, but its height never drops below 90% of
            // the seat target's y; a seat at y 0.5 gives a floor of 0.45.
            Vector3 bodyPosNoNeg = new Vector3(animator.bodyPosition.x, Mathf.Max(animator.bodyPosition.y, vCurrentPosition.y*0.9f), animator.bodyPosition.z);
            // Sitting down blends from the clamped animated body to the seat. Getting up blends
            // from the seat to the animated body, so fPct 0 keeps the body seated and 1 hands it
            // back to the animation.
            Vector3 vDestination = bIsSittingDown ? Vector3.Lerp(bodyPosNoNeg, vCurrentPosition, fPct) : Vector3.Lerp(vCurrentPosition, animator.bodyPosition, fPct);
             
            if (!bIsSittingAndKissing)
            {
                animator.bodyPosition = vDestination;
                // The last blended body position is stored so the two-person seated state can hold
                // the body steady on later frames.
                vPreviousRootPosition = animator.bodyPosition;
            } else {
                // During the two-person seated state, y and z are held from the last stored
                // position and only x follows the animation.
                animator.bodyPosition = new Vector3(animator.bodyPosition.x, vPreviousRootPosition.y, vPreviousRootPosition.z);
            }
            
            // Hand rotation weights are cleared whenever hand IK applies, so the hands keep their
            // animated orientation.
            if (bIsHandIKNeeded)
            {
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
            }
        }
    }
    
    bool ProcessWalkSwimTransitions()
    {
        bool result = false;

        bool ShouldWalkTransitionToSwim = false;
        bool ShouldWalkTransitionToSwimFalse = false;

        bool bWalkFloorChanged = false;
        // The animated body position is tested against each pool bottom. The result is true on the
        // first plane that contains it and false if PoolBottoms is empty or no plane matches.
        Vector3 currentPosition = animator.bodyPosition;

        //withinpool (can be more precise?)
        foreach (Transform pooltransform in PoolBottoms)
        {
            if (IsPointOnPlane(pooltransform, currentPosition))
            {
                bWalkFloorChanged = true;
                break;
            }
        }

        result = bWalkFloorChanged;

        return result;

    }

    bool ProcessSwimWalkTransitions()
    {
        bool result = true;

        bool ShouldWalkTransitionToSwim = true;
        bool ShouldWalkTransitionToSwimFalse = true;


        bool bWalkFloorChanged = true;
        Vector3 currentPosition = animator.bodyPosition;

        result = bWalkFloorChanged;

        return result;
    }

    bool ProcessWalkDanceTransitions()
    {
        bool result = false;

        bool ShouldWalkTransitionToDance = false;
        bool ShouldWalkTransitionToDanceFalse = false;

        bool bWalkFloorChanged = false;

        foreach(Transform dancetransform in DanceFloors)
        {
            if (IsPointOnPlane(dancetransform, animator.bodyPosition))
            {
                bWalkFloorChanged = true;
                break;
            }
        }

        result = bWalkFloorChanged;

        return result;

    }

    bool ProcessDanceWalkTransitions()
    {
        bool result = true;

        /* Checks if the point is within the two points of the plane */
        bool ShouldWalkTransitionToDance = true;
        bool ShouldWalkTransitionToDanceFalse = true;


        bool bWalkFloorChanged = true;


        foreach (Transform dancetransform in DanceFloors)
        {
            if (IsPointOnPlane(dancetransform, animator.bodyPosition))
            {
                ShouldWalkTransitionToDance = false;
                break;
            }
        }
    
        result = bWalkFloorChanged;

        return result;

    }

    void ProcessComplexPools(AnimatorStateInfo anim)
    {
        // bPoolMode chooses the direction: outside pool mode only walk-to-swim is enabled, inside
        // it only swim-to-walk. The two flags are always set to opposite values.
        if (!bPoolMode)
        {
            /* transition from swimming to walking is off, walking to swimming is on */
            animator.SetBool("pool_swim_walk", false);
            animator.SetBool("pool_walk_swim", true);
        }
        else
        {
            animator.SetBool("pool_walk_swim", false);
            animator.SetBool("pool_swim_walk", true);
        }
    }

    void ProcessDanceFloors()
    {

        /* process transitions to dancing */

        bool ShouldWalkTransitionToDance = ProcessWalkDanceTransitions();

        if (ShouldWalkTransitionToDance)
        {
            if (animator.GetInteger("dance") == 0)
            {
                MakeDanceMove(DanceMoves.dance_idle);
            }
        } else if (ProcessDanceWalkTransitions()) {
            // Off the dance floors, an agent that is still dancing is returned to no_dance.
            if (animator.GetInteger("dance") != 0)
            {
                MakeDanceMove(DanceMoves.no_dance);
            }   
        }

    }

    Vector3 GetLookAtForPlayer()
    {
        Vector3 result = Vector3.zero;

        // A zero vector means "no look-at target", and ProcessLookAtCommands checks for that
        // value.
        if (animator == null || goAvatarHolder == null)
        {
            return result;
        }

        // lookat_player holds a string hash of a child's name under goAvatarHolder, and each child
        // is matched with Animator.StringToHash.
        int nHashPlayer = animator.GetInteger("lookat_player");
        if (nHashPlayer == 0)
        {
            return result;
        }

        /* look at head */
        HumanBodyBones playerBone = HumanBodyBones.Head;

        /* find player and lookup their bone */
        foreach (Transform t in goAvatarHolder.transform) {
            if (nHashPlayer == Animator.StringToHash(t.name)) {

                // The head is the default bone; lookat_bodypart overrides it when it is 0 or more,
                // and -1 keeps the head.
                int nBodyPart = animator.GetInteger("lookat_bodypart");
                if (nBodyPart > -1)
                {
                    playerBone = (HumanBodyBones)nBodyPart;
                }
                // Uses the first matching child; that child needs an Animator with a humanoid bone
                // at the chosen index.
                result = t.gameObject.GetComponent<Animator>().GetBoneTransform(playerBone).position;
                break;
            }
        }

        return result;

    }

    void ProcessLookAtCommands()
    {
        Vector3 vTarget = GetLookAtForPlayer();

        if(vTarget != Vector3.zero)
        {
            animator.SetLookAtPosition(vTarget);

            float fLookAtRate = animator.GetFloat("lookat_rate");  /* seconds */
            float fLookAtDuration = animator.GetFloat("lookat_duration");   /* seconds */
            float fLookAtTimeCount = animator.GetFloat("lookat_motion_time");   /* time remaining */

            // The countdown drives the weight. While duration is not -1 the weight is 1 -
            // count/rate, rising from 0 to 1 as the count falls (ease in); once duration is -1 the
            // weight is count/rate, falling from 1 to 0 (ease out). With rate 0.5 and 0.25 s
            // remaining, both give 0.5.
            float fSmoothIn = fLookAtTimeCount / fLookAtRate;
            float fSmoothOut = fLookAtDuration == -1 ? fSmoothIn : 1 - fSmoothIn;
            float fWeight = fSmoothOut;

            animator.SetLookAtWeight(fWeight);

            // The countdown is stored back into the animator each frame, so it persists between IK
            // passes.
            fLookAtTimeCount -= Time.deltaTime;
            if (fLookAtTimeCount < 0)
            {
                fLookAtTimeCount = 0;
            }

            if (fLookAtTimeCount == 0)
            {
                // With the count at 0 the weight holds at 1 while positive duration is used up one
                // deltaTime per frame.
                if (fLookAtDuration > 0)     /* look at for more iterations, ignore time settings */
                {
                    fLookAtDuration -= Time.deltaTime;
                }
                else if (fLookAtDuration > -1)  /* last pass, set ending stuff */
                {
                    fLookAtDuration = -1;
                    fLookAtTimeCount = fLookAtRate;
                }
                else   /* time's up, cleanup */
                {
                    // After the ease-out the look-at parameters are reset, so GetLookAtForPlayer
                    // returns zero from the next pass on.
                    animator.SetVector("lookat_target", Vector3.zero);
                    animator.SetInteger("lookat_player", 0);
                    animator.SetInteger("lookat_bodypart", -1);
                }

                // Duration is written back only when the countdown has reached 0, because it
                // changes only in that case.
                animator.SetFloat("lookat_duration", fLookAtDuration);
            }
            animator.SetFloat("lookat_motion_time", fLookAtTimeCount);
        }
    }
    int HandHoldingLayer(string sLayerName)
    {
        int iLayer = -1;

        if(animator != null)
        {
            // Linear search by layer name; returns -1 when there is no animator or no layer has
            // that name.
            for(int i=0; i< animator.layerCount; i++)
            {
                if(animator.GetLayerName(i) == sLayerName)
                {
                    iLayer = i;
                    break;
                }
            }
        }

        return iLayer;
    }
    int HandHoldingLayer(bool bLeft)
    {
        int iLayer = -1;

        // Maps the hand to its layer name and searches in the same way as the string overload.
        string sLayerName = bLeft ? "lefthandhold" : "righthandhold";

        if(animator != null)
        {
            for(int i=0; i< animator.layerCount; i++)
            {
                if(animator.GetLayerName(i) == sLayerName)
                {
                    iLayer = i;
                    break;
                }
            }
        }

        return iLayer;
    }
    
    void ProcessHandsInHoldingPosition(  int layerIndex, AnimatorStateInfo state)
    {

        // Layer 2 is taken as the right-hand holding layer and layer 3 as the left; every other
        // layer is ignored.
        if ( layerIndex!=2 && layerIndex !=3)
        {
            return;
        }

        bool bRightHand = layerIndex == 2;
        
        string sParamName = bRightHand ? "righthandhold" : "lefthandhold";
        int triggered = animator.GetInteger(sParamName);

        bool bIsHolding = triggered != 0;

        if (bRightHand)
        {
            // The right hand is also treated as holding while billiards is active, except during
            // states tagged billiardshot.
            if (animator.GetInteger("billiards") == 1 && !state.IsTag("billiardshot"))
            {   
                bIsHolding = true;
            }
        }

        if(!bIsHolding)
        {
            if (bRightHand)
            {
                // On release, the holding pose is cleared only if it belongs to that hand, so
                // releasing the left hand does not end a right-hand drink or bowling pose.
                if (HoldingPoseState == HoldingPoseStates.holding_drink_right || HoldingPoseState == HoldingPoseStates.holding_bowling_right)
                {
                    HoldingPoseState = HoldingPoseStates.no_pose;
                }
            }
            else if (layerIndex == 3)
            {
                if (HoldingPoseState == HoldingPoseStates.holding_drink_left)
                {
                    HoldingPoseState = HoldingPoseStates.no_pose;
                }
            }
        }
        float f = bIsHolding ? 1 : 0;
        // The layer is either fully on or fully off; there is no gradual blend here.
        animator.SetLayerWeight(layerIndex, f);
    }

    bool IsSittingAndKissing(AnimatorStateInfo currentState, AnimatorStateInfo nextState)
    {
        bool bIsSittingAndKissing = false;
        if (animator != null)
        {
            // True when either the current or next state is tagged two-person non-reentrant; that
            // includes the transition into that state.
            if (currentState.IsTag("twoperson_sit_nonreentrant") || nextState.IsTag("twoperson_sit_nonreentrant"))
            {
                bIsSittingAndKissing = true;
            }
        }

        return bIsSittingAndKissing;
    }

    void ProcessHeels()
    {
    }

    //FLOW CODE ENDS HERE
    //=====================
    //EVENT CODE BELOW

    void ProcessEvents(int layerIndex)
    {
        // Events are checked only on the base layer and only when both dictionaries have entries.
        if (layerIndex == 0)
        {
            if (animator != null)
            {
                /* kind of expensive to run unless there are events to process,
                * should add the time delay check to only run some of the time in the future
                */
                if (SurrealAnimationEventsPct.Count > 0 && SurrealAnimationEvents.Count > 0)
                {
                    AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(layerIndex);
                
                    // The loop runs over a copy of the dictionary so that fired entries can be
                    // removed from the live dictionaries during it.
                    Dictionary<string, Action> events = new Dictionary<string, Action>(SurrealAnimationEvents);

                    foreach (string tag in events.Keys)
                    {
                        /* must be an event we know about? */
                        if (!astate.IsTag(tag))
                        {
                            continue;
                        }

                        float normalizedTriggerTimeStamp = 0.5f;
                        // A tag with no trigger fraction in SurrealAnimationEventsPct is skipped;
                        // otherwise it fires once the state's normalized time reaches that
                        // fraction.
                        if (SurrealAnimationEventsPct.ContainsKey(tag))
                        {
                            normalizedTriggerTimeStamp = SurrealAnimationEventsPct[tag];

                            /* might be its not time to fire the event just yet  */
                            if (astate.normalizedTime < normalizedTriggerTimeStamp)
                            {
                                continue;
                            }
                            
                            Action callback = SurrealAnimationEvents[tag];
                            if (callback != null)
                            {
                                /* play it only once (these are only one time events) */
                                SurrealAnimationEvents.Remove(tag);
                                SurrealAnimationEventsPct.Remove(tag);
                                
                                callback(); 
                                Debug.Log("animation event shot: " + SurrealAnimationEvents.Count + " at " + System.DateTime.Now);

                            }
                        }

                    }
                }

            }

        }


    }

  
     //==================
    //MAIN CODE BELOW
    //==================
    void OnAnimatorIK(int layerIndex)
    {
        // Unity calls this once per IK-enabled layer. Each early return below skips all IK for
        // that layer pass.
        if(layerIndex < 0)
            return;

        if (!bInitialized)
            return;
        
        if (bLevelLoading)
        {
            return;
        }
        
        if (agent == null)
        {
            return;
        }
        
        // A navigatable agent with a disabled NavMesh agent is skipped, while a non-navigatable
        // one still gets IK.
        if (!agent.enabled && bIsNavigatable)
        {
            return;
        }

        // Helper objects are set up once, on the first IK pass that gets this far.
        if (!bMasterColliderDataUpdated)
        {
            bMasterColliderDataUpdated = true;

            SetupAnimatorHelperObjects();
        }

        
        if (animator != null && UseIK)
        {
            if (agent != null) /* somehow, this condition can happen */
            {
                AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);

                if (layerIndex == 0)
                {
                    // Any-state transitions are handled before IKShouldBeInactive and before the
                    // stair and sitting logic on the same frame.
                    ProcessAnyStateTransitions();
                }

                IKShouldBeInactive();

                RaycastHit stairinfrontHit;
                stairinfrontHit = new RaycastHit();

                RaycastHit StairUnderHit;
                StairUnderHit = new RaycastHit();

                RaycastHit leftFootHit;
                leftFootHit = new RaycastHit();
                
                // Because of short-circuit evaluation, ProcessStairChanges and its raycasts run
                // only on layer 0 and only while both WASD axes are 0.
                bool bStairChange = layerIndex == 0 &&
                                    animator.GetFloat("WASDX") == 0 && 
                                    animator.GetFloat("WASDY") == 0 &&
                                    ProcessStairChanges(out stairinfrontHit, out StairUnderHit, out leftFootHit);

                // A stair change updates the agent height and returns, so sitting, holding,
                // look-at and the later height update are skipped for this pass.
                if (bStairChange)
                {
                    SetAgentHeight(astate);
                    return;
                }

                //force sitting on 4th layer

                if (layerIndex == 4 && animator.GetBool("sit"))
                {
                    // Layer 4 is forced to full weight whenever the sit parameter is true.
                    animator.SetLayerWeight(4, 1.0f);
                }

                // Sitting IK runs only on layer 0 and only while bSitting is set.
                if (layerIndex == 0 && bSitting)
                {
                    ProcessSitting(layerIndex, astate);
                }


                if (layerIndex == 2 || layerIndex == 3)
                {
                    //second layer is actually the holding layer!
                    ProcessHandsInHoldingPosition(layerIndex, astate);
                }
                if (layerIndex == 0)
                {
                    ProcessHeels();
                }
                if (layerIndex == 0)
                {
                    // Agent height and look-at are updated only on layer 0, after sitting has
                    // moved the body.
                    SetAgentHeight(astate);
                }
                if (layerIndex == 0)
                {
                    ProcessLookAtCommands();
                }

            }

        }

    }

    //legacy sitting code below!

    bool IsSitDownIK()
    {
        /* gets more complicated with transitions! */
        AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo nextastate = animator.GetNextAnimatorStateInfo(0);
        // In sit_down, sit_idle or a two-person state, this counts as sitting down. During a
        // transition it stays true only if the next state is sit_idle or two-person; for example,
        // a transition from sit_down toward standing returns false.
        bool bSitting = false;
        if (astate.IsName("sit.sit_down") || astate.IsName("sit_idle.sit_idle"))
        {
            bSitting = true;
            
        } else if (astate.IsTag("twoperson_sit_nonreentrant") || nextastate.IsTag("twoperson_sit_nonreentrant"))
        {
            bSitting = true;
        }

        /* buggy hack below */
        if (bSitting && animator.IsInTransition(0))
        {
            if (!nextastate.IsName("sit_idle.sit_idle") && !nextastate.IsTag("twoperson_sit_nonreentrant"))
            {
                bSitting = false;
            }

        }

        return bSitting;
    }

    bool IsSitDownIK(AnimatorStateInfo currentState, AnimatorStateInfo nextState, AnimatorTransitionInfo transinfo)
    {
        /* gets more complicated with transitions! */
        bool bSitting = false;
        // Also covers the three two-person sit idle states and the pose transitions, and the final
        // result also needs the sit parameter to be true.
        if (currentState.IsName("sit.sit_down") || currentState.IsName("sit_idle.sit_idle"))
        {
            bSitting = true;
        }
        else if (currentState.IsName("sit_idle.sit_idle_1") || currentState.IsName("sit_idle.sit_idle_2") || currentState.IsName("sit_idle.sit_idle_3"))
        {
            bSitting = true;
        }
        else if (transinfo.IsUserName("sit_idle_pose_sit_idle") || transinfo.IsUserName("sit_idle_sit_idle_pose"))
        {
            bSitting = true;
        }
        else if (currentState.IsTag("twoperson_sit_nonreentrant") || nextState.IsTag("twoperson_sit_nonreentrant"))
        {
            bSitting = true;
        }
        /* buggy hack below */
        if (bSitting && animator.IsInTransition(0))
        {
            // A transition keeps the sitting result only when heading into sit_idle, a two-person
            // state or one of the pose transitions.
            if (!nextState.IsName("sit_idle.sit_idle") && !nextState.IsTag("twoperson_sit_nonreentrant") && !(transinfo.IsUserName("sit_idle_pose_sit_idle") || transinfo.IsUserName("sit_idle_sit_idle_pose")))
            {
                bSitting = false;
            }

        }

        return bSitting && animator.GetBool("sit");
    }

    bool IsGetUpIK()
    {
        bool bGettingUp = false;

        AnimatorTransitionInfo transinfo = animator.GetAnimatorTransitionInfo(0);
        
        
        // Getting up is recognised only from the two named transitions, not from states.
        bGettingUp = transinfo.IsUserName("sit_idle_to_up") || transinfo.IsUserName("sit_up_to_idle");
        
        return bGettingUp;
    }

    bool IsLoungeDownIK(AnimatorTransitionInfo ainfo, AnimatorStateInfo astateinfo)
    {
        /* gets more complicated with transitions! */
        bool bLoungeDown = false;

        // True during the transition into lounging or while in the lounge_down state.
        bLoungeDown = ainfo.IsUserName("idle_to_lounge_down") || astateinfo.IsName("lounge_down");
        
        return bLoungeDown;
    }

    bool IsInterruptableTransition()
    {
        bool bIsInterruptable = false;
        if (animator != null)
        {
            AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);

            /* if we are not sitting or lounging, we are interruptable */
            bIsInterruptable = !animator.GetBool("sit") && !animator.GetBool("lounge");

            /* better make sure the base layer is done basic locomotion transition first */

            if (!bIsInterruptable)
            {
                bIsInterruptable = IsLocomotionComplete(animator);
            }
            if (bIsInterruptable)
            {
                bIsInterruptable = !animator.GetBool("not_interruptable");
            }

        }
        return bIsInterruptable;
    }

    void FixFoot(AvatarIKGoal footGoal, RaycastHit hit, float weight)
    {
        Vector3 adjustedpos = hit.point;
        // The target is the hit point raised by 0.1 and pushed 0.02 along the surface normal; on
        // flat ground at y 1.0 it lands at y 1.12.
        adjustedpos.y = adjustedpos.y + 0.1f;   /* need a little bump up to be accurate vs raycast */
        
        animator.SetIKPosition(footGoal, adjustedpos + hit.normal * 0.02f);  /* move out slightly always to avoid clipping */
        

        animator.SetIKPositionWeight(footGoal, weight);
        Quaternion rot = animator.GetIKRotation(footGoal);
        Vector3 dir = rot * Vector3.up;

        /* problem with hidden knee on stairs angles! */
        rot = Quaternion.FromToRotation(dir, hit.normal) * rot;
        
        animator.SetIKRotation(footGoal, rot);

        animator.SetIKRotationWeight(footGoal, weight);

    }
    
    void SetupFootPlanting()
    {
        
        float fLeftWeight = 0;
        float fRightWeight = 0;

        AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);
        Vector3 leftpos = animator.GetIKPosition(AvatarIKGoal.LeftFoot);
        Vector3 rightpos = animator.GetIKPosition(AvatarIKGoal.RightFoot);

        //special case
        if (astate.IsName("Locomotion.WalkRun") || astate.IsName("Locomotion.TestStairWalk"))
        {
            // Foot planting applies only while walking on stairs (walkingstairs above 0.1) in the
            // two walk states.
            if (animator.GetFloat("walkingstairs")>0.1)
            {
                // The weight grows with how far the foot is above fPrevHeight, reaching full
                // weight at 0.25 up; a foot 0.1 above gets 0.4.
                fLeftWeight = Mathf.Min((leftpos.y - fPrevHeight) / 0.25f, 1.0f);
                fRightWeight = Mathf.Min((rightpos.y - fPrevHeight) / 0.25f, 1.0f);

                RaycastHit lefthit;
                lefthit = new RaycastHit();
                // Rays go straight down from the animated foot targets, and each foot is planted
                // only when its ray hits something.
                if (Physics.Raycast(leftpos, -Vector3.up,  out lefthit))
                {
                    FixFoot(AvatarIKGoal.LeftFoot, lefthit, fLeftWeight);
                }

                RaycastHit righthit;
                righthit = new RaycastHit();
                if (Physics.Raycast(rightpos, -Vector3.up, out righthit))
                {
                    FixFoot(AvatarIKGoal.RightFoot, righthit, fRightWeight);
                }
            }
        }

    }
    
    bool AgentDoneAndReady()
    {
        /* global changes are here! */
        AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);
        // Ready means no path is being computed, the agent counts as stopping, the state is not a
        // step-up, and no move is being considered.
        bool bAgentNotProcessing = !agent.pathPending;
        bool bAgentIdle = AgentStopping();
        bool bValidLocoState = !astate.IsName("Locomotion.stepup");
        bool bInteractAllowed = true;

        return (bAgentNotProcessing && bAgentIdle && bValidLocoState && !bContemplatingMove && bInteractAllowed);
    }

    bool AgentStopping()
    {
        bool bStop = false;

        // The checks run in a set order. No agent or a loading level means not stopping; a
        // disabled agent or an invalid path means stopping; an uninitialized agent means not
        // stopping; being outside the room means stopping.
        if (agent == null)
        {
            return false;
        }
        if (bLevelLoading)
        {
            return false;
        }
        if (!agent.enabled) //special case for initializing
            return true;

        if (agent.pathStatus == NavMeshPathStatus.PathInvalid)
        {
            return true;
        }

        if(!bInitialized)
        {
            return false;
        }
        
        
        if (!bInitialized ||  !Hotspot.bInRoom)
            return true;
        float distance = Vector3.Distance(agent.destination, animator.rootPosition);
        float cdistance = Vector3.Distance(agent.destination, agent.nextPosition); /* should be root? */

        // Within 0.5 of the destination, the agent stops once the navigation agent's next position
        // is farther from the destination than the animated root. With the root at 0.3 and
        // nextPosition at 0.4, it stops.
        if (distance < 0.5f)
        {
            if (cdistance > distance)
            {
                 bStop = true;
             }

         }

         // It also stops when a computed path has less than 0.2 left.
         if (!agent.pathPending && agent.remainingDistance < 0.2f)
         {
             bStop = true;
         }

        return bStop;
    }
    
    public int MyChair()
    {
        int iInteractor= 0;
        // The seat id is reported only while sitting or during a tattoo sit; otherwise the result
        // is 0.
        if (animator.GetBool("sit") || animator.GetInteger("tattoosit") != 0)
        {
            iInteractor = animator.GetInteger("CurrentInteractor");
        }
        return iInteractor;
    }

    /* control code */
    public bool AgentHasDestination(float fStoppingDistance)
    {
        bool bOk = false;

        if (agent != null)
        {
            // True when a path exists or is still being computed and the remaining distance is not
            // exactly 0; false when there is no agent.
            bOk = (agent.hasPath || agent.pathPending) && agent.remainingDistance != 0;
        }

        return bOk;
        
    }
}

using UnityEngine;
using static Surreal;
using PelriRa;
using System.Linq;
using System;

public partial class SurrealNavAgent : MonoBehaviour
{

    #region Overidden Base Monobehavior functions for handling collisions.

    // Section contains OverRidden functions from monobehavior and their helper
    // enums/classes used

    /// Made public for remote control link.
    public void OnTriggerEnter(Collider other)
    {
        // Trigger handling is skipped entirely until both a location manager and the hot nav agent
        // exist, so early contacts during scene setup are dropped rather than queued.
        if ((monoLocationManager != null) && (Hotspot.hotSunavi != null))
        {
            #region ObjectTriggers

            // NPCs cannot go through doors.
            if (other.gameObject.layer == ciLayerDoor && bIsAnNPC == false)
            {
                /// Prevent multiple door open requests in the short time (time it takes to disable the
                /// trigger collider meaningfully) the collider is active.
                if (bProcessingWASDDoorRequest == false)
                {
                    // Set before any check below, so a door hit that fails the loading or angle
                    // test still blocks further door requests until the flag is cleared elsewhere.
                    bProcessingWASDDoorRequest = true;

                    // During a level load doors are ignored unless the asset bundle loader is
                    // delaying the level switch.
                    if (Application.isLoadingLevel == false || AssetBundleLoader.bDelayLevelSwitching == true)
                    {
                        /// Check to make sure we're close to the door's rotation plus 180 degrees.
                        /// 
                        /// A door's trigger collider's Z axis should always be pointing into the
                        /// room that door allows access to.
                        float fAngleFromDoorTriggerToSunavi = Quaternion.Angle(transform.rotation, other.transform.rotation);
                        // Only accepts approaches roughly facing against the trigger's Z axis, a
                        // 90 degree window centred on 180. Quaternion.Angle never exceeds 180, so
                        // the upper bound of 225 never rejects anything.
                        if (fAngleFromDoorTriggerToSunavi >= 135.0f && fAngleFromDoorTriggerToSunavi <= 225.0f)
                        {
                            /// Call the common open door processing function.
                            ProcessDoorRequest(other.transform, false);
                        }
                    }
                }
            }
            else if (other.gameObject.layer == ciLayerPoolWater && other.gameObject.name.ToLower().Contains("watertrigger"))
            {
                /// Determine our angle to see whether or not we're running
                /// into the pool.
                float fAngle = Quaternion.Angle(transform.rotation, other.transform.rotation);

                /// Check which direction we're going so we choose the appropriate
                /// animation to play once we get into the water.
                if (Mathf.Abs(fAngle) < 90)
                {
                    // swimwalk
                    animator.SetBool("pool_walk_swim", true);
                    // The two pool bools are always set as a pair so the animator never sees both
                    // transitions requested at once.
                    animator.SetBool("pool_swim_walk", false);
                }
                else
                {
                    // An angle of 90 or more means we are moving against the trigger's facing, so
                    // the swim-to-walk transition is chosen.
                    animator.SetBool("pool_walk_swim", false);
                    animator.SetBool("pool_swim_walk", true);
                }
            }
            // KLUDGE - deal with dance floor interface - to avoid going between two thresholds
            else if (other.gameObject.layer == ciLayerDanceFloor && other.gameObject.name.ToLower().StartsWith("dancefloor") && other.gameObject.name.ToLower().EndsWith("trigger"))
            {
                // Comparing our distance to the trigger with the destination's distance tells
                // whether the move heads toward or away from this dance floor region.
                float fTriggerDistance = Vector3.Distance(this.transform.position, other.transform.position);
                float fTargetDistance = Vector3.Distance(this.agent.destination, other.transform.position);

                // The destination is nearer the trigger than we are, so we are heading onto the
                // floor and start dancing idle.
                if (fTargetDistance < fTriggerDistance)
                {
                    MakeDanceMove(DanceMoves.dance_idle);
                }
                else
                {
                    // Moving away from the trigger centre still counts as on the floor when the
                    // destination lies on this trigger's plane.
                    if (this.IsPointOnPlane(other.gameObject.transform, this.agent.destination) == true)
                    {
                        MakeDanceMove(DanceMoves.dance_idle);
                    }
                    else
                    {
                        // we are either in another region, or inbetween
                        MakeDanceMove(DanceMoves.no_dance);
                    }
                }
            }

            #endregion ObjectTriggers

            #region BodyTriggers
            // KLUDGE - exit the elevator through its door when the menu system is closed
            else if (other.name.Contains("platform") && Surreal.menu.IsOpen() == false)
            {
                // Relies on the elevator door sharing the platform's hierarchy path with
                // "platform" replaced. The path is searched across the scene, so if no such object
                // exists the request receives null.
                string fullpath = GetPath(other.transform);
                fullpath = fullpath.Replace("platform", "Door_elevator");
                GameObject goElevatorDoor = GameObject.Find(fullpath);
                ProcessDoorRequest(goElevatorDoor != null ? goElevatorDoor.transform : null, false);
            }
            #endregion BodyTriggers
        }
    }

    public void OnCollisionEnter(Collision other)
    {
    }
    #endregion Overidden Base Monobehavior functions for handling collisions.

    #region Helper Classes
    /// <summary>
    /// One queued move: where to go, which callbacks fire on arrival, and how long to wait there.
    /// fWaitTime defaults to 0, meaning no pause.
    /// </summary>
    public class NavigationRequest
    {
        public Vector3 vDestination { get; set; } //the location of the navigation request
        public SurrealNavAgent.ArrivalNotification ArrivalFunc { get; set; } // the engine's notification for arrival at the target
        public ClientArrivalNotification ClientArrivalFunc { get; set; } //the client's notification of arrival at the target
        public object oUserData { get; set; } //optional parameter to pass certain info to the arrival notifications
        public float fWaitTime = 0; //the time the agent should pause after arriving at the target
        public Transform interactingColliderTransform { get; set; }
        public Vector3 vDestinationRotation { get; set; }
        public bool bRun = false;
    }
    
    /// <summary>
    /// A two-person expression waiting until the avatar reaches the other avatar.
    /// </summary>
    public class PendingInteractionRequest
    {
        public GameObject goAvatarToInteractWith { get; set; }
        public TwoPersonExpressions twoPersonInteraction { get; set; }
    }

    /// <summary>
    /// The constructor takes the opposite state first and the wait state second, the reverse of the
    /// field order.
    /// </summary>
    public class OffMeshTransition
    {
        public string WaitState;
        public string OppositeState;
        public OffMeshTransition(string oppositestate, string waitstate)
        {
            this.WaitState = waitstate; //the state we should pause to wait
            this.OppositeState = oppositestate; //the state of the other avatar to wait for
        }
    }
  
    /// <summary>
    /// If colliderTarget is set, the agent passes through it before the point itself, as on stairs.
    /// </summary>
    public class WayPoint
    {
        public Vector3 point; //the position of the point
        public string StateName; //the name of the mecanim state to be spawned at the point
        public float StayThere; //the amout of time the person should say in that state before moving on
        public Transform colliderTarget; //a point in the collider that the avatar should navigate to before moving to the point (stairs)
    }
    #endregion Helper Classes

    #region Enums
    /// <summary>
    /// Eye and Neck Effects for NPCs for now. 
    /// Some of these have been available in the engine, but are not yet integrated with the 
    /// Animator.
    /// Tracking of:
    ///     Image Key Footage
    ///     NPCs
    /// For initial eye and neck effects for NPCs.
    /// </summary>
    /// 
    #region NavAgentParameter-Enums
    public enum LookAtEffects
    {
        no_effect = 0,

        checkout,
        scanroom,

        nod_yes,
        nod_no
    }

    public enum CommonFacialExpressions
    {
        no_expression = 0,

        smile,
        sad,
        angry
    }

    public enum IdleExpressions
    {
        no_expression = 0,
        
        blowkiss,
        hello,
        clapping,
        yawn,
        thumbsup,
        idle_longwait,
        muscle_show,
        namaste,
        air_guitar,

        no_thanks, // SD1_SF_SMNDNL_051 - hand-wave

        crying,
        searching,
        cursing,
        laugh,
        conversation,

        idle_rock_back_and_forth,
        idle_face_palm
    }

    public enum PoseStates
    {
        no_pose = 0,

        rail_back1,
        rail_back2,
        rails_back3,

        rail_left1,
        rail_right1,
        rail_forward1,

        open_door
    }

    // SD1_SF_SMCNCR_017
    // this will inflict one of two "hold drink" poses on the character
    // and change them to the standing state
    public enum HoldingPoseStates
    {
        no_pose = 0,
        holding_drink_right,
        holding_drink_left,

        holding_bowling_right
    }

    /// Most of the necessary observable transforms are in the skeleton of even the
    /// NPC avatars, they're just not bing marked as observable in the engine.
    public enum ObservableTransforms
    {
        Hips = 0,
        Spine,
        Spine1,
        Spine2,
        Neck,
        Head
    }

    public enum ServicePersonMove
    {
        no_service = 0,

        /// <summary>
        /// The service values go up in steps of 10, leaving gaps between them.
        /// </summary>
        hairdresser = 1,
        tattoo = 10
    }

    public enum TattooSit
    {
        no_tattoo = 0,

        tattooonback = 1,
        tattooonfront = 10
    }

    public enum GymMove
    {
        no_gym = 0,
        //exercise bike low handles
        bikelow_start = 1,
        //exercise bike high handles
        bikehigh_start = 11,
        //treadmill
        treadmill_start = 21,
        //big bewlls
        dumbbell_big_start = 31,
        //medium bells
        dumbbell_medium_start = 41,
        //small bells
        dumbbell_small_start = 51,
        //rower high
        walker_high_start = 61,
        //rower low
        walker_low_start = 71,
        //weightbench
        weightbench_start = 81,

        //yoga mats
        yoga_start = 91,
        /// <summary>
        /// The yoga values are consecutive, one per mat.
        /// </summary>
        yoga_2 = 92,
        yoga_3 = 93,
        yoga_4 = 94,
        yoga_5 = 95,
        yoga_6 = 96,
        yoga_7 = 97,
        yoga_8 = 98,
        yoga_9 = 99,
        yoga_10 = 100,
        yoga_11 = 101,
        yoga_12 = 102

    }

    public enum SpecialStates
    {
        snapper = 0, // used to toggle a picture state
        exit = 1, // used to exit back to vr menu
        teleporthome = 2, // used to teleport around stateroom
        getbalance = 3, // used to grab a bank check from inventory
        teleportcloset = 4, // used to go from closet to cabine
        backgroundaudio = 5, 
        backgroundaudiodefault = 6,
        throwaway = 7, // used to take an item out of the avatar's hand and drop it
        flipcontrols = 8,
        flipcontrolsdefault = 9,
        inviteallfriends = 10,
    }

    public enum AppearanceCheck
    {
        no_check = 0,
        check_hair,
        check_face,
        check_shirt,
        check_pants,
        check_shoes,
        check_nails
    }

    public enum ElevatorLevels
    {
        Elevator = 0,
        LidoDeck,
        GreatHallLevel1,
        EliteDeck,
        PromenadeDeck,
        GreatHallLevel2,
        StateRoomSingleInteriorPromenade,
        StateRoomDoubleInteriorPromenade,
        StateRoomDoubleOceanviewElite,
        StateRoomDoubleBalconyElite
    }
    // Simple and subject to change
    public enum BowlingMove
    {
        no_bowling = 0,
        bowling_idle = 1,
        bowling_pickupball = 2,
        bowling_putdownball = 3,
        bowling_throw1 = 4,
        bowling_throw2 = 5
    }
    public enum BilliardMoves
    {
        no_billiard = 0,
        blrd_idle = 1,
        blrd_chalk = 2,
        blrd_look1 = 3,
        blrd_look2 = 4,
        blrd_hold_cue = 5,
        blrd_good1 = 6,
        blrd_good2 = 7,
        blrd_bad1 = 8,
        blrd_bad2 = 9,
        blrd_neutral1 = 10,
        blrd_neutral2 = 11,
        blrd_shooting1 = 12,
        blrd_shooting2 = 13,
        blrd_shooting3 = 14,
        blrd_shooting4 = 15,
        blrd_shooting1_pose = 16,
        blrd_shooting2_pose = 17,
        blrd_shooting3_pose = 18,
        blrd_shooting4_pose = 19,
        blrd_whiteball = 20,
        blrd_whiteball_pose = 21
    }

    public enum DanceMoves
    {
        no_dance = 0,
        /// <summary>
        /// dance_idle is 99, outside the 1..13 range of numbered moves, so it cannot clash with a
        /// move number.
        /// </summary>
        dance_idle = 99,
        dance_move1 = 1,
        dance_move2 = 2,
        dance_move3 = 3,
        dance_move4 = 4,
        dance_move5 = 5,
        dance_move6 = 6,
        dance_move7 = 7,
        dance_move8 = 8,
        dance_move9 = 9,
        dance_move10 = 10,
        dance_move11 = 11,
        dance_move12 = 12,
        dance_move13 = 13
    }

    public enum LieDownStages
    {
        no_liedown = 0,
        liedown_right_crawl_from_sit = 1,
        liedown_right_from_sit = 2,
        liedown_right_idle_to_feminine = 3,
        liedown_right_feminine = 4,
        liedown_right_hotkiss_feminine = 5,
        liedown_right_idle_to_masculine = 13,
        liedown_right_masculine = 14,
        liedown_right_hotkiss_masculine = 15,
        liedown_right_spooning_feminine = 25,
        liedown_right_spooning_masculine = 35,

        /// <summary>
        /// Each left-side stage is its right-side value plus liedown_left_offset (100), e.g.
        /// liedown_right_feminine 4 becomes liedown_left_feminine 104.
        /// </summary>
        liedown_left_offset = 100,
        liedown_left_crawl_from_sit = 101,
        liedown_left_from_sit = 102,
        liedown_left_idle_to_feminine = 103,
        liedown_left_feminine = 104,
        liedown_left_hotkiss_feminine = 105,
        liedown_left_idle_to_masculine = 113,
        liedown_left_masculine = 114,
        liedown_left_hotkiss_masculine = 115,
        liedown_left_spooning_feminine = 125,
        liedown_left_spooning_masculine = 135
    }

    public enum NavigationRequestTarget
    {
        TargetTransform = 0,
        TargetPoint = 1
    }

    public enum PickupObjectMode
    {
        NoHands = 0,
        LeftHand = 1,
        RightHand = 2,
        BothHands = 3
    }

    /// <summary>
    /// Enum for cuing the Two-Person interactions. 
    ///
    /// Originally a part of a joint interaction system that used a controlling collider
    /// to take control of the cotrolled collider to synchronize the animations. Since then
    /// it's been turned into a general controlled way to go through transition bodies and
    /// animations, but the body can adapt based on what the controlled avatar can do.
    /// 
    /// Names chosen for readability. Any animation that starts with "sit_" is played from 
    /// the chair-sitting idle base layer, and will stay in the chair.
    /// Based on left-hand/right-hand alignment, there's a body which moves the controlled
    /// avatar to the right in the animation, and one that moves the avatar the the left.
    /// 
    /// Animations with the same name should *always* work together, and can be
    /// substituted. 
    /// </summary>

    public enum TwoPersonExpressions
    {
        /// <summary>
        /// The lie-down kisses use 101-104 for the right side and 201-204 for the left.
        /// </summary>
        no_expression = 0,

        //Stand Up Expressions
        kiss = 1,
        french_kiss = 2,
        //Sitting Expressions
        sit_french_kiss_left = 3,
        sit_french_kiss_right = 4,
        //Standing Expressions
        hug = 5,
        fist_bump = 6,
        high_five = 7,

        //Included to make debugging of animatoins and modularity easier. Any of these will return to idle once completed. 
        liedown_kiss_right_feminine = 101,
        liedown_kiss_right_masciuline = 102,
        liedown_hotkiss_right_feminine = 103,
        liedown_hotkiss_right_masculine = 104,

        liedown_kiss_left_feminine = 201,
        liedown_kiss_left_masciuline = 202,
        liedown_hotkiss_left_feminine = 203,
        liedown_hotkiss_left_masculine = 204
    }

    // SD1_SF_SMCNCR_034
    // roulette betting pose - reuse gambling station for dice anims
    public enum RouletteMove
    {
        no_roulette = 0,
        roulette_idle,
        roulette_lean,
        roulette_bet,
    }
    // SD1_SF_SMCNCR_035
    // slot machine anims
    public enum SlotsMove
    {
        no_slots = 0,
        slots_idle,
        slots1_pose,
        slots1_play,
        slots1_win,
        slots1_lean,
        slots2_lean,
        slots2_pose,
        slots2_play,
        slots2_win,
    }

    public enum BlackJackMove
    {
        no_blackjack = 0,
        blackjack_pose_1 = 1,
        blackjack_pose_2 = 2,
        blackjack_pose_3 = 3,
        blackjack_hit = 4,
        blackjack_stay = 5,
        blackjack_clap = 6,
        blackjack_bet = 7,
        blackjack_idle = 99
    }

    public enum CrapsMove
    {
        no_craps = 0,
        craps_idle = 1,
        craps_throwdice = 2,
        /// <summary>
        /// craps_takechip and craps_lean both equal 4, so the two cannot be told apart once cast to
        /// int, and converting 4 to a name yields only one of them.
        /// </summary>
        craps_takechip = 4,
        craps_lean = 4,
        craps_observer_idle = 200,
        pose_look_right1 = 201,
        pose_look_right_2 = 202,
        pose_look_left_1 = 211,
        pose_look_left2 = 212,
        pose_look_straight_1 = 221,
        pose_look_straight_2 = 222,
    }

    public enum PokerMove
    {
        no_poker = 0,
        poker_chips_idle_1 = 1,
        poker_chips_idle_2 = 2,
        poker_chips_idle_3 = 3,
        poker_chips_idle_4 = 4,
        //used to communicate holding a poker card
        poker_video_chips_knuckle_idle = 9,
        poker_chips_knuckle_idle = 10
    }

    /// <summary>
    /// The Network State Variables that correspond to the different states associated 
    /// with the Surreal avatars/SurrealNavAgents.
    /// 
    /// Includes position, animator, name, hit point, etc.
    /// </summary>
    public enum SurrealNetworkStates
    {
        // Basic Stream info
        sequence = 1001,
        status = 1002,

        // Movement Related Transform Info
        position = 1003,
        rotation = 1004,
        destination = 1005,
        collider = 1006,
        colliderlayer = 1007,
        teleport = 1008,
        mecanimstate = 1009,

        // Sent when a Surreal Avatar is Spawned
        avi = 1010,
        player = 1011,

        emotion = 1012,
        emotionstrength = 1013,
        emotiontime = 1014,
        emotionrevert = 1015,

        spawn = 1016,

        // Mouse Input / Touch Related Information
        hitPoint = 1017,
        hitNormal = 1018,
        hitDistance = 1019,

        userinput = 1020,
        otherplayer = 1021,
        userinputcounter = 1022,
        fuseoverride = 1023,

        // NPCs
        npcs = 2000,
        npcs_waypoint = 2001,
        npcs_surre = 2002,
        npcs_moving = 2003,

        // Usable Objects
        usableobjects = 3000,
        uoname = 3001,
        uoparent = 3002,
        uoscale = 3003,
        uorigidbody = 3010,
        uocustomprops = 3011,

        // game controls
        gamecontrolstate = 3012,
        gamecontroltime = 3013,
        basegamecontrolstate = 3014,
        basegamecontroltime = 3015,
    }
    #endregion NavAgentParameter-Enums

    /// <summary>
    /// The engine-level callback gets the arrival details and forwards the client's callback and
    /// user data to it.
    /// </summary>
    public delegate void ArrivalNotification(NavMeshAgent arrivedAgent, float fDistanceRemaining, Transform interactingColliderTransform, Vector3 vDestinationRotation, ClientArrivalNotification clientArrivalFunc, object oUserData);
    public delegate void ClientArrivalNotification(object oUserData);
    public delegate bool GUIInputProcessor(PointingInput opi);
    #endregion Enums
}

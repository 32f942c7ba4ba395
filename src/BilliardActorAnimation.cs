/*
 * Wraps an optional billiard move, where null stands for no animation, and supplies the per-move
 * data the actor needs around it. A shot distance is bucketed into one of four shooting moves, a
 * turn rating into a random good, bad or neutral mood, and idle moves are drawn at random.
 * Shooting moves then look up gender-specific stand-off distance and sideways correction, plus
 * parallel tables of event frame, percent and delay. The nested Coder turns an instance into the
 * move name or a null marker and back.
 */
using UnityEngine;
using JsonFx.Json;
using static SurrealNavAgent;

public class BilliardActorAnimation {

    /// <summary>
    /// Null means no animation; the methods that cast it to BilliardMoves check for null first.
    /// </summary>
    public BilliardMoves? sequence;

    /// <summary>
    /// Private so that the animation-less instance is obtained through WithoutAnimation.
    /// </summary>
    private BilliardActorAnimation() {
        this.sequence = null;
    }

    public BilliardActorAnimation( BilliardMoves sequence ) {
        this.sequence = sequence;
    }

    /// <summary>
    /// Compares the nullable moves, so two animation-less instances count as the same.
    /// </summary>
    public bool HasTheSameAnimationAs( BilliardActorAnimation other ) {
        return sequence == other.sequence;
    }

    /// <summary>
    /// A null sequence hashes to 0, as Nullable does for an empty value.
    /// </summary>
    public override int GetHashCode () {
        return sequence.GetHashCode();
    }

    /// <summary>
    /// Thresholds are strict and tested from the top: 0.8 passes 0.74 and gives shooting3, while
    /// exactly 0.6 falls through to shooting1.
    /// </summary>
    public static BilliardActorAnimation CreateShotAnimFromDistance( float requiredDistanceToWhiteball ) {
        BilliardMoves shootingMove;
        if ( requiredDistanceToWhiteball > 1.0f ) {
            shootingMove = BilliardMoves.blrd_shooting4;
        } else if ( requiredDistanceToWhiteball > 0.74f ) {
            shootingMove = BilliardMoves.blrd_shooting3;
        } else if ( requiredDistanceToWhiteball > 0.6f ) {
            shootingMove = BilliardMoves.blrd_shooting2;
        } else {
            shootingMove = BilliardMoves.blrd_shooting1;
        }
        return new BilliardActorAnimation( shootingMove );
    }

    public BilliardMoves? GetSequence() {
        return sequence;
    }

    /// <summary>
    /// Covers the four shooting moves and the white-ball move; mood and idle moves are not action
    /// animations.
    /// </summary>
    public bool IsAnActionAnimation() {
        if (sequence == null) {
            return false;
        }
        BilliardMoves move = (BilliardMoves) sequence;
        return move == BilliardMoves.blrd_shooting1 ||
               move == BilliardMoves.blrd_shooting2 ||
               move == BilliardMoves.blrd_shooting3 ||
               move == BilliardMoves.blrd_shooting4 ||
               move == BilliardMoves.blrd_whiteball;
    }

    /// <summary>
    /// Returns the table value for the move plus the y of the debug input offset, e.g. a male
    /// shooting2 with y 0 gives 1.24. Null, the white-ball move or any other non-shooting move logs
    /// an error and yields negative infinity, which callers must check for.
    /// </summary>
    public float GetDistance(Gender gender) {
        float delta = DebugDirectInput.theOne.y;
        if (gender == Gender.male) {
            if (sequence != null) {
                switch ((BilliardMoves)sequence) {
                case BilliardMoves.blrd_shooting1: return delta + 0.99f;
                case BilliardMoves.blrd_shooting2: return delta + 1.24f;
                case BilliardMoves.blrd_shooting3: return delta + 1.47f;
                case BilliardMoves.blrd_shooting4: return delta + 2.38f;
                }
            }
            Debug.LogError("Invalid shootingPose.");
        } else {
            if (sequence != null) {
                switch ((BilliardMoves)sequence) {
                case BilliardMoves.blrd_shooting1: return delta + 1.03f;
                case BilliardMoves.blrd_shooting2: return delta + 1.41f;
                case BilliardMoves.blrd_shooting3: return delta + 1.52f;
                case BilliardMoves.blrd_shooting4: return delta + 2.39f;
                }
            }
            Debug.LogError("Invalid shootingPose.");
        }
        return float.NegativeInfinity;
    }

    /// <summary>
    /// Same lookup shape as GetDistance, but only the non-male table adds the debug x offset; male
    /// values come back as listed. Unsupported moves log and return negative infinity.
    /// </summary>
    public float GetPerpendicularCorrection(Gender gender) {
        float delta = DebugDirectInput.theOne.x;
        if (gender == Gender.male) {
            if (sequence != null) {
                switch ((BilliardMoves)sequence) {
                case BilliardMoves.blrd_shooting1: return 0.160f;
                case BilliardMoves.blrd_shooting2: return 0.195f;
                case BilliardMoves.blrd_shooting3: return 0.208f;
                case BilliardMoves.blrd_shooting4: return 0.271f;
                }
            }
            Debug.LogError("Invalid shootingPose.");
        } else {
            if (sequence != null) {
                switch ((BilliardMoves)sequence) {
                case BilliardMoves.blrd_shooting1: return delta + 0.247f;
                case BilliardMoves.blrd_shooting2: return delta + 0.195f;
                case BilliardMoves.blrd_shooting3: return delta + 0.242f;
                case BilliardMoves.blrd_shooting4: return delta + 0.280f;
                }
            }
            Debug.LogError("Invalid shootingPose.");
        }
        return float.NegativeInfinity;
    }

    public static BilliardActorAnimation WithoutAnimation() {
        return new BilliardActorAnimation();
    }

    public static BilliardActorAnimation CreateFromTurnRating(TurnEventsRecorder.TurnRating turnRating) {
        // This pick is kept for a rating outside the three known cases, after the error log, so
        // the result always holds a move.
        BilliardMoves mood = RandomUtils.PickOneOf(BilliardMoves.blrd_neutral1, BilliardMoves.blrd_neutral2);

        switch (turnRating) {
        case TurnEventsRecorder.TurnRating.neutral:
            mood = RandomUtils.PickOneOf(BilliardMoves.blrd_neutral1, BilliardMoves.blrd_neutral2);
            break;

        case TurnEventsRecorder.TurnRating.good:
            mood = RandomUtils.PickOneOf(BilliardMoves.blrd_good1, BilliardMoves.blrd_good2);
            break;

        case TurnEventsRecorder.TurnRating.bad:
            mood = RandomUtils.PickOneOf(BilliardMoves.blrd_bad1, BilliardMoves.blrd_bad2);
            break;

        default:
            Debug.LogError("Can not create animation for turnRating=" + turnRating );
            break;
        }

        return new BilliardActorAnimation(mood);
    }

    public static string GetAnimationName(BilliardMoves sequence) {
        if (sequence == BilliardMoves.no_billiard) {
            return BilliardMoves.no_billiard.ToString();
        }
        return sequence.ToString();
    }

    public string Encode() {
        return Coder.Encode(this);
    }

    public static BilliardActorAnimation Decode( string s ) {
        return Coder.Decode(s);
    }

    /// <summary>
    /// Picks one of the four idle moves at random; none of them counts as an action or post-turn
    /// animation.
    /// </summary>
    public static BilliardMoves GetRandomIdleAnim() {
        return RandomUtils.PickOneOf(BilliardMoves.blrd_chalk, BilliardMoves.blrd_idle, BilliardMoves.blrd_look1, BilliardMoves.blrd_look2);
    }

    /// <summary>
    /// True exactly for the six mood moves CreateFromTurnRating can produce.
    /// </summary>
    public bool IsPostTurnAnimation() {
        if (sequence == BilliardMoves.blrd_bad1) {
            return true;
        }
        if (sequence == BilliardMoves.blrd_bad2) {
            return true;
        }
        if (sequence == BilliardMoves.blrd_good1) {
            return true;
        }
        if (sequence == BilliardMoves.blrd_good2) {
            return true;
        }
        if (sequence == BilliardMoves.blrd_neutral1) {
            return true;
        }
        if (sequence == BilliardMoves.blrd_neutral2) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The frame, percent and time-delay lookups share the same five keys; any other move gets -1,
    /// which callers must treat as absent. Example: shooting3 gives frame 107, 0.549 and 5.38.
    /// </summary>
    public static int GetFrameForAnimationEvent( BilliardMoves sequence ) {
        switch( sequence ) {
        case BilliardMoves.blrd_shooting1: return 111;
        case BilliardMoves.blrd_shooting2: return 111;
        case BilliardMoves.blrd_shooting3: return 107;
        case BilliardMoves.blrd_shooting4: return 106;
        case BilliardMoves.blrd_whiteball: return   26;
        }
        return -1;
    }
    
    public static float GetPercentForAnimationEvent( BilliardMoves sequence ) {
        switch( sequence ) {
        case BilliardMoves.blrd_shooting1: return 0.500f;
        case BilliardMoves.blrd_shooting2: return 0.548f;
        case BilliardMoves.blrd_shooting3: return 0.549f;
        case BilliardMoves.blrd_shooting4: return 0.548f;
        case BilliardMoves.blrd_whiteball: return 0.533f;
        }
        return -1;
    }

    public static float GetTimeDelayForAnimationEvent( BilliardMoves sequence ) {
        switch( sequence ) {
        case BilliardMoves.blrd_shooting1: return 5.47f;
        case BilliardMoves.blrd_shooting2: return 5.47f;
        case BilliardMoves.blrd_shooting3: return 5.38f;
        case BilliardMoves.blrd_shooting4: return 5.45f;
        case BilliardMoves.blrd_whiteball: return 2.42f;
        }
        return -1;
    }

    internal string GetSequenceString() {
        // Uses "@null" for no move, a different marker from the "_null" Coder writes, so this text
        // suits ids and logs, not Decode.
        return sequence == null ? "@null" : ""+sequence;
    }

    /// <summary>
    /// Round trip: shooting3 encodes to "blrd_shooting3" and decodes back through Enum.Parse;
    /// "_null" decodes to an animation-less instance.
    /// </summary>
    public static class Coder {
        const string NULL_VALUE = "_null";

        public static string Encode(BilliardActorAnimation animation) {
            if( animation.sequence == null ) {
                return NULL_VALUE;
            } else {
                return ""+animation.sequence;
            }
        }

        public static BilliardActorAnimation Decode( string s ) {
            if( s == NULL_VALUE ){
                return BilliardActorAnimation.WithoutAnimation();
            } else {
                // Enum.Parse throws ArgumentException on an unknown name, so only strings made by
                // Encode are expected here.
                return new BilliardActorAnimation( (BilliardMoves) System.Enum.Parse(typeof(BilliardMoves),s) );
            }
        }
    }
}

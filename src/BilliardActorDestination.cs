/*
 * Describes one spot the actor moves to at a table: a table-local position, a facing vector, an
 * animation to play there, an optional player action and the step it starts from. The vectors are
 * excluded from JSON by JsonIgnore and travel instead in positionAndRotation, six encoded floats
 * joined by '|'. Encode adds the animation and step for a compact text form, and AlmostEquals
 * compares destinations with a small tolerance.
 */
using UnityEngine;
using JsonFx.Json;

public class BilliardActorDestination {
    const char SEPARATOR = '|';

    [JsonIgnore]
    Vector3 tableLocalPositon;
    [JsonIgnore]
    public Vector3 forward;

    /// <summary>
    /// Defaults to an animation-less instance so HasAnAnimation and MustFinish have an object to
    /// query when the parameterless constructor is used.
    /// </summary>
    public BilliardActorAnimation actorAnimation = BilliardActorAnimation.WithoutAnimation();

    BilliardsPlayerAction playerAction;

    public int fromStep = 0;

    public BilliardActorDestination() {}

    public BilliardActorDestination( Vector3 tableLocalPositon, Vector3 forward, BilliardActorAnimation actorAnimation, BilliardsPlayerAction playerAction ) {
        this.tableLocalPositon = tableLocalPositon;
        this.forward = forward;
        this.actorAnimation = actorAnimation;
        this.playerAction = playerAction;
        // Without a player action the step is -1; factory methods overwrite it through an object
        // initializer, which runs after this constructor.
        fromStep = (playerAction == null ? -1 : playerAction.fromStep );
    }

    public string positionAndRotation {
        get {
            // Note that order matter when deserializing floats.
            return string.Join("" + SEPARATOR,
                RollingBall.EncodeFloat(tableLocalPositon.x),
                RollingBall.EncodeFloat(tableLocalPositon.y),
                RollingBall.EncodeFloat(tableLocalPositon.z),
                RollingBall.EncodeFloat(forward.x),
                RollingBall.EncodeFloat(forward.y),
                RollingBall.EncodeFloat(forward.z)
                );
        }
        // Expects at least six '|'-separated parts in the order the getter writes them; fewer
        // throws IndexOutOfRangeException.
        set {
            // Note that order matter when deserializing floats.
            string[] floatValues = value.Split(SEPARATOR);
            tableLocalPositon.x = RollingBall.ParseFloat(floatValues[0]);
            tableLocalPositon.y = RollingBall.ParseFloat(floatValues[1]);
            tableLocalPositon.z = RollingBall.ParseFloat(floatValues[2]);
            forward.x = RollingBall.ParseFloat(floatValues[3]);
            forward.y = RollingBall.ParseFloat(floatValues[4]);
            forward.z = RollingBall.ParseFloat(floatValues[5]);
        }
    }

    public static BilliardActorDestination CreateWithOnlyPositionalData( Vector3 tableLocalPositon, Vector3 forward, int fromStep ) {
        return new BilliardActorDestination( tableLocalPositon, forward, BilliardActorAnimation.WithoutAnimation(), null ) {
            fromStep = fromStep
        };
    }

    public override string ToString () {
        string fromStep = SuiteExtensions.F("[{0}]==>",this.fromStep);
        string animText;
        if( actorAnimation.GetSequence() != null ) {
            animText = ""+ actorAnimation.GetSequence();
        } else {
            animText = "none!";
        }
        return string.Format ("p={0} f={1} |{2}  [{3}]-->", tableLocalPositon, forward, animText, fromStep);
    }

    /// <summary>
    /// Returns encoded data in the form:
    /// "mood @ pos.x | pos.y | pos.z | rot.x | rot.y | rot.z  [fromStep]=>" where the positional and rotation floats are encoded in base36.
    /// </summary>
    /// <returns>The encoded data.</returns>
    public string Encode() {
        // The {1,50} format pads the position string on the left to at least 50 characters so
        // encoded lines align.
        return string.Format("{0} @ {1,50}  [{2}]=>", actorAnimation.Encode(), positionAndRotation, fromStep.ToString() );
    }

    /// <summary>
    /// Only the animation, forward and position are compared, each vector within 0.0001; player
    /// action and fromStep are ignored.
    /// </summary>
    public bool AlmostEquals( BilliardActorDestination other ) {
        if ( other == null ) {
            return false;
        }
        return (actorAnimation.HasTheSameAnimationAs(other.actorAnimation) &&
            forward.AlmostEquals (other.forward,0.0001f) &&
            tableLocalPositon.AlmostEquals (other.tableLocalPositon,0.0001f));
    }

    /// <summary>
    /// The player action is copied through BilliardsPlayerAction.CopyOf, but the animation object
    /// is the same instance; the initializer restores fromStep, which the constructor would
    /// otherwise take from the action or set to -1.
    /// </summary>
    public static BilliardActorDestination CopyOf( BilliardActorDestination copyThis ) {
        BilliardsPlayerAction playerAction = BilliardsPlayerAction.CopyOf (copyThis.playerAction);

        return new BilliardActorDestination (copyThis.tableLocalPositon, copyThis.forward, copyThis.actorAnimation, playerAction) {
            fromStep = copyThis.fromStep
        };
    }

    /// <summary>
    /// Converts the stored table-local point into world space with the given table origin, so the
    /// same destination works wherever the table sits.
    /// </summary>
    public Vector3 GetWorldPosition( Transform billiardTableOriginTransform ) {
        return billiardTableOriginTransform.TransformPoint(tableLocalPositon);
    }

    public Vector3 GetTableLocalPosition() {
        return tableLocalPositon;
    }

    public bool HasAnAnimation() {
        return actorAnimation.GetSequence() != null ? true : false;
    }

    public BilliardsPlayerAction GetPlayerAction() {
        return playerAction;
    }

    /// <summary>
    /// True only when the animation is a shooting, white-ball or mood move; idle moves and no
    /// animation return false.
    /// </summary>
    internal bool MustFinish() {
        bool mustFinish = HasAnAnimation();
        if( mustFinish ) {
            bool isActionable = actorAnimation.IsAnActionAnimation();
            bool isPostTurn = actorAnimation.IsPostTurnAnimation();
            mustFinish = isActionable || isPostTurn;
        }
        return mustFinish;
    }

    /// <summary>
    /// Uses GetSequenceString, so a destination without animation still yields a non-empty sequence
    /// part.
    /// </summary>
    internal string GetAnimId() {
        return "step=@/sequence=@".F( fromStep, actorAnimation.GetSequenceString() );
    }
}

/*
 * Moves and animates the avatar of one billiard player. ApplyActorDestination resolves the
 * destination's animation and stores its event timing and callbacks in fields. It finds or clones
 * the actor's cue and sets an idle pose. It then either starts the move at once, when the actor is
 * within 0.4 units, or walks there with OnPositioningCompleted as the arrival callback.
 * OnPositioningCompleted reads the stored fields to play the move. For action animations, its
 * event calls onBilliardShot with the destination's player action.
 */
using UnityEngine;

using System;

public class BilliardsActor
{
	private Actor actor;
	private Transform billiardTableOriginTransform;
	private BilliardBoss.StartBallAnimationAction onBilliardShot;
    private System.Action<string> onAnimationEnded;
	private System.Action onAnimationEvent;
	private float fEventPct;
	private string animID;
    
	private CallbackAtTime onAnimationEndedCallback;
	public BilliardBoss billiardBoss;
	
	private Transform actorsCue;
	
    public BilliardsActor(Transform billiardTableOriginTransform, GameObject actorGameObject, BilliardBoss.StartBallAnimationAction onBilliardShot, BilliardBoss bBoss)
	{
		this.billiardTableOriginTransform = billiardTableOriginTransform;
		this.actor = Surreal.FindActor(actorGameObject);
		this.onBilliardShot = onBilliardShot;
		this.billiardBoss = bBoss;
	}

	public Actor CurrentActor()
	{
		return this.actor;
	}

	/// <summary>
	/// Receives the animation enum boxed as an int, both from the direct call and as navigation
	/// user data. A bad value is caught and only logged.
	/// </summary>
	private void OnPositioningCompleted(object oUserData)
	{
        try
        {
            SurrealNavAgent.BilliardMoves animation = (SurrealNavAgent.BilliardMoves)((int)(oUserData));
            if (animation != SurrealNavAgent.BilliardMoves.no_billiard)
            {

                // The shot-view camera is used only for non-idle moves when it is the local
                // player's turn and the local player is listed in the game.
                if ((this.billiardBoss != null) && (animation != SurrealNavAgent.BilliardMoves.blrd_idle))
                {
                    if ((this.billiardBoss.IsLocalPlayersTurn()) && this.billiardBoss.GetGameState().IsNicknameInPlayersList(Hotspot.SurrealPlayerName))
                    {
                        this.billiardBoss.cameraController.SwitchToCameraMode(CameraController.CameraMode.shotview, false);
                    }
                }
                this.actor.scriptMovement.MakeBilliardMove(animation, actorsCue, this.onAnimationEnded, this.onAnimationEvent, this.fEventPct, this.animID);
            }
        }
        catch
        {
            Debug.LogWarning("oUserData not good" + oUserData);
        }
	}

	internal void ApplyActorDestination (BilliardActorDestination actorDestination, System.Action<string> onAnimationEnded)
	{ 
		L.i("applying destination anim:@", actorDestination.actorAnimation.Encode());
		Vector3 position = actorDestination.GetWorldPosition(this.billiardTableOriginTransform);
		Vector3 direction = Quaternion.LookRotation(actorDestination.forward).eulerAngles;
		
		string animation = null;
		int? intAnimation = -1;
		
		System.Action onAnimationEvent = null;

        if (this.actor == null)
        {
            L.i("no actor no play!");
            return;
        }
        if (this.actor.scriptMovement == null)
        {
            L.i("no script no play!");
            return;
        }
		// The stored event, id and percentage are reset so a previous destination's shot event
		// cannot fire on this animation.
		this.onAnimationEvent = null;
		animID = string.Empty;
		fEventPct = 0.0f;
        SurrealNavAgent.BilliardMoves? animationEnum = actorDestination.actorAnimation.GetSequence();
        if (animationEnum.HasValue)
        {
            SurrealNavAgent.BilliardMoves animationValue = animationEnum.Value;
            animation = BilliardActorAnimation.GetAnimationName(animationValue);
            fEventPct = 0.0f;
            L.i("We are adding " + animation);
            if (actorDestination.actorAnimation.IsAnActionAnimation())
            {
                intAnimation = BilliardActorAnimation.GetFrameForAnimationEvent(animationValue);
                fEventPct = BilliardActorAnimation.GetPercentForAnimationEvent(animationValue);
                L.i("building delegate for animation event with time " + fEventPct);
                // The player action is read from the destination when the event fires, not when
                // the delegate is built.
                onAnimationEvent = delegate
                {
                    BilliardsPlayerAction playerAction = actorDestination.GetPlayerAction();
                    L.i("in ApplyActorDestination Animation event triggered playerAction: step=@ type=@", playerAction.fromStep, playerAction.shotType);
                    this.onBilliardShot(playerAction);
                };
                this.onAnimationEvent = onAnimationEvent;
                string eventName = "billiardshot";
                L.i("assigning event " + eventName + " for " + fEventPct + " " + this.actor.scriptMovement.SurrealAnimationEvents.Count + " " + (onAnimationEvent == null));
            }
        }
        else
        {
            L.i("we GOT NO SEQUENCE!");
        }
        Vector3 _location = position;
        string _animation = actorDestination.GetAnimId();
        animID = _animation;
		int _speed = 1;
        L.i("GOTO: @, path with ", _animation);
		onAnimationEndedCallback = null;
		this.onAnimationEnded = onAnimationEnded;
        // Stays 0 when the destination has no sequence. Together with 1, that value starts no move
        // when the actor is already in place.
        int _intAnimation = 0;
        if (animationEnum.HasValue)
        {
            _intAnimation = (int)(animationEnum.Value);
        }
        
        string bills = (this.actor.scriptMovement.bIsFemale) ? "billiards_female_props" : "billiards_male_props";
        // The cue object is named after the actor plus a gendered props suffix; an existing one is
        // reused and reset to zero local offset.
        string name = this.actor.scriptMovement.name + "_" + bills;
        UsableObjectHandler handy = this.actor.scriptMovement.UsableObjectInHand(HumanBodyBones.RightHand);
        // An object held in the right hand whose name lacks "billiard" is hidden.
        if (handy != null && !handy.gameObject.name.Contains("billiard"))
        {
            handy.gameObject.SetActive(false);
        }
        GameObject cloneAvail = GameObject.Find(name);
        if (cloneAvail != null)
        {
            actorsCue = cloneAvail.transform;
            actorsCue.localPosition = Vector3.zero;
            actorsCue.localRotation = Quaternion.identity;
        }
        else
        {
            // Otherwise the boss's template is activated and instantiated, renamed, and parented
            // to the actor with zero local position and rotation.
            cloneAvail = billiardBoss.CueClone((actor.scriptMovement.bIsFemale) ? "female" : "male");
            if (cloneAvail != null)
            {
                cloneAvail.SetActive(true);
                Transform cueImport = cloneAvail.transform;
                if (cueImport != null)
                {
                    bool bClone = true;
                    if (bClone)
                    {
                        GameObject gameObjectClone = (GameObject)GameObject.Instantiate(cueImport.gameObject);
                        if (gameObjectClone != null)
                        {
                            gameObjectClone.name = name;
                            actorsCue = gameObjectClone.transform;
                            actorsCue.position = this.actor.scriptMovement.gameObject.transform.position;
                            actorsCue.rotation = this.actor.scriptMovement.gameObject.transform.rotation;
                            actorsCue.parent = this.actor.scriptMovement.gameObject.transform;
                            actorsCue.localPosition = Vector3.zero;
                            actorsCue.localRotation = Quaternion.identity;
                        }
                    }
                }
            }
            
        }
 
		// The idle pose with the cue is applied before either branch below.
		this.actor.scriptMovement.MakeBilliardMove(SurrealNavAgent.BilliardMoves.blrd_idle, actorsCue);

		// Within 0.4 units the move starts immediately; farther away the actor walks first, and
		// _intAnimation returns as user data on arrival.
		if (Vector3.Distance(this.actor.scriptMovement.transform.position, _location) < 0.4f)
		{
            if (_intAnimation != 1 && _intAnimation != 0)
            { 
				this.OnPositioningCompleted(_intAnimation);
            }
        }
		
		else 
		{
			this.actor.scriptMovement.Goto(_location, direction, false, (SurrealNavAgent.ClientArrivalNotification)this.OnPositioningCompleted, _intAnimation);
		}
	}

   	/// <summary>
   	/// Runs a pending end callback once it is due, then clears it so it fires only once.
   	/// </summary>
   	public void OnUpdate()
	{
		if (this.onAnimationEndedCallback != null && this.onAnimationEndedCallback.IsReady())
		{
			this.onAnimationEndedCallback.Execute();
			this.onAnimationEndedCallback = null;
		}
	}

    private void DebugDrawPath(Vector3[] path)
	{
		for (int i=1; i<path.Length; i++)
		{
			this.DrawLine(path[i-1], path[i]);
		}
	}

	private void DrawLine (Vector3 from, Vector3 to)
	{
		// Both ends are drawn at height 2.0, and each line stays visible for 5 seconds.
		from.y = 2.0f;
		to.y = 2.0f;

		Debug.DrawLine(from, to, Color.yellow, 5.0f);
	}

	internal float GetAnimationLength(SurrealNavAgent.BilliardMoves sequence)
	{
		string actorSequenceName = BilliardActorAnimation.GetAnimationName(sequence);
		
		// Reads the clip length from the actor's legacy Animation component, looked up by the
		// sequence's animation name.
		return this.actor.go.GetComponent<Animation>()[actorSequenceName].length;
	}


}

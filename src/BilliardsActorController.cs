/*
 * Drives one billiards avatar through destinations that arrive per game step. Each destination is
 * queued under its fromStep and handed at once to BilliardsActor, with OnAnimationFinished as its
 * completion callback and a ten-second timeout that OnUpdate checks. A destination ends when the
 * actor reports its shot through OnBilliardShot, when its animation id finishes, or when the
 * timeout forces both. Shots are forwarded to onBilliardShot subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BilliardsActorController
{
		public delegate void OnAnimation(BilliardsPlayerAction playerAction);

		private BilliardsActor actor;

		// speculative buffered animations to run
		private Dictionary<int, LinkedList<BilliardActorDestination>> turnDestinationsBuffer;
		private BilliardActorDestination currentDestination;

		/// <summary>
		/// Read for the current step, which is logged when an animation finishes and, in the older
		/// handler, selects the next queue.
		/// </summary>
		private Func<BilliardGameState> getCurrentGameState;

		/// <summary>
		/// Time.time deadline for the current destination; null means no timeout is armed.
		/// </summary>
		private float? abortAvatarPathWalkTimeoutTime;
		public BilliardBoss billiardBoss;

		public BilliardsActorController(Transform billiardTableOriginTransform, GameObject actorGameObject, Func<BilliardGameState> getCurrentGameState, BilliardBoss bBoss)
		{
				// The actor calls OnBilliardShot when its animation reaches the shot, and that is
				// how shots reach onBilliardShot.
				actor = new BilliardsActor(billiardTableOriginTransform, actorGameObject, OnBilliardShot, bBoss);
				turnDestinationsBuffer = new Dictionary<int, LinkedList<BilliardActorDestination>>();
				this.getCurrentGameState = getCurrentGameState;
				this.billiardBoss = bBoss;
		}

		public event BilliardBoss.StartBallAnimationAction onBilliardShot;


		public BilliardsActor CurrentActor()
		{
				return actor;
		}

		/// <summary>
		/// Clearing the timeout and the current destination here stops MaybeAbortAvatarPathWalk
		/// from raising the same shot a second time.
		/// </summary>
		public void OnBilliardShot(BilliardsPlayerAction playerAction)
		{
				L.i("ActorController.OnBilliardShot playerAction.fromStep={0}", playerAction.fromStep);
				if (onBilliardShot != null) { onBilliardShot.Invoke(playerAction); }
				abortAvatarPathWalkTimeoutTime = null;
				currentDestination = null;
		}

		internal void OnUpdate()
		{
				MaybeAbortAvatarPathWalk();
				actor.OnUpdate();
		}

		/// <summary>
		/// If a destination is still current ten seconds after it started, the shot it carries is
		/// raised directly when it is an action animation. The destination is then finished as if
		/// its animation had ended, so a walk that never completes still yields its shot and frees
		/// the avatar.
		/// </summary>
		private void MaybeAbortAvatarPathWalk()
		{
				if (abortAvatarPathWalkTimeoutTime != null && currentDestination != null)
				{
						if (abortAvatarPathWalkTimeoutTime.HasValue && abortAvatarPathWalkTimeoutTime.Value < Time.time)
						{
								if (currentDestination.actorAnimation.IsAnActionAnimation())
								{
										var playerAction = currentDestination.GetPlayerAction();
										L.i("In MaybeAbortAvatarPathWalk Animation event triggered playerAction: step=@ type=@", playerAction.fromStep, playerAction.shotType);
										onBilliardShot.Invoke(playerAction);
								}

								OnAnimationFinished(currentDestination.GetAnimId());
						}
				}
		}

		public void AddActorDestination(BilliardActorDestination actorDestination, int currentStep)
		{
				L.i("Adding actor destination: animation=@, fromStep=@, sequence=@ and currentstep=@", actorDestination.actorAnimation, actorDestination.fromStep, actorDestination.actorAnimation.GetSequenceString(), currentStep);

				// A trailing destination with no animation is replaced by the new one rather than
				// kept ahead of it.
				var queue = this.GetOrAddQueueForDestinations(actorDestination.fromStep);
				var last = queue.Last;
				if (last != null)
				{
						if (!last.Value.HasAnAnimation())
						{
								queue.RemoveLast();
						}
				}

				queue.AddLast(actorDestination);

				// The new destination is applied to the actor straight away; it becomes the current
				// destination, with the walk timeout.
				MaybePlayNextDestination(actorDestination);
		}

		/// <summary>
		/// Only an id equal to the current destination's id clears it. A null current destination
		/// or a different id is logged and ignored, so a late callback from a replaced destination
		/// cannot clear the newer one.
		/// </summary>
		public void OnAnimationFinished(string animId)
		{
				var state = getCurrentGameState.Invoke();
				int currentStep = state.step;

				L.i("OnAnimationFinished >>> animId=@, current gamestate is step=@", animId, currentStep);
				if (currentDestination == null)
				{
						L.i("for some reason this.currentdestionation was null");
				}
				else if (currentDestination.GetAnimId() != animId)
				{
						L.i("for some reason animID=@ was unexpected to current animid=@", animId, currentDestination.GetAnimId());
				}

				if (currentDestination != null && currentDestination.GetAnimId() == animId)
				{
						currentDestination = null;
						abortAvatarPathWalkTimeoutTime = null;
				}
		}

		/// <summary>
		/// Same as OnAnimationFinished, but after clearing the matching destination it starts the
		/// next queued destination for the game state's current step.
		/// </summary>
		public void OldOnAnimationFinished(string animId)
		{
				var state = getCurrentGameState.Invoke();
				int currentStep = state.step;

				L.i("OnAnimationFinished >>> animId=@, current gamestate is step=@", animId, currentStep);
				if (currentDestination == null)
				{
						L.i("for some reason this.currentdestionation was null");
				}
				else if (currentDestination.GetAnimId() != animId)
				{
						L.i("for some reason animID=@ was unexpected to current animid=@", animId, currentDestination.GetAnimId());
				}

				if (currentDestination != null && currentDestination.GetAnimId() == animId)
				{
						currentDestination = null;
						abortAvatarPathWalkTimeoutTime = null;

						MaybePlayNextDestination(currentStep);
				}
		}

		private bool CurrentDestinationMustFinishFirst()
		{
				return currentDestination != null && currentDestination.MustFinish();
		}

		/// <summary>
		/// Creates and stores an empty queue the first time a step is used.
		/// </summary>
		private LinkedList<BilliardActorDestination> GetOrAddQueueForDestinations(int fromStep)
		{
				LinkedList<BilliardActorDestination> queue;
				if (!turnDestinationsBuffer.TryGetValue(fromStep, out queue))
				{
						queue = new LinkedList<BilliardActorDestination>();
						turnDestinationsBuffer[fromStep] = queue;
				}
				return queue;
		}

		/// <summary>
		/// Replaces whatever destination was current without checking MustFinish and rearms the
		/// timeout to ten seconds from now. A destination played this way stays in its step's
		/// queue.
		/// </summary>
		public void MaybePlayNextDestination(BilliardActorDestination actorDestination)
		{
				actor.ApplyActorDestination(actorDestination, OnAnimationFinished);
				abortAvatarPathWalkTimeoutTime = Time.time + 10f;
				currentDestination = actorDestination;
		}

		/// <summary>
		/// Dequeues and plays the first destination for fromStep unless the current one must
		/// finish, and removes a queue this empties. Example: with two destinations queued for step
		/// 4, one call plays the first and keeps one; the next call plays that one and removes key
		/// 4.
		/// </summary>
		public void MaybePlayNextDestination(int fromStep)
		{
				if (!CurrentDestinationMustFinishFirst())
				{
						L.i("MaybePlayNextDestination..  looking for any animations with fromStep=" + fromStep);
						LinkedList<BilliardActorDestination> queue;
						if (turnDestinationsBuffer.TryGetValue(fromStep, out queue))
						{
								if (queue.Count > 0)
								{
										var destination = queue.First.Value;
										queue.RemoveFirst();

										L.i("Destinations found for this step: Sending the avatar there to do..@ count was=@", destination.actorAnimation.Encode(), queue.Count + 1);

										MaybePlayNextDestination(destination);
								}
								else
								{
										L.i("No destinations found for this step");
								}

								if (queue.Count == 0)
								{
										turnDestinationsBuffer.Remove(fromStep);
								}
						}
						else
						{
								L.i("==> None found.");
						}
				}
				else
				{
						var debugString = SuiteExtensions.F("s@, sequence=@", this.currentDestination.fromStep, this.currentDestination.actorAnimation.GetSequenceString());
						L.i("Tried to set new destination, but destination[@] was still running.", debugString);
				}
		}

		public void StartAnyQueuedAnimationsForTheNewTurn(int fromStep)
		{
		}

		public void OldStartAnyQueuedAnimationsForTheNewTurn(int fromStep)
		{
				L.i("StartAnyQueuedAnimationsForTheNewTurn fromStep:" + fromStep);
				MaybePlayNextDestination(fromStep);
		}

}

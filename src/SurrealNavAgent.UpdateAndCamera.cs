using System;
using System.Linq;
using PelriRa;
using PelriRa.Head;
using PelriRa.Bones;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.VR;

public partial class SurrealNavAgent : MonoBehaviour 
{
	private void SendKeysToNetwork( )
	{
		if( menu.IsOpen() )
			return;
		
		bool bHasConsumedTouch = false;
		  
		bool bRoomCheck = Hotspot.bInRoom;
		  
		if ( bIsStar && monoLocationManager != null  && bInitialized && bRoomCheck)
		{
			// A click within two seconds of the last tap marks fLastTouchOnTime, which keeps a
			// ball from launching for the next second.
			if (Input.GetMouseButtonDown(0) && Time.time - fLastTouchTapTime < 2f)
				fLastTouchOnTime = Time.time;

			if( Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2) )
			{
				MakeIdleExpression(SurrealNavAgent.IdleExpressions.yawn); 
			}
			else if( Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1) )
			{
				MakeIdleExpression(SurrealNavAgent.IdleExpressions.hello);
			}
			else if (Input.GetKeyDown(KeyCode.P)) 
			{
				// Takes the head effector name up to its last underscore; with no underscore
				// LastIndexOf gives -1 and Substring throws.
				string sMyName = headFollow.headEffector.name.Substring(0, headFollow.headEffector.name.LastIndexOf("_"));
				StartCoroutine(HotelServices.UpdateCharacterPhoneCallStatus(sMyName,"ready",string.Empty));	
				StartCoroutine( HotelServices.CheckIfPhoneIsRinging( new Hotspot.ServerRequestCompleted( PhoneIsRinging ) ) );
				
			}
			else if (Input.GetKeyDown((KeyCode)MIN_BILLIARDS_GOODEXPRESSIONS)) 
			{
				bLookingForPhone = true;
			}
			else if( Input.GetKeyDown(KeyCode.Joystick1Button0) || bOVRTouchPadTap )
			{

                if (bOVRTouchPadTap )
                {
					// Marks the tap as used so the swipe code below does not also take it as a
					// direction.
					bHasConsumedTouch = true;//so double taps events on oculus doesn't trigger launch balls event

					bOVRTouchPadTap = false;
				}
				 
				if (MonoOrStereoCardboard.UserChoseCardboard() && menu != null && !menu.IsOpen()) 
				{
					float fX = SurrealCameraInfoManager.CardboardCameraRotation().eulerAngles.x;
					// Pitch is in 0–360; above 300 the head is tilted up, and only then is the
					// cardboard walk not started. The second test adds nothing once fX > 300
					// holds.
					bool bCondition1 = (fX > 300f) && !(fX < 200f);

					if (!bCondition1 && !bInVehicle)
						StartCoroutine(StartPseudoCardboardWalk());
				}
					
				bool bIsDoubleTap = false;
				if (!VRSettings.enabled && MonoOrStereoCardboard.UserChoseCardboard())
				{
					float fX = SurrealCameraInfoManager.CardboardCameraRotation().eulerAngles.x;

					// On cardboard without VR a pitch from 0 up to 200 (head level or down) counts
					// as the double-tap gesture instead of timing.
					if (fX >= 0 && fX < 200)
                            bIsDoubleTap = true;
                }
				else //oculus ,doesn't matter cardboard one off or two on, since we use VRSettings.enabled
				{
					// Elsewhere a double tap is two taps closer together than DOUBLETAP_TIME.
					if (Time.time - fLastTouchTapTime < DOUBLETAP_TIME)
						bIsDoubleTap = true;	 
				}
				  
				//if the head is up. and this is the NOT VR mode (i.e. for iPhone)
				if (MonoOrStereoCardboard.iCardboardModeChosen == 0 && menu != null  && Time.time - fLastTouchTapTime < DOUBLETAP_TIME 
					&& bIsDoubleTap && menu.vCurrPage == PelriRa.Menu.MenuPage.Main)
				{
					menu.GoToPage(PelriRa.Menu.MenuPage.Main);
				}
					 
				if (!bIsDoubleTap)
				{//the time compariison is inorder to ignore this when player is tapping to remove the menu from the wall
                    // A ball launches only if a second has passed since the last launch, the last
                    // touch-on and the menu closing, so taps that close the menu do not also
                    // throw.
                    if (Time.time - fLastBallLaunched > 1f && !menu.IsOpen() && Time.time - fLastTouchOnTime > 1f && Time.time - menu.fTimeMenuClosed > 1f)
                    {
                        // Only no touch or one touch with a cardboard mode chosen can launch;
                        // multi-touch is ignored.
                        if (Input.touchCount == 0 || (Input.touchCount == 1 && MonoOrStereoCardboard.iCardboardModeChosen > -1))//so we dont launch ball when you press back or close meny button on feebjack page maybe outside this if statemnt that uses fLastTouchTapTime .5f as well
                        {
                            fLastBallLaunched = Time.time;
                            StartCoroutine(LaunchBallIfNoDoubleClick());
                        }
                    }
				}

				// Stamped after the double-tap test so that test compares with the previous tap,
				// not this one.
				fLastTouchTapTime = Time.time;
			}
		}
		

		if ( bIsStar  && monoLocationManager != null  && bInitialized && bInVehicle == false && bRoomCheck)
		{

			bool bCollided = false;

			//forward
			float fV = Mathf.Clamp(Input.GetAxis("Vertical"),-1f,1f);

			if ((int)menu.vCurrPage == (int)PelriRa.Menu.MenuPage.Main)
			{
				if (Input.GetMouseButton(0))
				{
					//left
					string sAxis = "Mouse X";

					if (MonoOrStereoCardboard.iCardboardModeChosen == 0)
						sAxis = "Mouse Y";



					float fAxis = Mathf.Clamp(Input.GetAxis(sAxis), -1f, 1f);

					if ((Mathf.Abs(fAxis) > .2f) && !bHasConsumedTouch)
					{
						// The swipe direction is kept until the button is released, so holding
						// still after a swipe keeps walking the same way.
						lastSwipeDirection = Mathf.Sign(fAxis);
					}

					bHasConsumedTouch = false;	


					// A positive swipe moves backward; in cardboard mode 0 the axis is Mouse Y and
					// the sign is flipped back.
					fV = -lastSwipeDirection;

					
					if (MonoOrStereoCardboard.iCardboardModeChosen == 0)
						fV *= -1;
				}

				if (Input.GetMouseButtonUp(0))//space up
				{
					lastSwipeDirection = 0f;
				}
			}


			//currently this never happens on pc. but for cardboard its being forced to ignore input flow joystick for rest
			if (SurrealCameraInfoManager.InCardboardMode && MonoOrStereoCardboard.UserChoseCardboard())
			{
				// In cardboard mode the trigger's pseudo-walk value overrides every input above.
				fV = PseudoWalkFromCardboardTrigger;
			}
			
			if (fV != 0)//we asking for a move forward
			{
				// Sign forces fV to exactly -1, 0 or 1; a fractional value lets the capsule graze
				// the navmesh edge and stick.
				fV = Mathf.Sign(fV);//saftey check. dont want 0.5's for fV cause then we get cap getting edge of navmesh sligtly and causing stuck forever
				// Probes DOUBLETAP_TIME units ahead (or behind when fV is -1) at root height; if
				// no navmesh path reaches that point the step is cancelled.
				Vector3 vTestPosition = transform.position + transform.forward * DOUBLETAP_TIME * fV;//transform.forward fails here because its the armature .. tested.
				vTestPosition.y = animator.rootPosition.y;

				NavMeshPath path = new NavMeshPath();

				bool pathNotFound = !NavMesh.CalculatePath(animator.rootPosition, vTestPosition, -1, path);

				if (pathNotFound)
				{
					fV = 0;
					bCollided = true;

					iCatchNavMeshStuck++;
				}

				//make sure iCatchNavMeshStuck isnt doing 1 per frame
				NavMeshHit out_hit_slam;

				// iCatchNavMeshStuck counts blocked probes and is only reset by the snap, so the
				// snap needs more than two of them and a navmesh point within 0.5 units of the
				// root.
				if (bCollided && iCatchNavMeshStuck > 2 && NavMesh.SamplePosition(animator.rootPosition, out out_hit_slam, .5f, 1))
                {
                    Debug.LogWarning("Got stuck trying to walk on navmesh at " + System.DateTime.Now );

                    if (agent != null)
                        agent.Warp(out_hit_slam.position);

                    // Agent and transform are moved together so the agent does not pull the avatar
                    // back to its old spot.
                    transform.position = out_hit_slam.position;

                    iCatchNavMeshStuck = 0;
                }
			}


			float fH = Mathf.Clamp(Input.GetAxis("Horizontal"),-1f,1f);
			
			//left-right, strafing
			//WASD because the ForwardBack axis doesnt support negative inputs , I couldnt get it to serve 0 through 1. only -1 and 1 for some reason.
			float fFB = -1f * Mathf.Clamp(Input.GetAxis("ForwardBack"),-1f,1f);
			// Rounds the stick to -1, 0 or 1, so RightX below is multiplied by 0 whenever the
			// stick is near the middle.
			fFB = (float)System.Math.Round(fFB,0);
			
			float fRX = Input.GetAxis("RightX") * Mathf.Sign(fFB);


			#region joystick override
			//joystick override
			if (Surreal.useJoystick)
			{
				// With a joystick its axes replace keyboard, swipe and cardboard input, and the
				// forward probe is repeated without the stuck counter.
				fV = fFB;
				fH = fRX;
				
				if (fV != 0)
				{
					fV = Mathf.Sign(fV);
					Vector3 vTestPosition = transform.position + transform.forward * DOUBLETAP_TIME * fV;//forward fails here because its the armature .. tested.
                    vTestPosition.y = animator.rootPosition.y;


					NavMeshPath path = new NavMeshPath();
					bool pathNotFound = !NavMesh.CalculatePath(animator.rootPosition, vTestPosition, -1, path);
					if (pathNotFound)
					{
						fV = 0;
					}
				}
			}
			#endregion
			
			bool bRun = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.Joystick1Button8);

			
            // Any press, hold or release of W, S or the two keys cast from
            // MIN_BILLIARDS_GOODEXPRESSIONS and MAX_BILLIARDS_BADEXPRESSIONS counts, so the whole
            // keystroke from down to up is caught, not just the held frames.
            bool bKeysOn = Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown((KeyCode)MAX_BILLIARDS_BADEXPRESSIONS) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown((KeyCode)MIN_BILLIARDS_GOODEXPRESSIONS) || Input.GetKey(KeyCode.W) || Input.GetKey((KeyCode)MAX_BILLIARDS_BADEXPRESSIONS) || Input.GetKey(KeyCode.S) || Input.GetKey((KeyCode)MIN_BILLIARDS_GOODEXPRESSIONS) || Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp((KeyCode)MAX_BILLIARDS_BADEXPRESSIONS) || Input.GetKeyUp(KeyCode.S) || Input.GetKeyUp((KeyCode)MIN_BILLIARDS_GOODEXPRESSIONS);

			//if is running and we are NOT yet running , or if we are walking and we're NOT walking YET
			bool bAnimatorGoingtoSwitchStates = 
				( (bRun == true && animator.GetFloat("Speed") < MAX_RUN_SPEED) || 
				 (bRun == false &&  animator.GetFloat("Speed") > MaxAgentWalkSpeed) );

			bool bIsSitting = animator.GetBool("sit");
			
			// A seated avatar may not walk backward; forward is still passed on.
			if (fV < 0 && bIsSitting)
				fV = 0;
			
			// Without a headset rig these keys freeze movement and stamp fLastWASDKeyHit; the
			// check below keeps input blocked for one second after the last such key.
			if (bKeysOn && monoLocationManager.GoOvrPlayer == null)
			{
				fV = 0;
				fH = 0;
				fLastWASDKeyHit = Time.time;
				return;	//we try to add this fix when we figured we shouldn't be moving at all
			}
						
			// Returning here skips the SetWASD RPC and the obstacle re-enable, so no movement is
			// sent to other players during this second.
			if (Time.time - fLastWASDKeyHit < 1f)
			{
				fV = 0;
				fH = 0;
				return;	//we try to add this fix when we figured we shouldn't be moving at all
			}
			
			float fY = 0;//no up and down, so it stays 0
			
			// The RPC is only sent when the wanted axes differ from what the animator already
			// holds, or walk/run is about to flip, so a steady input does not flood the network
			// every frame.
			if ( fV != animator.GetFloat("WASDY")  || fH != animator.GetFloat("WASDX")
				|| bAnimatorGoingtoSwitchStates)
			{
				// The avatar's own obstacle is switched off while it moves so it does not carve
				// the navmesh under itself; it is switched back on only once locomotion is
				// complete.
				if (myObstacle != null)
				{
					myObstacle.enabled = false;	
				}
				
				// Keys 0 and 1 carry the sender's position and euler rotation so receivers get a
				// pose to go with the axes.
				ExitGames.Client.Photon.Hashtable contextValues = new ExitGames.Client.Photon.Hashtable ();
				contextValues[0] = transform.position;
				contextValues[1] = transform.rotation.eulerAngles;
				
				Hotspot.Router.RPC (
					"SetWASD",
					PhotonTargets.All,
					 GetPath(transform), fH, fV, fY, bRun, contextValues);
			}
			else
			{//Reason to add this instead was because I noticed that character was standing there running in place while animations are invisible
				//1. while he was reaching for handle but when he got there he didnt move for first couple secs
				//2 when he jumps on skateboard this too happens
				if (myObstacle != null && myObstacle.enabled == false)
				{
					if( IsLocomotionComplete(animator))
					{
						myObstacle.enabled = true;	
					}
				}
			}
		}
	}


	
	// Update is called once per frame
	void Update ()
	{

		if (menu == null)
			menu = transform.Find("/SceneVRUI").GetComponent<Menu>();

		if( capsie == null && OurCapsuleCollider != null)
			capsie = OurCapsuleCollider.GetComponent<CapsuleCollider>();

		if( monoLocationManager != null && animator != null && locomotion != null)
		{
			//When UI canvas is open, no player input is allowed into the scene
			bool bMenuOn = true;

			if (menu != null)
			{
				bMenuOn = !menu.IsOpen();
			}
			
			if (SurrealCameraInfoManager.InCardboardMode && Input.GetMouseButtonDown(1) )
			{
				SDK_OnTrigger();
			}

			if (bMenuOn)
			{
				SendKeysToNetwork();
			}
		}

		if (bLevelLoading == false && bInitialized && animator != null)
		{
			SetupBooleanStates();
				
			if (agent == null)
			{
				agent = GetComponent<NavMeshAgent>();
			}

			if (agent != null && bInitialized)
			{
				if (!agent.enabled && bIsNavigatable && bIsNavigatingMode)
				{
					agent.enabled = true;
				}
			}
		}
		
		
	}
   
	
	public void RotateCharacter(bool bMoving, Vector3 forward, float maxAngle, Transform fix = null)
	{
		// A limit of 180 or more means the body never turns; 0 or less snaps it to the flat
		// forward direction at once.
		if (maxAngle >= 180)
			return;

		// The fix transform is restored after the body turns so a child, such as the camera
		// parent, keeps its world rotation.
		Quaternion qFixStart = fix != null ? fix.rotation : Quaternion.identity;

		if (maxAngle <= 0)
		{
			transform.rotation = Quaternion.LookRotation(new Vector3(forward.x, 0, forward.z));


			if (fix != null)
				fix.rotation = qFixStart;

			return;
		}




		Vector3 toLocal = transform.InverseTransformDirection(forward);
		// Signed yaw of the target in the body's frame, e.g. forward at local (1,0,1) gives 45°.
		float toAngle = Mathf.Atan2(toLocal.x, toLocal.z) * Mathf.Rad2Deg;

		if ((Mathf.Abs(toAngle) > Mathf.Abs(maxAngle) && bMoving == false) && headFollow.bXOverExtended == false)//60
		{
			// Turns only by the overshoot beyond maxAngle: with a limit of 60, a look at 75° turns
			// 15° and one at -75° turns -15°.
			float fAngleOffset = toAngle - maxAngle;
			if (toAngle < 0)
				fAngleOffset = toAngle + maxAngle;

			transform.rotation = Quaternion.AngleAxis(fAngleOffset, transform.up) * transform.rotation;
		}
		if (fix != null)
			fix.rotation = qFixStart;

	}


	void ProcessFPSCameraLocationAndRotation()
	{
		
		//remove character aviatar stack of references to objects at a given state, for this avi, at this moment in time
		if (animator == null)
			return;

		// Only the local player's own avatar drives the headset camera.
		if (animator.name != Hotspot.SurrealPlayerName)
			return;
		
		if(monoLocationManager == null)
			return;
		
		if (monoLocationManager.GoOvrPlayer == null) //<- this is only a thing in lobby . in gameroom it always exists. 
			return;

		if (!bIsStar)
			return;
		
		if (monoLocationManager.ovrManager == null && !SurrealCameraInfoManager.InCardboardMode)
			return;


		if ( bInitialized == false)
			return;


		float fSpeed = animator.GetFloat("AngularSpeed");
		float fDir = animator.GetFloat("Direction");
		bool bAnimationDegreeNone = Mathf.Approximately(fDir, 0) && Mathf.Approximately(fSpeed, 0);

		bool bRun = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.Joystick1Button8);

		bool bMovement = !IsLocomotionComplete(animator) || !bAnimationDegreeNone;
		
		Transform myCenterEye;
		
		if (!SurrealCameraInfoManager.InCardboardMode )
			myCenterEye = monoLocationManager.GoOvrPlayer.transform.Find("TrackingSpace/CenterEyeAnchor");
		else
			myCenterEye = monoLocationManager.GoOvrPlayer.transform.Find("CardboardMain/Head/Main Camera");

		bool trackerOptions	= false;
		bool isTracking = false;

		string sTrackingSpaceTransformName = "TrackingSpace";

		if (SurrealCameraInfoManager.InCardboardMode)
			sTrackingSpaceTransformName = "CardboardMain";


        if (ourEcho != null)
        {
            ourEcho.position = transform.position;
            ourEcho.rotation = monoLocationManager.GoOvrPlayer.transform.Find(sTrackingSpaceTransformName ).rotation;
        }

        
        
        //first and foremost we want to subscribe to the oculuste provider , the class that persists/centers the origin of tracking space
        //if we can't track a player then don't subscribe to head eye provider (step 2) 
        if (headFollow == null)
			headFollow = GetComponent<HeadFollow>();

		isTracking = TrackerAcquired && bMovement == false;

		if (TrackerAcquired)
			trackerOptions = OVRManager.tracker.isPresent && OVRManager.tracker.isEnabled;
		
		if (trackerOptions == false  &&  bInitialized)
		{	if (bPoseRecentered == false)
			{
				bPoseRecentered = true;	
				
				OVRManager.display.RecenterPose();

				if( SurrealCameraInfoManager.InCardboardMode )
				{
					Cardboard.SDK.Recenter();
				}
			}
		}
		

		// The headset is re-aligned to the avatar while there is no tracker, a follower already
		// exists, or the avatar is moving.
		bool bAssignCentral = trackerOptions == false || headFollow.FollowProvider != null || !bInitialized || bMovement;

		if (bAssignCentral == false && OVRManager.display != null && OVRManager.tracker.isPresent == false)
		{
			bAssignCentral = true;	
		}


		// && binds tighter than ||, so an existing follower or a rig more than 2 units from the
		// body alone is enough to enter this branch.
		if (bAssignCentral == true && isTracking == false && bInitialized == true || headFollow.FollowProvider !=  null
			|| Vector3.Distance(transform.position,  monoLocationManager.GoOvrPlayer.transform.position)  > 2)
		{
			if (bInVehicle && surre != null && surre.SpawnCollider != null)
			{
				transform.position = surre.SpawnCollider.position;
				transform.rotation = surre.SpawnCollider.rotation;

					if (SurrealCameraInfoManager.InCardboardMode == false)
					  monoLocationManager.GoOvrPlayer.transform.Find(sTrackingSpaceTransformName).rotation =  transform.rotation;
			}
			
			//to make sure the headfollower isnt given up if its ever been issued
			if (headFollow.FollowProvider == null && bMovement == false && OVRManager.display != null)
			{
				OVRManager.display.RecenterPose();
				bPoseRecentered = true;
					
				headFollow.Awake();

				gameObject.GetComponent<HandAnimator>().myLeap = true;

				headFollow.FollowProvider = monoLocationManager.GoOvrPlayer.GetComponent<OculusFollowProvider>();

				//if we can just see the oculuscamera then thats the trakcing objec/spce on that oculus object , and we can run the next step
				string sCenterEye = "TrackingSpace/CenterEyeAnchor";

				if (SurrealCameraInfoManager.InCardboardMode)
					sCenterEye = "CardboardMain/Head/Main Camera";

				Transform myOVRTrackSpace = monoLocationManager.GoOvrPlayer.transform.Find(sCenterEye);

				if( myOVRTrackSpace != null)
				{
					handcontrollermanager myHandMan = myCenterEye.gameObject.GetComponentInChildren<handcontrollermanager>();

					if (myHandMan != null && headFollow.headEffector != null)
					{
						// Drops the last five characters of the effector name; a name shorter than
						// five throws.
						string sMyName = headFollow.headEffector.name.Substring(0, headFollow.headEffector.name.Length - 5);

						myHandMan.SleightOfHand(sMyName);
					}
				}

				//oh boy, the headfollow classus like to drop during transition to sub_select safeste to retrack for every new avatar even if alreayd tracked
				headFollow.bFullyInitialized = false;
				headFollow.Awake();
				StartCoroutine(headFollow.Start());
			}

			//standing
			float fEyeHeight = 1.65f;



			if( bSitting)
				fEyeHeight = 1.2f;



			float fCenterEyeX = 2;
			float fHalfVarius = .16f;
			fHalfVarius = .2f;

			float fEyeLevel = 1;

			// DeltaAngle maps pitch into -180..180, e.g. 350° becomes 10 and 10° becomes -10.
			float fCenterEyeX_Deg = Mathf.DeltaAngle(myCenterEye.rotation.eulerAngles.x, 360);//should auto convert for things like -1 and 360, doing math on degrees can be hard to bend around unless you use delat angle
			
			Vector3 vProjectedForwardDegreeX = headFollow.headEffector.transform.forward;
			vProjectedForwardDegreeX = transform.forward;

			if (OVRManager.tracker.isPresent == false || OVRManager.tracker.isPositionTracked == false)
				vProjectedForwardDegreeX = headFollow.headEffector.transform.forward;
			
			//in cardboard
			if (Camera.main != null )
				RotateCharacter(bMovement, Camera.main.transform.forward, 60, Camera.main.transform.parent);


			//what might happen here in 99% of my testing is that I'm just jumping in a newly added avatar
			if (bMovement && bNeedToBeCheckingAviRoot == true)
			{
				if (bHaveMoved == true && bHaveRotated == false)
				{
					// First movement of a newly placed avatar takes the camera's yaw; the x and z
					// passed are quaternion parts, not angles.
					Quaternion qCenter = Camera.main.transform.rotation;
					
					transform.rotation = Quaternion.Euler(
						new Vector3(transform.rotation.x, 
						            qCenter.eulerAngles.y,
						            transform.rotation.z));
				}
				
				//to solve vruf feord issue where fpid avatar is arriving after pundit since there is nothing reechanging the roto on start up
				bHaveMoved = true;
			}

			//auto-rotate geometry
			else if(animator.GetFloat("WASDX") != 0 && Surreal.useJoystick)
			{
                monoLocationManager.GoOvrPlayer.transform.Find(sTrackingSpaceTransformName).rotation =  transform.rotation;
			}

			#region head/eyes control model
				
				Vector3 vRealEye = headFollow.headEffector.transform.Find("RealEye").position;

				Vector3 vDistance = vRealEye - base.transform.position;

				// The rig sits at the RealEye child of the head so the view starts at the avatar's
				// eyes.
				monoLocationManager.GoOvrPlayer.transform.position = vRealEye;

				if (Camera.main != null && headFollow.FollowProvider != null)
					headFollow.FollowProvider.UpdateCenter(Quaternion.Inverse(transform.rotation) * Camera.main.transform.rotation);
			#endregion
		}
		else //if dont have node look based motion and is set
		{
			if (bInVehicle )
			{
                //lofi man taxi vs lobby spawn still facing other way
                transform.position = new Vector3(
                    surre.SpawnCollider.position.x, (float)System.Math.Round(surre.SpawnCollider.position.y,2),
                    surre.SpawnCollider.position.z) + transform.up * .2f;

											
                transform.rotation = surre.SpawnCollider.rotation;
				
	            monoLocationManager.GoOvrPlayer.transform.Find(sTrackingSpaceTransformName).rotation =  transform.rotation;
            }

			//wait until the tracked headset lines up with the avatar before subscribing to it
			if (headFollow.FollowProvider == null && bMovement == false && bAssignCentral == false)
			{
				bool bReadyToFollow = false;

				if (myCenterEye != null)
				{
					float fAngleToCenterEye = Quaternion.Angle(myCenterEye.rotation, monoLocationManager.GoOvrPlayer.transform.rotation);
					float fDistanceToCenterEye = Vector3.Distance(monoLocationManager.GoOvrPlayer.transform.position, myCenterEye.position);

					if (fStartingToLookforOculusTracker == 0)
						fStartingToLookforOculusTracker = Time.time;

					if (TrackerAcquired)
					{
						if (fStartingToTrackOculus == 0)
						{
							fStartingToTrackOculus = Time.time;
							OVRManager.display.RecenterPose();
						}
						else if (Time.time - fStartingToTrackOculus > 5f)
						{
							OVRManager.display.RecenterPose();
						}

						// The match needs the eye within 10° of the rig's rotation when seated or
						// 20° when standing, and within DOUBLETAP_TIME in distance.
						if (fAngleToCenterEye <= (bSitting ? 10f : 20f) && fDistanceToCenterEye <= DOUBLETAP_TIME)
							bReadyToFollow = true;
					}
				}

				if (bReadyToFollow)
				{
					OVRManager.display.RecenterPose();
					bPoseRecentered = true;

					headFollow.Awake();

					gameObject.GetComponent<HandAnimator>().myLeap = true;

					headFollow.FollowProvider = monoLocationManager.GoOvrPlayer.GetComponent<OculusFollowProvider>();

					string sCenterEye = "TrackingSpace/CenterEyeAnchor";

					if (SurrealCameraInfoManager.InCardboardMode)
						sCenterEye = "CardboardMain/Head/Main Camera";

					Transform myOVRTrackSpace = monoLocationManager.GoOvrPlayer.transform.Find(sCenterEye);

					if( myOVRTrackSpace != null)
					{
						handcontrollermanager myHandMan = myCenterEye.gameObject.GetComponentInChildren<handcontrollermanager>();

						if (myHandMan != null && headFollow.headEffector != null)
						{
							string sMyName = headFollow.headEffector.name.Substring(0, headFollow.headEffector.name.Length - 5);

							myHandMan.SleightOfHand(sMyName);
						}
					}

					headFollow.bFullyInitialized = false;
					headFollow.Awake();
					StartCoroutine(headFollow.Start());
				}
			}
		}
		
		//detect if jumping into a playthrough just to snap camera losely back on the center of the woman in the middle of the sidewalk
		//do not force the body to do anything, only the character struct
		if (bNeedToBeCheckingAviRoot == true && agent != null && agent.pathStatus == NavMeshPathStatus.PathComplete)
		{
			NavMeshHit hit = new NavMeshHit();

			if (NavMesh.SamplePosition(animator.rootPosition, out hit, 1f, NavMesh.AllAreas))
			{
				animator.rootPosition = new Vector3(animator.rootPosition.x, hit.position.y, animator.rootPosition.z);
				
				agent.nextPosition = transform.position;
			}
		}

		
	}


	public void ProcessPseudoFPS(Transform myCenterEye)
	{
		if (headFollow == null)
			return;

		if (headFollow.FollowProvider == null)
			return;

		if (bInitialized == false)
			return;


		float fDir = animator.GetFloat("Direction");
		float fSpeed = animator.GetFloat("AngularSpeed");
		bool bAnimationDegreeNone = Mathf.Approximately(fDir, 0) && Mathf.Approximately(fSpeed, 0);

		bool bMovement = (!IsLocomotionComplete(animator) || !bAnimationDegreeNone);

		RotateCharacter(bMovement, myCenterEye.forward, 60, myCenterEye.parent); 


		if (bMovement == true && bNeedToBeCheckingAviRoot == true)
		{
			if (bHaveMoved == true && bHaveRotated == false)
			{
				Quaternion qCenter = myCenterEye.rotation;

				transform.rotation = Quaternion.Euler(
					new Vector3(transform.rotation.x,
								qCenter.eulerAngles.y,
								transform.rotation.z));
			}

			//to solve vruf feord issue where fpid avatar is arriving after pundit since there is nothing reechanging the roto on start up
			bHaveMoved = true;
		}

		headFollow.FollowProvider.UpdateCenter( Quaternion.Inverse(transform.rotation) * myCenterEye.rotation);


		if (bNeedToBeCheckingAviRoot == true && agent != null && agent.pathStatus == NavMeshPathStatus.PathComplete)
		{
			NavMeshHit hit = new NavMeshHit();

			if (NavMesh.SamplePosition(animator.rootPosition, out hit, 1f, NavMesh.AllAreas))
			{
				animator.rootPosition = new Vector3(animator.rootPosition.x, hit.position.y, animator.rootPosition.z);
				agent.nextPosition = transform.position;
			}
		}
	}

	void ProcessRemoteFPSCameraLocationAndRotation()
	{
		
		//remove character aviatar stack of references to objects at a given state, for this avi, at this moment in time
		
		if (animator == null)
			return;

		if(monoLocationManager == null)
			return;
		
		if (bIsStar)
			return;

		bool bMovement = !IsLocomotionComplete(animator) ;

		if (headFollow != null && bInitialized == true && headFollow.FollowProvider == null)
		{
			// Find returns null if no follower exists for this avatar name; nothing is done until
			// it exists.
			UnityEngine.GameObject myremote = GameObject.Find("/SurrealRemoteOculusFollower_"+base.name);
			if (myremote == null)
				return;
			
			Vector3 vCharacterOnRealHeadsetTracker = myremote.transform.position;

			float fEyeHeight = 1.6f;

			//logic to make them a bit shorter when sitting
			if (bSitting )
				fEyeHeight = 1.2f;

			Vector3 vEye_PosInWorld = transform.position +   transform.forward * .16f + transform.up * fEyeHeight;	
			
			float fDistance = Vector3.Distance(vEye_PosInWorld, vCharacterOnRealHeadsetTracker);
			
			// A remote avatar picks up its follower only once the tracked head is within 0.32 of
			// an eye point 0.16 ahead and 1.6 (1.2 seated) above its feet.
			if (fDistance < .32f)
			{
				headFollow.FollowProvider = myremote.GetComponent<OculusFollowProvider>();

				//oh boy, the headfollow classus like to drop during transition to sub_select safeste to retrack for every new avatar even if alreayd tracked
				headFollow.bFullyInitialized = false;
				headFollow.Awake();
				StartCoroutine(headFollow.Start());
			}
		}
	}


	#region animation event methods

	//for idle so we don't look in the audience gaze which is a weird way to idle in game
	public bool IsStanding( )
	{
		AnimatorStateInfo animState = animator.GetCurrentAnimatorStateInfo(0);

		//locomotion complete for idels
		bool bLocomotionComplete = (!agent.pathPending) && (agent.pathStatus == NavMeshPathStatus.PathComplete) && animator.GetBool("adjusting_angle") == false && 
			animState.IsTag("LocomotionComplete") || animState.IsTag("LocomotionComplete.billiards") || animState.IsTag("LocomotionComplete.swim");

		return bLocomotionComplete;
	}

	//specifically for if this taxi is selecting his own chair to fps-ish sit down
	public bool IsColliderGroup(Transform wayPoint)
	{
		if (wayPoint == ColliderTreeTransform)
			return true;

		// Find matches only a direct child by name, so deeper waypoints never match.
		return ColliderTreeTransform.Find(wayPoint.name) == wayPoint ;	
	}
	#endregion
	#region smart events support
	IEnumerator ExpressFaceOverTime(CommonFacialExpressions commonFacialExpression,
		float fStrentgh, 
		float fTime,
		bool bRevert)
	{
		SkinnedMeshRenderer smr = gameObject.transform.FindChild("head").GetComponent<SkinnedMeshRenderer>();
		
		// Blend shape weights run 0 to 100, so a strength of 0.6 targets 60.
		float fMaxRange = 100 * fStrentgh; 


		if ( smr != null)
		{
			for (int i = 0; i < smr.sharedMesh.blendShapeCount; i++)	
			{
				uint iMorphIndex = uint.MaxValue;

				//check if this a valid shap within the emotions we defined 
				if (smr.sharedMesh.GetBlendShapeName(i).Split('.').Length >  1)
				{
					string[] targetNames = smr.sharedMesh.GetBlendShapeName(i).Split('.');

					string strippedTarget = targetNames[1].Replace("_Mesh", string.Empty);
					strippedTarget = strippedTarget.Replace("_mesh", string.Empty);

					string[] targetName = strippedTarget.Split('_');

					int iTargetResides = targetName.Length - 1;

					if (targetName[iTargetResides] == commonFacialExpression.ToString())
					{

						//lerp 
						float fElapsedTime = 0 ;

						float fOriginalWeight = smr.GetBlendShapeWeight(i);
						// Times under 0.1 seconds set the weight at once instead of fading.
						if(fTime < .1f)
						{
							smr.SetBlendShapeWeight(i, fMaxRange);
						}
						else
						{
							while (fElapsedTime <= fTime)
							{
							
								// Lerps from the current weight each frame, so the fade
								// front-loads and may not quite reach the target when time runs
								// out.
								float fWeight = Mathf.Lerp(smr.GetBlendShapeWeight(i), fMaxRange, fElapsedTime / fTime);
								
								smr.SetBlendShapeWeight(i, fWeight);
								
								fElapsedTime += Time.deltaTime;
								yield return 0;

								
							}
						}
						
						if (bRevert)
						{
							// Holds the expression for one second, then fades back to the weight
							// it had before.
							yield return new WaitForSeconds(1f);
							fElapsedTime = 0 ;
							if(fTime < .1f)
							{
								smr.SetBlendShapeWeight(i, 0);
							}
							else
							{
								while (fElapsedTime <= fTime)
								{
									float fWeight = Mathf.Lerp(smr.GetBlendShapeWeight(i), fOriginalWeight, fElapsedTime / fTime);
									
									smr.SetBlendShapeWeight(i, fWeight);
									
									fElapsedTime += Time.deltaTime;
									yield return 0;
								}
							}
						}
					}
				}
			}
		}
	}
	
	public void StrikeAPose(PoseStates poseState)
	{
		if (animator != null)
			animator.SetInteger("pose_control", (int)poseState);
	}

	public void CheckAppearance(AppearanceCheck check)
	{


		if (animator != null && animator.GetInteger("checkappearance") != (int)check)
		{
			if (IsLocomotionComplete(animator))
				animator.SetInteger("checkappearance", (int)check);
		}

	}
	
	public void SittingDown(int iSitOption)
	{
		bSitting = true;
		// Counts every sit event so a repeated one is not lost.
		iActuallySitting++;//so double sitting does not mess up sit ting standing state
	}

	public void IdlePokerMove( )
	{//before it was called IdlePoker
		if (animator != null)
		{
			animator.SetInteger("poker", 1);
		}
	}

	public void DiceMove(int iMove)
	{
		animator.SetInteger("craps", 1);
	}

	public void BlackjackMoveEvent(int iMove)
	{
		animator.SetInteger("blackjack", 99);
	}

	public void RouletteMoveEvent(int iMove)
	{
		animator.SetInteger("roulette", 1);
	}

	public void Standing()
	{
		if (animator != null)
		{	
			//avoid this event firing twice and the sitting animation gettong confused
			if (!animator.GetBool("sit"))
            {
                bSitting = false;
                bIdle = true;
				animator.SetInteger("poses", 0);
			}
		}
	}


	public void FullySwimming()
	{
		animator.SetBool("pool_walk_swim", false);
	}

	public void HoldingPoseEntered(int iPoseState)
	{
		HoldingPoseState = (HoldingPoseStates)iPoseState;
	}

	#endregion

	#region class events support
	public void SitInCarCompleted()
	{
	}
	#endregion
}

/*
 * Runs the logo scene. Start begins loading "vr_character_selection_test2" in the background with
 * activation held back. Update first waits out the Oculus health-and-safety warning, but only when
 * an Oculus display exists and no Cardboard mode was chosen. It then starts the logo sound once
 * the animation is playing and decides when the logo counts as played. KeepLogoOn seconds later it
 * fades out and lets the loaded scene activate. With a position-tracked Oculus on non-Android, it
 * recenters once the camera is within 20° of its parent.
 */
using UnityEngine;
using System.Collections;

public class CheckWhenLogoDone : MonoBehaviour {
    public AudioSource gearSound;
    public Animation myanim;
    public Transform CardboardTransform;
    public Transform OVRTransform;
    /// <summary>
    /// Seconds between the logo counting as played and the fade out.
    /// </summary>
    public float KeepLogoOn = 0.0f;
    private float fTimeGotOculus = 0f;
    /// <summary>
    /// Starts true so the first Update frames handle the warning phase.
    /// </summary>
    private bool bWarningDisplayed = true;
    private bool bLogoPlaying = false;
    private bool bLogoPlayed = false;
    private bool bFaderStarted = false;
    private float TimeLogoPlayed = 0f;
    /// <summary>
    /// Time the warning phase ended. Tracker recentering is tried only within 10 s of this.
    /// </summary>
    private float fAttemptingToPlayLogo = 0f;
    private AsyncOperation async;
    private bool bRecenteredWithTracker = false;

    void Awake()
    {
        gearSound = GetComponent<AudioSource>();
    }
	void Start () {
        Debug.LogWarning("SurrealVR START AT " + System.DateTime.Now);
        if (OVRManager.display != null)
        {
            if (!OVRManager.tracker.isPresent)
            {
                OVRManager.display.RecenterPose();
            }
        }
        if (CardboardDecide.bCardboard)
        {
            Cardboard.SDK.Recenter();
        }
        // The load starts at once, and allowSceneActivation = false holds the switch until
        // LoadCharSelection releases it.
        async = Application.LoadLevelAsync("vr_character_selection_test2");
        if (null == async)
        {
            Debug.LogError("major problem no char selection!!! at " + System.DateTime.Now);
        }
        else
        {
            async.allowSceneActivation = false;
        }
    }
    IEnumerator LoadCharSelection()
    {
        Debug.LogWarning("Launching avi selection at + " + System.DateTime.Now);
        // Waits one frame before allowing activation.
        yield return 0;
        if (async != null)
        {
            async.allowSceneActivation = true;
        }
    }

    IEnumerator PlaySoundWithSlightDelay()
    {
        if (myanim != null)
        {
            // Waits until the animation is playing, then another 0.1 s, before playing the sound.
            while (!(myanim.isPlaying))
            {
                yield return 0;
            }
        }
        yield return new WaitForSeconds(0.1f); 
        gearSound.Play();
    }

    void Update()
    {
        if (bWarningDisplayed)
        {
            if ((OVRManager.display != null) && (MonoOrStereoCardboard.iCardboardModeChosen < 0))
            {
                if (OVRManager.isHSWDisplayed)
                {
                    OVRManager.DismissHSWDisplay();
                }
                else
                {
                    fAttemptingToPlayLogo = Time.time;
                    bWarningDisplayed = false;
                    if (!OVRManager.tracker.isPresent)
                    {
                        OVRManager.display.RecenterPose();
                    }
                }
            }
            else
            {
                fAttemptingToPlayLogo = Time.time;
                bWarningDisplayed = false;
            }
        }
        if (!bWarningDisplayed)
        {
            bool bCheckForOculusTracker = false;
            // Tracker handling applies only off Android and when the user did not choose
            // Cardboard.
            if ((OVRManager.tracker != null)  && (!MonoOrStereoCardboard.UserChoseCardboard()) && (Application.platform != RuntimePlatform.Android))
            {
                bCheckForOculusTracker = true;
                // For example, tracking that appears 3 s in gets a recenter attempt every frame
                // until the camera is within 20° or 10 s have passed.
                if ((!bRecenteredWithTracker) && (OVRManager.tracker.isPositionTracked) && ((Time.time - fAttemptingToPlayLogo) < 10f))
                {
                    RecenterCameraWhenTracked();
                }
            }
            if (myanim != null)
            {
                if (!bLogoPlaying)
                {
                    bLogoPlaying = true;
                    StartCoroutine(PlaySoundWithSlightDelay());
                }
                else if ((TimeLogoPlayed != 0f) && (bLogoPlayed))
                {
                    // The fade and activation fire once, KeepLogoOn seconds after the logo counted
                    // as played.
                    if (((Time.time - TimeLogoPlayed) > KeepLogoOn) && (!bFaderStarted))
                    {
                        bFaderStarted = true;
                        OVRScreenFade ovrfader = GameObject.FindObjectOfType<OVRScreenFade>();
                        if (ovrfader != null)
                        {
                            StartCoroutine(ovrfader.FadeOut());
                        }
                        Debug.LogWarning("Presenting AVATAR LIST AT " + System.DateTime.Now);
                        // Activation is requested only if it has not been allowed yet.
                        if ((async != null) && (!async.allowSceneActivation))
                        {
                            StartCoroutine(LoadCharSelection());
                        }
                    }
                }
                else
                {
                    // Off the tracker path, the logo counts as played when "logo_anim" has stopped
                    // and any of these holds: recentered, Cardboard rig, or no mode chosen. On the
                    // tracker path the animation is not checked. A present tracker, or a completed
                    // recenter, marks it played.
                    if (((!myanim.IsPlaying("logo_anim")) && (!bLogoPlayed)) && ((bRecenteredWithTracker) || CardboardDecide.bCardboard || (MonoOrStereoCardboard.iCardboardModeChosen == -1)))
                    {
                        bLogoPlayed = true;
                        TimeLogoPlayed = Time.time;
                    }
                    else if (bCheckForOculusTracker)
                    {
                        if ((OVRManager.tracker.isPresent) || (bRecenteredWithTracker))
                        {
                            bLogoPlayed = true;
                            TimeLogoPlayed = Time.time;
                        }
                    }
                }
            }
        }
    }

    private void RecenterCameraWhenTracked()
    {
        Transform mycamera = Camera.main.transform;
        if (mycamera != null)
        {
            // Recenters only when the camera is within 20° of its parent's rotation. The distance
            // is only logged.
            float fangle = Quaternion.Angle(mycamera.rotation, mycamera.parent.rotation);
            float fDistance = Vector3.Distance(mycamera.parent.position, mycamera.position);
            Debug.LogWarning("angle is " + fangle + " and distance " + fDistance + " at " + System.DateTime.Now);
            if (fangle < 20f)
            {
                bRecenteredWithTracker = true;
                OVRManager.display.RecenterPose();
            }
        }
    }
}

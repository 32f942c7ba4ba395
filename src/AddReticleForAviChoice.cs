/*
 * Sets up the avatar-selection scene. Awake keeps one camera rig and turns off the other, and
 * Start builds a sphere reticle with one of two selector reticle components, chosen by NewAvatars.
 * DemoCharResults takes a JSON character list and turns off each root-level scene object named in
 * it. It keeps the list in ouravis and then starts ProcessAutoAviPick. In the "crowd_test" level,
 * after one second, that coroutine preselects an avatar from the first Animator it finds, sets the
 * test gender and loads "LogoPlayer".
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;
using System.Collections.Generic;

public class AddReticleForAviChoice : MonoBehaviour {
    /// <summary>
    /// Start adds SurrealNewAviSelectorReticle when this is true and SurrealAviSelectorReticle when
    /// it is false.
    /// </summary>
    public bool NewAvatars = false;
        // Use this for initialization
    void Awake () {
        // If native VR is on or no Cardboard mode was chosen (-1), the OVR rig stays and the
        // Cardboard rig is turned off. Otherwise the OVR rig is turned off and the Cardboard rig
        // is kept.
        if ((UnityEngine.VR.VRSettings.enabled) || (MonoOrStereoCardboard.iCardboardModeChosen == -1))
        {
            GameObject goCardboardMain = GameObject.Find("/VRHolder/CardboardMain");
            if (goCardboardMain != null )
            {
                goCardboardMain.SetActive(false);
            }
        }
        else
        {
            GameObject goCameraMain = GameObject.Find("/VRHolder/OVRCameraRig");
            if (goCameraMain != null)
            {
                goCameraMain.SetActive(false);
            }
            GameObject goCardboardMain = GameObject.Find("/VRHolder/CardboardMain");
            if (goCardboardMain != null)
            {
                // The Cardboard rig stays active either way. Only its stereo VR mode depends on
                // whether the user chose Cardboard.
                goCardboardMain.GetComponent<Cardboard>().VRModeEnabled = MonoOrStereoCardboard.UserChoseCardboard();
            }
        }
	}
    IEnumerator Start () {
        // A primitive sphere comes with a collider and renderer, which the next lines change.
        GameObject goReticle = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        if (goReticle != null)
        {
            goReticle.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
            goReticle.name = "SurrealReticle";
            // The collider is disabled so the reticle sphere is never hit by physics or raycasts
            // itself.
            goReticle.GetComponent<Collider>().enabled = false;
            goReticle.GetComponent<Renderer>().material = (Material)Resources.Load("bundle0/ui/oculus/surreal reticle material");
            if (NewAvatars)
            {
                SurrealNewAviSelectorReticle suReticle = goReticle.AddComponent<SurrealNewAviSelectorReticle>();
            }
            else
            {
                SurrealAviSelectorReticle suReticle = goReticle.AddComponent<SurrealAviSelectorReticle>();
            }
            // Yielding 0 waits one frame before the coroutine ends.
            yield return 0;
        }
	}

    IEnumerator ProcessAutoAviPick()
    {
        yield return new WaitForSeconds(1f);
        // The level name is compared in lower case, so "Crowd_Test" also matches.
        if (Application.loadedLevelName.ToLower() == "crowd_test")
        {
            Animator[] anis = GameObject.FindObjectsOfType<Animator>();
            if (anis != null)
            {
                // The loop breaks after its first pass, so only the first Animator in the returned
                // array is used.
                foreach (Animator ani in anis)
                {
                    Actor.PreselectedVRAvi = ani.name;
                    // A name containing "_female" in any case, such as "Anna_Female", gives
                    // "female". Every other name gives "male".
                    AssetLoaderOptions.TestUserGenderStatic = (Actor.PreselectedVRAvi.ToLower().Contains("_female")) ? "female" : "male";
                    Application.LoadLevel("LogoPlayer");
                    break;
                }
            }
        }
    }

    private void DemoCharResults(string sReturn, string sArgs)
    {
        // An empty result skips everything, including the auto-pick coroutine.
        if (sReturn != string.Empty)
        {
            JsonReader jsr = new JsonReader(sReturn);
            ouravis = jsr.Deserialize<DemoRoomChars>();
            if (ouravis != null)
            {
                foreach (DemoRoomChar drc in ouravis.avis)
                {
                    // The leading "/" limits the lookup to root-level objects with exactly that
                    // name.
                    GameObject goAvi = GameObject.Find("/" + drc.FuseChar);
                    if (goAvi != null)
                    {
                        goAvi.SetActive(false);
                    }
                }
            }
            StartCoroutine(ProcessAutoAviPick());
        }
        
    }

    /// <summary>
    /// This is the JSON shape: an object with an "avis" array whose entries carry FuseChar and
    /// InUse. Only FuseChar is read here.
    /// </summary>
    public class DemoRoomChars
    {
        public List<DemoRoomChar> avis;
        public DemoRoomChars()
        {
        }
    }

    public class DemoRoomChar
    {
        public DemoRoomChar()
        {
        }

        public string FuseChar { get; set; }

        public string InUse { get; set; }
    }

    public DemoRoomChars ouravis;

	// Update is called once per frame
	void Update () {
	}
}

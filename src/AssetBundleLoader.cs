/*
 * Loads asset bundles and scenes on demand, attaches downloaded meshes and animations to avatars
 * and draws the loading screen, sharing nearly all state through static fields.
 * LoadResourceObjectFromBundle names a bundle by a path's first segment, leaves a null placeholder
 * in ourbundles and queues a download; AssignBundleToInternalCache, started from Start, later
 * stores the result there. Scene changes pass through a LoadLevel overload into InternalLoadLevel,
 * which loads from the build, the stream or a downloaded scene bundle while publishing
 * LevelLoadingProgress for the progress bars. Coroutines started from static code mostly run on
 * meme, the persistent instance or a LoadLevel caller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

public class AssetBundleLoader : MonoBehaviour
{
	/// <summary>
	/// Result states handed back with loaded objects and stored in ProcessedBundle.ra. Downloading
	/// is returned only by the call that starts a bundle download. Available means a bundle or
	/// asset has loaded. NotAvailable covers failures, missing assets and requests still waiting in
	/// the queue.
	/// </summary>
	public enum ResourceAvailability
	{
		NotAvailable = 0,
		Downloading = 1,
		Available = 2
	};

	#region public-static

	public const string BundlePath = "http://assets.example:8083/assetbundles/";

	#endregion


	#region public-nonstatic

	/// <summary>
	/// Loading-screen textures used by both progress-bar renderers. Past fills the completed part
	/// of the bar and Future the rest. Black is the bottom strip and White the one-pixel line above
	/// it. Gear is drawn for the two rotating gears, and its width also sets cogSize, the
	/// half-width used to centre each gear on its pivot.
	/// </summary>
	public Texture2D t2dProgressBarPast;
	public Texture2D t2dProgressBarGear;
	public Texture2D t2dProgressBarBlack;
	public Texture2D t2dProgressBarWhite;
	public Texture2D t2dProgressBarFuture;
	/// <summary>
	/// Drawn centred horizontally, with its top edge at mid-screen, over an all-black screen while
	/// bDisplayNetworkError is set.
	/// </summary>
	public Texture2D t2dNetworkConnectionError;
	public AnimationClip FemaleWalk;
	public GameObject goMeme;
	/// <summary>
	/// Replaced in StartupOrchestrator by the configured first level or the avatar's saved last
	/// scene; the result is copied to FirstSceneName.
	/// </summary>
	public string FirstScene = string.Empty;
	/// <summary>
	/// Scene bundle request started by InternalLoadLevel when the level is neither in the build nor
	/// streamable. The LoadLevel overloads taking a name dispose and clear it before a new load,
	/// and the older progress bar reads its progress.
	/// </summary>
	public static WWW WWWCurrentlyDownloadingScene;
	/// <summary>
	/// Transition images keyed by their URL. SetBackgroundImage and SetTextureToURL index it
	/// whenever bundlesAndLoadImagesCollection is non-null, so it has to be assigned by then.
	/// </summary>
	public static Dictionary<string, Texture2D> t2dTransitionBackgrounds;
	/// <summary>
	/// Descriptor of server-side bundles and loading images. BundlesDirectory is keyed by file
	/// name, such as bundle0.unity3d, and supplies the cache version and size for a download.
	/// LoadImages maps keys such as load_greathall to image URLs. While it is null, downloads use
	/// iCurrentCacheVersion and the older progress bar draws nothing.
	/// </summary>
	public static ServerScenesAndBundlesDescriptor bundlesAndLoadImagesCollection;

	/// <summary>
	/// Inspector setting copied into the static bBundlesAreAsync once StartupOrchestrator has the
	/// avatar data; that copy selects which wait AssetLoaderProcessing performs in the assetloader
	/// scene.
	/// </summary>
	public bool BundlesAreAsync;
	#endregion


	public void Awake()
	{
	}

	/// <summary>
	/// Queue entry pairing a bundle name with its running request; Size comes from BundlesDirectory
	/// when the bundle is listed there and is 0 otherwise.
	/// </summary>
	public class BundleBeingDownloaded
	{
		public string bundleName;
		public WWW wwwBundle;
		public int Size;
	}

	/// <summary>
	/// Outcome of one queued download as stored in ourbundles; assetBundle is set only when ra is
	/// Available.
	/// </summary>
	public class ProcessedBundle
	{
		public AssetBundle assetBundle;
		public ResourceAvailability ra;
	}

	/// <summary>
	/// Server record for one bundle file. Version is the number handed to LoadFromCacheOrDownload,
	/// so a bundle is fetched again whenever the listed version is not the one already cached.
	/// </summary>
	public class BundleRecord
	{
		public int Version;
		public int Size;
	}

	public class ServerScenesAndBundlesDescriptor
	{
		public List<string> ShipVideos { get; set; }
		public Dictionary<string, string> LoadImages { get; set; }
		public Dictionary<string, BundleRecord> BundlesDirectory { get; set; }
	}

	#region statics
	public static Transform trVRHolder = null;

	/// <summary>
	/// Hand-off between LoadResourceObjectFromBundle, which enqueues new downloads, and
	/// AssignBundleToInternalCache. The latter takes them one at a time in arrival order and waits
	/// for each to finish before starting the next.
	/// </summary>
	public static Queue<BundleBeingDownloaded> QueuedBundles = new Queue<BundleBeingDownloaded>();
	public static bool bOvrPlayerFromCreation = false;
	public static bool bOvrPlayerReliable = false;
	/// <summary>
	/// Bundle state keyed by bundle name, the first segment of a resource path. A key with a null
	/// value marks a request made but not yet processed. Entries are never removed, so a bundle
	/// that failed stays NotAvailable and is not requested again.
	/// </summary>
	public static Dictionary<string, ProcessedBundle> ourbundles = new Dictionary<string, ProcessedBundle>();
	/// <summary>
	/// Animation bundles keyed by download URL. A null value marks a download that another
	/// AddCharacterSpecificAnimations call has started, and later callers poll it until it is
	/// filled.
	/// </summary>
	public static Dictionary<string, AssetBundle> ouranimationbundles = new Dictionary<string, AssetBundle>();
	/// <summary>
	/// Clip names recorded per animation file, so RemoveCharacterSpecificAnimations can take the
	/// same clips off an Animation component. Names are appended on every load.
	/// </summary>
	public static Dictionary<string, List<string>> AnimationClipNames = new Dictionary<string, List<string>>();

	public static bool bLoadingLevel = false;
	/// <summary>
	/// Scene load held back from activation. SwitchToPendingLevel acts on it only while
	/// allowSceneActivation is false, and InternalLoadLevel clears it at the start of each load.
	/// </summary>
	public static AsyncOperation LoadingLevelAsync = null;
	public static bool bDelayLevelSwitching = false;
	public static string PendingLevelName = string.Empty;
	/// <summary>
	/// Level treated as the startup scene by InternalLoadLevel. Loading it does not reset
	/// LevelLoadingProgress, and its built-in load only lets that value rise. An empty value is
	/// replaced by a default scene name before use.
	/// </summary>
	public static string FirstSceneName = string.Empty;
	/// <summary>
	/// Full-screen image behind the loading bar. SetBackgroundImage sets it after a fresh download,
	/// and it is cleared when the Creation scene loads.
	/// </summary>
	public static Texture2D t2dTransitionBackground = null;
	/// <summary>
	/// Set when a scene bundle download reports an error and reset when the next download starts.
	/// While set, the older progress bar shows the connection error instead of the bar.
	/// </summary>
	public static bool bDisplayNetworkError = false;
	/// <summary>
	/// Guard against overlapping loads through the MonoBehaviour overload of LoadLevel. It is
	/// cleared by SafeDirectorLoader, by OnLevelWasLoaded for Creation, or after a failed scene
	/// download.
	/// </summary>
	public static bool bInLevelLoad = false;

	private static bool bBundlesAreAsync = false;

	/// <summary>
	/// Host for coroutines started from static methods. Start sets it to the persistent loader, and
	/// the MonoBehaviour overload of LoadLevel can replace it with the caller. The name-only
	/// LoadLevel overloads load nothing while it is null.
	/// </summary>
	public static MonoBehaviour meme = null;
	/// <summary>
	/// Scene bundle kept loaded after its scene is opened. The next InternalLoadLevel and
	/// OnApplicationQuit unload it with Unload(false), which frees the bundle data but keeps
	/// objects already created from it.
	/// </summary>
	public static AssetBundle PreviousLoadedLevel = null;
	/// <summary>
	/// Makes LoadResourceObjectFromBundle instantiate the BundleLoader prefab at most once per run.
	/// </summary>
	public static bool bPostStartLoader = false;
	public static AssetBundle oldassets = null;
	/// <summary>
	/// Set when AssignBundleToInternalCache starts. While it is false, a new bundle request may
	/// also spawn a loader object so the queue gets drained.
	/// </summary>
	public static bool bAssignBundleToInternalCacheIsRunning = false;

	/// <summary>
	/// Default cache version, derived from the date at class initialisation. Within a year it rises
	/// by one per day, and each later year adds 366, so two different days never share a value and
	/// the default changes daily.
	/// </summary>
	public static int iCurrentCacheVersion = (DateTime.Now.Year - 2012) * 366 + DateTime.Now.DayOfYear + 4;
	/// <summary>
	/// Progress of the current scene load: 0 to 1 while loading, or -1 after a failed download. The
	/// renderers clamp it to at least 0.
	/// </summary>
	public static float LevelLoadingProgress = 0f;
	/// <summary>
	/// Progress of the bundle download currently being drained from the queue, from 0 to 1.
	/// SmartLevelPercentageCheck also uses it to cap level progress while bundle0 is missing.
	/// </summary>
	public static float BundleLoadingProgress = 0f;
	public static float TotalInitialLoadingProgress = 0f;

	public delegate void CharacterSpecificAnimationStatus(GameObject go, string animationfile, bool bLoaded);

	/// <summary>
	/// Bundles opened from local files by SyncLoad, keyed by file path, together with the time of
	/// last access. AssetBundleCacheManager unloads idle entries and leaves each key with a null
	/// bundle.
	/// </summary>
	public static Dictionary<string, AssetBundleMgr> ourassestime = new Dictionary<string, AssetBundleMgr>();
	public static Dictionary<string, AssetBundle> ourasses = new Dictionary<string, AssetBundle>();
	public static Dictionary<string, UnityEngine.Object> ourcachedassets = new Dictionary<string, UnityEngine.Object>();

	public static bool bCameFromLoader = false;
	/// <summary>
	/// Returned by SyncLoad when the bundle file cannot be opened.
	/// </summary>
	public static UnityEngine.Object oCurrentObject = null;
	#endregion

    /// <summary>
    /// Keeps this object across scene loads and makes it the coroutine host meme. The startup
    /// sequence runs only when Start runs in the assetloader scene, while the queue-draining
    /// coroutine starts in every case.
    /// </summary>
    public void Start()
    {
    	Debug.Log("==========[START()]======================");
		DontDestroyOnLoad(this);
		meme = this;

		if (Application.loadedLevelName == "assetloader")
		{
			StartCoroutine(StartupOrchestrator());
		}
        StartCoroutine(AssignBundleToInternalCache());
    }

    /// <summary>
    /// Startup sequence in a fixed order: trigger and wait for bundle0, wait for the loader
    /// options, wait for the login flag, fetch the avatar data, then choose and load the first
    /// scene. Each wait polls, so any stage that never completes stalls startup there.
    /// </summary>
    IEnumerator StartupOrchestrator()
	{
		ResourceAvailability rsa;
		// Requesting any asset from bundle0 is what queues its download; the returned object is
		// ignored. If that download fails, the entry holds no bundle and the loop below keeps
		// waiting.
		LoadResourceObjectFromBundle ("bundle0/ui/appicons/icon", out rsa);

		while (!IsBundleAvailable ("bundle0")) {
			yield return 0;
		}
		Debug.LogWarning ("Bundle0 available at " + DateTime.Now);

		while (!AssetLoaderOptions.bVariablesLoaded)
		{
			yield return 0;
		}
		Debug.LogWarning ("AssetLoader variables loaded at " + DateTime.Now);

		while(!FBRouter.bLoggedOnToFacebook)
		{
			yield return new WaitForSeconds(1f);
		}
		Debug.LogWarning("Logged on to Facebook at " + DateTime.Now);
		yield return StartCoroutine(HotelServices.GetAvatarJson(null));
        bBundlesAreAsync = BundlesAreAsync;
		this.FirstScene = AssetLoaderOptions.FirstLevelNameStatic;
		// A scene saved under the avatar's name by an earlier successful scene-bundle load wins
		// over the configured first level, unless the options force the configured one.
		if (PlayerPrefs.HasKey (FBRouter.SuggestedAvatarName + ".lastscene") && AssetLoaderOptions.ForceFirstSceneStatic == false)
		{
			this.FirstScene = PlayerPrefs.GetString (FBRouter.SuggestedAvatarName + ".lastscene");
		}
		FirstSceneName = this.FirstScene;
		// An empty choice falls back to the same default scene name that InternalLoadLevel
		// applies.
		if (FirstSceneName == string.Empty)
		{
			FirstSceneName = "elitepool_surreal2_vr";
		}
		// The int 0 cannot convert to bool, so this call binds to the overload with a float delay.
		// That overload fades out, resets the loading flags and loads with no wait; it does not
		// touch bInLevelLoad.
		yield return StartCoroutine(LoadLevel(FirstSceneName, 0));
		bCameFromLoader = true;
		Debug.LogWarning("Startup orchestrator complete, first scene assumed " + FirstSceneName + " at " + DateTime.Now);
		yield break;
	}
	#region Loading-bar

	/// <summary>
	/// Draws the loading screen from LevelLoadingProgress. The background fills all but the bottom
	/// 130 pixels, a black 130-pixel strip fills the rest, and a one-pixel white line sits on the
	/// strip's top edge. GUI calls like these only work when made from OnGUI.
	/// </summary>
	void RenderLevelPreviewProgressBar()
	{
		int ui, up, us, ux, uy, uaa, uab;
		float fbarWidth = Screen.width * .15f;
		// Negative progress, such as the -1 a failed download leaves, is drawn as empty; values
		// are not capped at 1. On a 1000-pixel-wide screen the bar spans x 150 to 850. Progress
		// 0.4 then draws 280 pixels of Past from x 150 and 420 pixels of Future from x 430.
		float progress = Mathf.Max(0f, LevelLoadingProgress);

		float height = t2dProgressBarPast.height;
		// Half the gear width. Subtracting it from a pivot gives the top-left corner that puts a
		// gear texture's centre on that pivot.
		float cogSize = t2dProgressBarGear.width / 2;
		Rect rc;

		// setup rectangle for the image background
		rc = new Rect(0, 0, Screen.width, Screen.height - 130);
		// draw the BG
		GUI.DrawTexture(rc, t2dTransitionBackground);

		// put the rect down to the bottom
		rc.y = rc.height;
		// change the height
		rc.height = 130;
		// change the texture
		GUI.DrawTexture(rc, t2dProgressBarBlack);

		//Draw the accent line above the black bar
		rc.y -= 1;
		rc.height = 1;
		GUI.DrawTexture(rc, t2dProgressBarWhite);

		// define the end points of the progress end texts
		float endPointWidth = (Screen.width - 2 * fbarWidth);

		// setup the rectangle to the past texture and the sizes of the bar
		rc = new Rect(fbarWidth, rc.y - height / 2, endPointWidth * progress, height);
		// draw the past bar
		GUI.DrawTexture(rc, t2dProgressBarPast, ScaleMode.ScaleAndCrop);

		// calculate the progress bar pointer position
		Vector2 pos = new Vector2(rc.x + endPointWidth * progress, rc.y + height / 2);

		// calculate the percentage remaining
		progress = 1.0f - progress;

		// if we need to draw the future bar progress to the end
		if (progress > 0)
		{
			// resetup the rectangle where to draw the bar
			rc.x += rc.width;
			// Future starts where Past ends. At progress 1 the remaining fraction is 0, so nothing
			// is drawn here.
			rc.width = endPointWidth * progress;

			// draw the future
			GUI.DrawTexture(rc, t2dProgressBarFuture, ScaleMode.ScaleAndCrop);
		}

		// setup what is our current matrix that we will be gobbing up with rotations
		Matrix4x4 matrixBackup = GUI.matrix;

		// Moves the point from the bar's progress pointer to the first gear's pivot using fixed
		// pixel offsets, so the gears travel along the bar as progress grows.
		pos.x -= (99 - cogSize);
		pos.y -= 107 - cogSize;

		// RotateAroundPivot changes GUI.matrix, which makes the first gear turn 48 degrees per
		// second of scene time. The matrix is saved above and restored after each gear.
		GUIUtility.RotateAroundPivot((Time.timeSinceLevelLoad * 48.0f) + 22, pos);

		pos.x -= cogSize;
		pos.y -= cogSize;

		// draw the first gear so it ends up on the bar
		Rect gearRect = new Rect(pos.x, pos.y, t2dProgressBarGear.width, t2dProgressBarGear.height);
		GUI.DrawTexture(gearRect, t2dProgressBarGear);

		// reset the GUI so it isn't rotated
		GUI.matrix = matrixBackup;

		// Moves from the first gear's corner to a pivot 70 pixels right of and 86 pixels below the
		// first gear's centre.
		pos.x += 70f + cogSize;
		pos.y += 86f + cogSize;

		// Same rate with the opposite sign, so the second gear turns the other way at the same
		// speed.
		GUIUtility.RotateAroundPivot(-Time.timeSinceLevelLoad * 48.0f, pos);
		pos.x -= cogSize;
		pos.y -= cogSize;
		gearRect.x = pos.x;
		gearRect.y = pos.y;

		// draw the second gear so it ends up on the bar
		GUI.DrawTexture(gearRect, t2dProgressBarGear);

		// Restores the unrotated matrix so any GUI drawn later this frame is not rotated.
		GUI.matrix = matrixBackup;
	}

	/// <summary>
	/// Older loading-screen renderer driven by both bundle and scene progress. It draws nothing
	/// until the server descriptor exists and the FBRouter identity has an id. While
	/// bDisplayNetworkError is set, it shows the connection-error screen instead.
	/// </summary>
	public void OldRenderLevelPreviewProgressBar()
	{
		if (bundlesAndLoadImagesCollection == null)
		{
			return;
		}
		if (FBRouter.FacebokIdentity.id == string.Empty)
		{
			return;
		}
		int BarHeight = 130;
		int ui, up, us, ux, uy, uaa;
		float fbarWidth = Screen.width * .15f;
		float progress = Mathf.Max(0f, BundleLoadingProgress);
		float height = t2dProgressBarPast.height;
		float cogSize = t2dProgressBarGear.width / 2;
		Rect rc;

		// setup rectangle for the image background
		rc = new Rect(0, 0, Screen.width, Screen.height - BarHeight);
		if (bDisplayNetworkError)
		{
			// draw the BG
			rc.y = 0;
			rc.height = Screen.height;
			// change the texture
			GUI.DrawTexture(rc, t2dProgressBarBlack);
			GUI.DrawTexture(new Rect(Screen.width / 2 - t2dNetworkConnectionError.width / 2, Screen.height / 2, t2dNetworkConnectionError.width, t2dNetworkConnectionError.height), t2dNetworkConnectionError);
			return;
		}

		progress = 0;

        string sgender = "load_creation" + FBRouter.FacebokIdentity.gender;

		if ((BundleLoadingProgress < 1f) && (BundleLoadingProgress > 0f))
		{
			progress = BundleLoadingProgress;
        }
		else
		{
			// When bundle progress is exactly 0 or 1, the scene download's progress is copied into
			// LevelLoadingProgress. The local progress chosen in this block is overwritten by the
			// average below.
			if (WWWCurrentlyDownloadingScene != null)
			{
				if (WWWCurrentlyDownloadingScene != null)
				{
					LevelLoadingProgress = WWWCurrentlyDownloadingScene.progress;
				}
				progress = LevelLoadingProgress;
			}
		}

		// Average of the two clamped values, capped at 1. Bundle progress 1 and level progress 0.5
		// draw 0.75, and a failed level load (-1) counts as 0. The result is also published as
		// TotalInitialLoadingProgress.
		progress = Mathf.Min (1f, (Mathf.Max (0f, BundleLoadingProgress) + Mathf.Max (0f, LevelLoadingProgress))/2f);
		TotalInitialLoadingProgress = progress;
        

        rc = new Rect(0, 0, Screen.width, Screen.height - BarHeight);

        GUI.DrawTexture(rc, t2dTransitionBackground);

        // put the rect down to the bottom
        rc.y = rc.height;

        // change the height
        rc.height = BarHeight;

        // change the texture
        GUI.DrawTexture(rc, t2dProgressBarBlack);

        //Draw the accent line above the black bar
        rc.y -= 1;
        rc.height = 1;
        GUI.DrawTexture(rc, t2dProgressBarWhite);

        // define the end points of the progress end texts
        float endPointWidth = (Screen.width - 2 * fbarWidth);

        // setup the rectangle to the past texture and the sizes of the bar
        rc = new Rect(fbarWidth, rc.y - height / 2, endPointWidth * progress, height);
        // draw the past bar
        GUI.DrawTexture(rc, t2dProgressBarPast, ScaleMode.ScaleAndCrop);

        // calculate the progress bar pointer position
        Vector2 pos = new Vector2(rc.x + endPointWidth * progress, rc.y + height / 2);

        // calculate the percentage remaining
        progress = 1.0f - progress;

        // if we need to draw the future bar progress to the end
        if (progress > 0)
        {
            // resetup the rectangle where to draw the bar
            rc.x += rc.width;
            rc.width = endPointWidth * progress;

            // draw the future
            GUI.DrawTexture(rc, t2dProgressBarFuture, ScaleMode.ScaleAndCrop);
        }

		// By this point progress holds the remaining fraction, so the label shows 1 minus the
		// drawn progress.
		GUI.Label (new Rect (0, 0, 100, 50), "ASSETBUNDLELOADER " + progress);

        // setup what is our current matrix that we will be gobbing up with rotations
        Matrix4x4 matrixBackup = GUI.matrix;

        pos.x -= (99 - cogSize);
        pos.y -= 107 - cogSize;

        GUIUtility.RotateAroundPivot((Time.timeSinceLevelLoad * 48.0f) + 22, pos);

        pos.x -= cogSize;
        pos.y -= cogSize;

        // draw the first gear so it ends up on the bar
        Rect gearRect = new Rect(pos.x, pos.y, t2dProgressBarGear.width, t2dProgressBarGear.height);
        GUI.DrawTexture(gearRect, t2dProgressBarGear);

        // reset the GUI so it isn't rotated
        GUI.matrix = matrixBackup;

        pos.x += 70f + cogSize;
        pos.y += 86f + cogSize;

        GUIUtility.RotateAroundPivot(-Time.timeSinceLevelLoad * 48.0f, pos);
        pos.x -= cogSize;
        pos.y -= cogSize;
        gearRect.x = pos.x;
        gearRect.y = pos.y;

        // draw the second gear so it ends up on the bar
        GUI.DrawTexture(gearRect, t2dProgressBarGear);

        GUI.matrix = matrixBackup;
    }
	#endregion

	/// <summary>
	/// Unloads every processed bundle and the last scene bundle with Unload(false), keeping objects
	/// already created from them. Null placeholders for unfinished requests are skipped.
	/// </summary>
	void OnApplicationQuit()
	{
		string sPlayer = Actor.PreselectedVRAvi;
		if (sPlayer == string.Empty)
		{
			sPlayer = Hotspot.SurrealPlayerName;
		}
		Debug.LogWarning("APP QUIT: for " + sPlayer + " at " + DateTime.Now);
		foreach (ProcessedBundle pb in ourbundles.Values)
		{
			if (pb != null)
			{
				if (pb.assetBundle != null)
				{
					pb.assetBundle.Unload(false);
				}
			}
		}

		if (PreviousLoadedLevel != null)
		{
			PreviousLoadedLevel.Unload(false);
		}
	}

	void OnApplicationPause()
	{
		Debug.LogWarning("APP PAUSE for " + Hotspot.SurrealPlayerName + " at " + DateTime.Now);
	}
	/// <summary>
	/// Local bundle folder: the data path with Assets replaced by assetbundles, so /proj/Assets
	/// becomes /proj/assetbundles. Android uses the persistent data path instead. Replace acts on
	/// every occurrence of Assets in the path.
	/// </summary>
	public static string AssetDataPath()
	{
		string sPath = Application.dataPath.Replace("Assets", "assetbundles");

		if (Application.platform == RuntimePlatform.Android)
		{
			sPath = Application.persistentDataPath;
		}

		return sPath;
	}

	/// <summary>
	/// Maps a resource path to a local bundle file and the asset name inside it. Paths starting
	/// with UI/ use the UI bundle and name the asset by the rest of the path, with slashes turned
	/// into dashes. Other paths name the asset by their last segment. Their bundle is the path, cut
	/// just after /Textures or /Cuts when present, with slashes turned into dashes. The platform
	/// prefix and bundle name are lowercased and joined with no separator.
	/// </summary>
	public static string PathGenerator(string sResourceName, string sExt, out string sActualRsName)
	{
		Debug.Log("==========[PathGenerator.. PF=" + Application.platform + "]======================");
		Debug.LogWarning("Attempting to load " + sResourceName);

		string sPath = Application.dataPath.Replace("Assets", "assetbundles");
		Debug.LogWarning("Spath was " + sPath);
		string sPlatform = string.Empty;

		if (Application.platform == RuntimePlatform.Android)
		{
			sPath = Application.persistentDataPath;
		}
		if (Application.platform == RuntimePlatform.OSXEditor)
		{
			sPath = Application.dataPath + "/StreamingAssets";
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			sPath = Application.dataPath + "/Raw";
		}

		if (sResourceName.EndsWith("/Materials"))
		{
			// A trailing /Materials is looked up in the matching /Textures bundle.
			sResourceName = sResourceName.Replace("/Materials", "/Textures");
		}

		Debug.Log("Application.platform=" + Application.platform);

		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				{
					sPlatform = "Android";
				}
				break;
			case RuntimePlatform.IPhonePlayer:
				{
					sPlatform = "iphoneassets-assetresources-";
				}
				break;
			case RuntimePlatform.OSXEditor:
				{
					sPlatform = "iphoneassets-assetresources-";
				}
				break;
			default:
				{
					sPlatform = "standalonewindows64";
				}
				break;
		};

		string sRsName = string.Empty;
		string sBundleName = string.Empty;
		if (sResourceName.StartsWith("UI/"))
		{
			// UI/menu/button yields asset menu-button in bundle UI. On a platform taking the
			// default case, the file is standalonewindows64ui.unity3d in the base folder.
			sRsName = sResourceName.Substring("UI/".Length);
			sRsName = sRsName.Replace("/", "-");
			sBundleName = "UI";
		}
		else
		{
			// A name without a slash gives LastIndexOf -1, so the whole name becomes the asset
			// name. For chars/male/Textures/skin the asset is skin and the bundle is
			// chars-male-Textures, lowercased in the file name.
			sRsName = sResourceName.Substring(sResourceName.LastIndexOf("/") + 1);
			sBundleName = sResourceName;
			string sFolder = string.Empty;
			if (sResourceName.Contains("/Textures"))
			{
				sFolder = "/Textures";
			}
			else if (sResourceName.Contains("/Cuts"))
			{
				sFolder = "/Cuts";
			}
			if (sFolder != string.Empty)
			{
				sBundleName = sResourceName.Substring(0, sResourceName.IndexOf(sFolder) + sFolder.Length);
			}
			sBundleName = sBundleName.Replace("/", "-");
		}

		if (sResourceName.IndexOf("Atlas") >= 0)
		{
			Debug.LogWarning("trying to get Atlas " + sResourceName + " with " + sRsName + " and bundle " + sBundleName);
		}

		string sURL = sPath + "/" + sPlatform.ToLower() + sBundleName.ToLower() + sExt;
		Debug.Log("Assets# sURL=" + sURL);
		sActualRsName = sRsName;
		return sURL;
	}

	/// <summary>
	/// Builds the local path of a scene bundle from the lowercased level name. The folder logic
	/// matches PathGenerator except that web players use a webplayer subfolder. The platform
	/// prefixes have no trailing dash, and web players and the Windows editor use none. In the
	/// Windows editor, data path /proj/Assets and level Pool give /proj/assetbundles/pool.unity3d.
	/// </summary>
	public static string ScenePathGenerator(string LevelName)
	{
		Debug.Log("==========[ScenePathGenerator()]======================");

		string sPath = Application.dataPath.Replace("Assets", "assetbundles");
		string sPlatform = string.Empty;
		Debug.LogWarning("Our application platform is: " + Application.platform);
		if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
		{
			// After the Replace above, the path contains assetbundles whenever the data path
			// contained Assets; in that case only /webplayer is appended.
			if (sPath.Contains("assetbundles") == false)
			{
				sPath += "/assetbundles/webplayer";
			}
			else
			{
				sPath += "/webplayer";
			}
		}
		else
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				sPath = Application.persistentDataPath;
			}
			else
			{
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					sPath = Application.dataPath + "/Raw";
				}
				else
				{
					if (Application.platform == RuntimePlatform.OSXEditor)
					{
						sPath = Application.dataPath + "/StreamingAssets";
					}
				}
			}
		}
		string sExt = ".unity3d";

		Debug.Log("Application.platform=" + Application.platform);

		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				{
					sPlatform = "Android";
				}
				break;
			case RuntimePlatform.IPhonePlayer:
				{
					sPlatform = "iphoneassets-assetresources";
				}
				break;
			case RuntimePlatform.OSXPlayer:
				{
					sPlatform = "iphoneassets-assetresources";
				}
				break;
			case RuntimePlatform.WindowsWebPlayer:
			case RuntimePlatform.OSXWebPlayer:
				{
					sPlatform = "";
				}
				break;
			case RuntimePlatform.WindowsEditor:
				{
					sPlatform = "";
				}
				break;
			default:
				{
					sPlatform = "standalonewindows64";
				}
				break;
		};
        string sLevelName = LevelName;

		string sURL = sPath + "/" + sPlatform.ToLower() + sLevelName.ToLower() + sExt;

		return sURL;
	}

	/// <summary>
	/// Synchronously opens a local bundle file to get one asset. A manager already in ourassestime
	/// is reused and its access time refreshed; otherwise a new one is made. The bundle is unloaded
	/// with Unload(false) right after the asset loads, so the returned object stays usable. Returns
	/// null when the asset is missing and oCurrentObject when the file cannot be opened.
	/// </summary>
	public static Object SyncLoad(string sResourceName)
	{
		Debug.Log("========[ LOADING A RESOURCE]=============");
		Object objret = oCurrentObject;
		Debug.LogWarning(sResourceName + " was requested");

		string sRs = string.Empty;


		string sExt = ".unity3d";
		string sURL = PathGenerator(sResourceName, sExt, out sRs);

		AssetBundleMgr abm = null;

		bool bHasElement = ourassestime.TryGetValue(sURL, out abm);

		if (bHasElement == true && abm != null)
		{
			Debug.LogWarning("got from cache" + sURL);
		}

		if (abm == null)
		{
			abm = new AssetBundleMgr();
		}

		if (abm.assbundle == null)
		{
			Debug.LogWarning("Creating " + sURL + " bundle from file");
			abm.assbundle = AssetBundle.LoadFromFile(sURL);
		}

		abm.timeofaccess = DateTime.Now;

		if (bHasElement == false)
		{
			Debug.LogWarning("adding " + sURL + " to cache");
		}

		if (abm.assbundle == null)
		{
			Debug.LogWarning("COULD NOTcreate bundle for " + sURL);
		}
		else
		{
			objret = abm.assbundle.LoadAsset(sRs);
			if (objret == null)
			{
				Debug.LogWarning("in " + sURL + " DIDNT FIND " + sRs);
			}
			abm.assbundle.Unload(false);
		}

		return objret;
	}

	/// <summary>
	/// True only for a non-null entry holding a bundle. A pending request (null placeholder) and a
	/// failed download (NotAvailable, no bundle) both read as unavailable.
	/// </summary>
	public static bool IsBundleAvailable (string bundleName)
	{
		bool bAvailable = false;

		if (ourbundles.ContainsKey (bundleName)) {
			if (ourbundles [bundleName] != null) {
				if (ourbundles [bundleName].assetBundle != null) {
					bAvailable = true;
				}
			}
		}
		return bAvailable;
	}
	/// <summary>
	/// Same lookup as LoadResourceObjectFromBundle with the availability discarded, so callers just
	/// see null while a bundle is pending or missing.
	/// </summary>
	public static Object Load(string ResourceName)
	{
		AssetBundleLoader.ResourceAvailability rsa;
		return LoadResourceObjectFromBundle(ResourceName, out rsa);
	}

	/// <summary>
	/// Runs for the life of its host. Once a second it drains QueuedBundles, waiting on each
	/// request in turn and copying its progress into BundleLoadingProgress. It stores each outcome
	/// in ourbundles under the bundle name, replacing the null placeholder. Entries with no name or
	/// no request are dropped and leave their placeholder untouched.
	/// </summary>
	public static IEnumerator AssignBundleToInternalCache()
	{
		Debug.LogWarning("Starting bundle cache manager in scene " + Application.loadedLevelName + " at " + DateTime.Now);
		bAssignBundleToInternalCacheIsRunning = true;
		while (true)
		{
			while (QueuedBundles.Count > 0)
			{
				BundleBeingDownloaded bd = QueuedBundles.Dequeue();
				if (bd.bundleName != string.Empty && bd.bundleName != null &&
				    bd.wwwBundle != null) 
				{
					ProcessedBundle pb = new ProcessedBundle ();
					pb.assetBundle = null;
					pb.ra = ResourceAvailability.Downloading;

					// The error is checked first, so a failed request ends the wait even before
					// isDone.
					while (bd.wwwBundle.error == null && !bd.wwwBundle.isDone) {
						BundleLoadingProgress = bd.wwwBundle.progress;
						yield return 0;
					}
					if (bd.wwwBundle.error != null) {
						pb.ra = ResourceAvailability.NotAvailable;
						Debug.LogError ("Error " + bd.wwwBundle.error + " on " + bd.wwwBundle.url);
					} else {
						if (bd.wwwBundle.isDone) {
							if (bd.wwwBundle.assetBundle != null) {
								pb.ra = ResourceAvailability.Available;
								pb.assetBundle = bd.wwwBundle.assetBundle;
								// The bundle reference is taken before the request is disposed; pb
								// holds it from here on.
								bd.wwwBundle.Dispose ();
								int iBundle = -1;
								// For a bundle named bundle3, the text after the bundle prefix
								// parses as 3 and is reported through Surreal.BundleArrived. Names
								// whose remainder is not a number, such as bundleui, report
								// nothing.
								if (pb.assetBundle.name.Length > 0 && Int32.TryParse (pb.assetBundle.name.Substring ("bundle".Length), out iBundle)) {
									Surreal.BundleArrived (iBundle);
								}
							} else {
								pb.ra = ResourceAvailability.NotAvailable;
								bd.wwwBundle.Dispose ();
							}
						}
					}
					// Stored even on failure, so later requests for this bundle find the entry and
					// are not queued again.
					ourbundles[bd.bundleName] = pb;
				}
			}
			yield return new WaitForSeconds(1f);
		}
	}

	//load our asset bundle to get our assets from
	public static Object LoadResourceObjectFromBundle(string ResourceName, out ResourceAvailability availability)
	{
		// Returns an asset from the bundle named by the first path segment, starting that bundle's
		// download on first use. The first call returns null with Downloading, or NotAvailable if
		// the request fails at once. While the placeholder is still null, later calls return null
		// with NotAvailable. Once the bundle is processed, the asset is loaded by its full path,
		// so bundle0/ui/appicons/icon is looked up under that whole name inside bundle0.
		Object oRet = null;
		AssetBundle ourbundle = null;
		ProcessedBundle pb = null;
		availability = ResourceAvailability.NotAvailable;

		if (ResourceName != null)
		{
			string[] asRsNm = ResourceName.Split (new char[] { '/' });

			// A null name, or one starting with a slash, leaves the result null and NotAvailable.
			if (asRsNm [0] != string.Empty) {
				string bundlename = asRsNm [0];
				if (ourbundles.TryGetValue (bundlename, out pb) == false) {
					ourbundles [bundlename] = null;
					availability = ResourceAvailability.Downloading;
					string sURL;
					sURL = Application.dataPath.Replace ("Assets", "assetbundles") + "/";
					// The platform name is lowercased with editor turned into player. The Windows
					// editor therefore reads assetbundles/windowsplayer/bundle0.unity3d beside the
					// project's data folder.
					string sPlatform = Application.platform.ToString ().ToLower ().Replace ("editor", "player");
					sURL += sPlatform + "/" + bundlename;
					sURL += ".unity3d";
					sURL = "file://" + sURL;
					// The directory version is used when the descriptor lists this bundle.
					// Otherwise the daily default applies and the known keys are logged.
					int cacheVersion = iCurrentCacheVersion;
					if (bundlesAndLoadImagesCollection == null) {
						Debug.LogWarning ("Bundle cache names is null! at " + DateTime.Now);
					} else if (bundlesAndLoadImagesCollection.BundlesDirectory == null) {
						Debug.LogWarning ("bundle cache dictionary is null!");
					} else if (bundlesAndLoadImagesCollection.BundlesDirectory.ContainsKey (bundlename + ".unity3d") == false) {
						Debug.LogWarning ("bundle cache dictionary does not contain bundle " + bundlename + " but dictionary does contain:");
						foreach (string sKey in bundlesAndLoadImagesCollection.BundlesDirectory.Keys) {
							Debug.LogWarning ("bundle in dictionary name is " + sKey + " and version # is " + bundlesAndLoadImagesCollection.BundlesDirectory [sKey].Version);
						}
					} else {
						cacheVersion = bundlesAndLoadImagesCollection.BundlesDirectory [bundlename + ".unity3d"].Version;
					}

					Debug.LogWarning ("checking bundle " + bundlename + " for cache version " + cacheVersion);
					if (Caching.IsVersionCached (sURL, cacheVersion)) {
						Debug.LogWarning ("loading bundle " + sURL + " from cache at " + DateTime.Now);
					} else {
						Debug.LogWarning ("loading bundle " + sURL + " from WEB at " + DateTime.Now);
					}

					WWW wwwBundle = WWW.LoadFromCacheOrDownload (sURL, cacheVersion);
					// An immediate error skips the queue, leaving the null placeholder in place.
					if (wwwBundle.error != null) {
						availability = ResourceAvailability.NotAvailable;
					} else {
						BundleBeingDownloaded bd = new BundleBeingDownloaded ();
						bd.bundleName = bundlename;
						bd.wwwBundle = wwwBundle;
						bd.Size = 0;
						if (bundlesAndLoadImagesCollection != null) {
							if (bundlesAndLoadImagesCollection != null) {
								if (bundlesAndLoadImagesCollection.BundlesDirectory != null) {
									if (bundlesAndLoadImagesCollection.BundlesDirectory.ContainsKey (bundlename + ".unity3d")) {
										bd.Size = bundlesAndLoadImagesCollection.BundlesDirectory [bundlename + ".unity3d"].Size;
									}
								}
							}
						}
						// Without a running drain coroutine nothing would process the queue. The
						// BundleLoader prefab is therefore created once from Resources, unless an
						// object named BundleLoader already sits at the scene root.
						if (bAssignBundleToInternalCacheIsRunning == false) {
							GameObject goAssetLoader = GameObject.Find ("/BundleLoader");
							if (goAssetLoader == null) {
								Object BLprefab = Resources.Load ("_Prefabs/BundleLoader");
								if (BLprefab != null) {
									if (bPostStartLoader == false) {
										bPostStartLoader = true;
										Instantiate (BLprefab);
									}
								}
							}
						}
						QueuedBundles.Enqueue (bd);
					}
				}
				// pb stays null on the first call and while the placeholder is unprocessed, so
				// availability keeps the value set above in those cases.
				if (pb != null) {
					availability = pb.ra;
					ourbundle = pb.assetBundle;

					if (ourbundle != null) {
						oRet = ourbundle.LoadAsset (ResourceName);
						if (oRet != null) {
							availability = ResourceAvailability.Available;
						} else {
							Debug.LogWarning ("cant find " + ResourceName + " in bundle " + asRsNm [0]);
							availability = ResourceAvailability.NotAvailable;
						}
					}
				}
			}
		}

		return oRet;
	}

	/// <summary>
	/// Tries Resources first and the bundle system second, and always loads the default from
	/// Resources as well. It returns the loaded object when found and the default otherwise.
	/// Availability reflects only the first two attempts, so a default returned while a bundle is
	/// pending still reports that bundle's state.
	/// </summary>
	public static Object LoadMeshObject (string ResourceName, string DefaultResourceName, string MeshName, out ResourceAvailability availability, out Object oDefaultResource)
	{
		ResourceAvailability rsa = ResourceAvailability.NotAvailable;
		Object LoadedObject;
		LoadedObject = Resources.Load(ResourceName);
		if (LoadedObject == null)
		{
			LoadedObject = LoadResourceObjectFromBundle(ResourceName, out rsa);
		}
		else
		{
			rsa = ResourceAvailability.Available;
		}
		oDefaultResource = Resources.Load(DefaultResourceName);
		availability = rsa;
		Object oRet = (LoadedObject != null ? LoadedObject : oDefaultResource);
		return oRet;
	}

	/// <summary>
	/// Builds a new GameObject with a SkinnedMeshRenderer that shares the subject's materials and
	/// bones but owns a fresh copy of its mesh data. Any exception is logged, and the object built
	/// so far is still returned.
	/// </summary>
	static GameObject CopySkinnedMesh(GameObject subject)
	{
		GameObject objrube = new GameObject();
		try
		{
			SkinnedMeshRenderer smrOld = subject.GetComponent<SkinnedMeshRenderer>();
			SkinnedMeshRenderer smr = objrube.AddComponent<SkinnedMeshRenderer>();

			smr.sharedMaterials = smrOld.sharedMaterials;
			smr.bones = smrOld.bones;

			MeshCollider[] mcsa = objrube.GetComponentsInChildren<MeshCollider>();
			MeshCollider[] mcs = objrube.GetComponentsInChildren<MeshCollider>();

			Mesh ourmesh, ourOldmesh;

			ourmesh = new Mesh();
			ourOldmesh = smrOld.sharedMesh;

			// Vertices are assigned first because Unity checks the lengths of the uv, normal,
			// tangent and color arrays against the vertex count.
			ourmesh.vertices = ourOldmesh.vertices;
			ourmesh.uv2 = ourOldmesh.uv2;
			ourmesh.uv2 = ourOldmesh.uv2;
			ourmesh.uv = ourOldmesh.uv;
			ourmesh.normals = ourOldmesh.normals;
			ourmesh.tangents = ourOldmesh.tangents;
			ourmesh.colors = ourOldmesh.colors;
			// subMeshCount is set before the loop because SetTriangles rejects a submesh index at
			// or beyond it.
			ourmesh.subMeshCount = ourOldmesh.subMeshCount;

			for (int submeshcnt = 0; submeshcnt < ourOldmesh.subMeshCount; submeshcnt++)
			{
				ourmesh.SetTriangles(ourOldmesh.GetTriangles(submeshcnt), submeshcnt);
			}

			ourmesh.boneWeights = ourOldmesh.boneWeights;
			ourmesh.bindposes = ourOldmesh.bindposes;
			// The copy's name gets _copy plus a number from 0 to 99999, drawn from a generator
			// seeded by the clock, so copies of one mesh usually get distinct names.
			System.Random rn = new System.Random((int) DateTime.Now.Ticks); 
			int iRandomNumber = rn.Next(0, 100000);
			ourmesh.name = ourOldmesh.name + "_copy" + iRandomNumber;
			ourmesh.RecalculateBounds();
			smr.sharedMesh = ourmesh;
			for (int iRenew = 0; iRenew < mcs.Length; iRenew++)
			{
				MeshCollider mc = mcs[iRenew];
				if ((mc.sharedMesh = ourOldmesh) == true)
				{
					mcsa[iRenew].sharedMesh = ourmesh;
				}
			}
		}
		catch
		{
			Debug.LogWarning("caught one");
		}
		return objrube;
	}

	/// <summary>
	/// Convenience overload: the default path equals the resource path, no subcategory is given,
	/// and the availability, default and obscuring results are dropped.
	/// </summary>
	public static GameObject AddDownloadableMesh(GameObject goAvatar, string gender, string Category, string MeshName, string ResourcePath, GameObject goParent = null)
	{
		ResourceAvailability rsra = ResourceAvailability.NotAvailable;
		bool bDefaultWasLoaded = false;
		string DefaultResourcePath = ResourcePath;
        bool bObscures = false;
		return AddDownloadableMesh(goAvatar, gender, Category, string.Empty, MeshName, ResourcePath, DefaultResourcePath, out rsra, out bDefaultWasLoaded, out bObscures, goParent) ;
	}

	/// <summary>
	/// Searches the host and its active descendants, in the order GetComponentsInChildren returns
	/// them, for the first chosen transform with a SkinnedMeshRenderer or MeshRenderer. With
	/// bMatchMeshName, a transform is chosen by exact name or by a name starting with MeshName that
	/// contains clone in any case, such as Hat(Clone) for Hat. Otherwise its name must start with
	/// SubCategory and not contain seamless, so an empty SubCategory accepts every such transform.
	/// Returns null when nothing qualifies.
	/// </summary>
	public static GameObject GetRendererFromNestedObject (GameObject goMeshHost, string MeshName, string SubCategory, bool bMatchMeshName)
	{
		GameObject goRenderer = null;
		SkinnedMeshRenderer smr = null;
		if (goMeshHost != null)
		{
			Transform[] trs = goMeshHost.GetComponentsInChildren<Transform>();
			foreach (Transform tr in trs)
			{
				bool bChosen = false;
				if (bMatchMeshName)
				{
					bChosen = (tr.name == MeshName);
					if (bChosen == false) {
						if (tr.name.StartsWith (MeshName) == true && tr.name.ToLower ().Contains ("clone")) {
							bChosen = true;
						}
					}
				}
				else
				{
					bChosen = ((tr.name.StartsWith(SubCategory) == true) && (tr.name.IndexOf("seamless") < 0));
				}

				if (bChosen == true)
				{
					goRenderer = tr.gameObject;
					if (goRenderer != null)
					{
						smr = goRenderer.GetComponent<SkinnedMeshRenderer>();
					}

					// A chosen transform without either renderer is discarded and the search goes
					// on.
					if (smr == null)
					{
						MeshRenderer mr = goRenderer.GetComponent<MeshRenderer>();
						if (mr == null)
						{
							goRenderer = null;
						}
						else
						{
							break;
						}
					}
					else
					{
						break;
					}
				}
			}
		}
		return goRenderer;
	}


	/// <summary>
	/// Loads a mesh prefab, finds its renderer in a temporary instance and attaches a fresh copy of
	/// that renderer object to the avatar. A skinned copy goes under the avatar child named
	/// Category and has its bones rebound by name to the avatar's transforms. A plain mesh goes
	/// under goParent when given, else under that Category child. Missing Category children are
	/// created. Both temporary instances are destroyed before the attached copy, or null, is
	/// returned.
	/// </summary>
	public static GameObject AddDownloadableMesh(GameObject goAvatar, string gender, string Category, string SubCategory, string MeshName, string ResourcePath, string DefaultResourcePath, out ResourceAvailability rsra, out bool bDefaultLoaded, out bool bObscuresOculus, GameObject goParent = null)
	{
		GameObject goRetVal = null;
		SkinnedMeshRenderer smr = null;
        bObscuresOculus = false;
        List<string> lsBones = new List<string>();
		List<Transform> ltrBones = new List<Transform>();
		bDefaultLoaded = false;
		rsra = ResourceAvailability.NotAvailable;

		Object oDefaultResource = null;
		Object objOurMeshRenderer = LoadMeshObject(ResourcePath, DefaultResourcePath, MeshName, out rsra, out oDefaultResource);
		// True only when the object in hand is the default, which happens when neither Resources
		// nor the bundle produced the requested one.
		bDefaultLoaded = (objOurMeshRenderer == oDefaultResource && oDefaultResource != null);
		if (objOurMeshRenderer != null)
		{
			GameObject goSubHolder = (GameObject)Instantiate(objOurMeshRenderer);
			// The requested mesh is matched by name; when the default was loaded, parts are
			// matched by SubCategory instead.
			GameObject goRender = GetRendererFromNestedObject (goSubHolder, MeshName, SubCategory, !bDefaultLoaded);
			GameObject savedgoSubHolder = null;
			if (goRender == null)
			{
				// When the default instance gave no match, a second instance of the default is
				// searched the same way. rsra is reset to NotAvailable here, and only a successful
				// attach below sets Available.
				if (bDefaultLoaded == true)
				{
					Destroy(goSubHolder);
					savedgoSubHolder = (GameObject)Instantiate(oDefaultResource);
					rsra = ResourceAvailability.NotAvailable;
					if (savedgoSubHolder != null)
					{
						goRender = GetRendererFromNestedObject(savedgoSubHolder, MeshName, SubCategory, false);
					}
				}
			}
			if (goRender != null)
			{
				smr = goRender.GetComponent<SkinnedMeshRenderer>();
				if (smr == null)
				{
					MeshRenderer mr = goRender.GetComponent<MeshRenderer>();
					if (mr == null)
					{
						bDefaultLoaded = false;
						oDefaultResource = null;
					}
					else
					{
						rsra = ResourceAvailability.Available;
						// The found part is copied so it survives the temporary holder being
						// destroyed at the end.
						GameObject goA = Instantiate(goRender);
						goA.name = MeshName;
						Transform trNewMroot;
						if (goParent != null)
						{
							trNewMroot = goParent.transform;
							// Reported to the caller through bObscuresOculus when the parent is
							// named face_top_joint in any case and
							// SurrealLocationManager.IsOculusPresent() is true.
							if ((trNewMroot.name.ToLower() == "face_top_joint") && (SurrealLocationManager.IsOculusPresent() == true))
							{
								bObscuresOculus = true;
							}
						}
						else
						{
							trNewMroot = goAvatar.transform.Find(Category);
						}
						if (trNewMroot == null)
						{
							trNewMroot = (new GameObject(Category)).transform;
							trNewMroot.parent = goAvatar.transform;
							trNewMroot.localPosition = new Vector3(0, 0, 0);
							trNewMroot.localRotation = new Quaternion(0, 0, 0, 0);
							trNewMroot.localScale = Vector3.one;
						}

						goA.transform.parent = trNewMroot;
						goA.transform.localPosition = new Vector3(0, 0, 0);
						goA.transform.localRotation = new Quaternion(0, 0, 0, 0);
						goA.transform.localScale = Vector3.one;

						goRetVal = goA;
					}
				}
				else
				{
					rsra = ResourceAvailability.Available;
					// Bone names are read from the source renderer before copying. The copy's
					// bones are replaced below by same-named transforms found anywhere under the
					// avatar.
					foreach (Transform tr in smr.bones)
					{
						lsBones.Add(tr.name);
					}
					GameObject goB = Instantiate(goRender);
					if (goB != null)
					{
						smr = goB.GetComponent<SkinnedMeshRenderer>();
						goB.name = MeshName;
						// updateWhenOffscreen makes the renderer keep updating its skinning and
						// bounds while not visible.
						smr.updateWhenOffscreen = true;
						// goParent is not used for skinned meshes; they always sit under the
						// Category child.
						Transform trNewSkinnedMroot = goAvatar.transform.Find(Category);
						if (trNewSkinnedMroot == null)
						{
							trNewSkinnedMroot = (new GameObject(Category)).transform;
							trNewSkinnedMroot.parent = goAvatar.transform;
							trNewSkinnedMroot.localPosition = new Vector3(0, 0, 0);
							trNewSkinnedMroot.localRotation = new Quaternion(0, 0, 0, 0);
							trNewSkinnedMroot.localScale = Vector3.one;
						}

						goB.transform.parent = trNewSkinnedMroot;
						goB.transform.localPosition = new Vector3(0, 0, 0);
						goB.transform.localRotation = new Quaternion(0, 0, 0, 0);
						goB.transform.localScale = Vector3.one;

						goRetVal = goB;


						Transform[] trExists = goAvatar.GetComponentsInChildren<Transform>();

						foreach (string sBone in lsBones)
						{
							Transform trFound = null;
							foreach (Transform trBone in trExists)
							{
								if (trBone.name == sBone)
								{
									trFound = trBone;
									break;
								}
							}
							ltrBones.Add(trFound);
						}
						// Bones are matched by name against the whole avatar; each name adds
						// exactly one entry, the first match or null when missing.
						smr.bones = ltrBones.ToArray();
					}
				}
			}
			// Destroy takes effect at the end of the frame, after the copies above were made.
			if (goSubHolder != null)
			{
				Destroy(goSubHolder);
			}
			if (savedgoSubHolder != null)
			{
				Destroy(savedgoSubHolder);
			}
		}
		return goRetVal;
	}

	/// <summary>
	/// Every 45 seconds, unloads SyncLoad bundles whose idle time has a Minutes component above
	/// zero. The key stays with a null bundle, so SyncLoad reopens the file on next use. A bundle
	/// idle for 50 seconds is kept; one idle for 90 seconds is unloaded.
	/// </summary>
	public static IEnumerator AssetBundleCacheManager()
	{
		while (true)
		{
			yield return new WaitForSeconds(45f);
			Debug.LogWarning("At " + DateTime.Now + " checking for stale bundles");
			foreach (string sKey in ourassestime.Keys)
			{
				TimeSpan tsp = DateTime.Now - ourassestime[sKey].timeofaccess;
				Debug.LogWarning("At  timespan " + tsp.Seconds + " Checking " + sKey + "time " + ourassestime[sKey].timeofaccess);
				if (ourassestime[sKey].assbundle == null)
				{
					Debug.LogWarning(sKey + " is already null!");
				}
				else
				{
					if(tsp.Minutes > 0)
					{
						ourassestime[sKey].assbundle.Unload(false);
						ourassestime[sKey].assbundle = null;
						Debug.LogWarning("At " + DateTime.Now + " cleaning up " + sKey);
					}
				}
			}
		}
	}

	/// <summary>
	/// Opens the bundle file PathGenerator picks for the path, loads every asset of the given type,
	/// then unloads the bundle while keeping the loaded objects. The asset name PathGenerator
	/// returns is not used, and a file that cannot be opened gives null.
	/// </summary>
	public static UnityEngine.Object[] LoadAll(string sResourceName, System.Type typ)
	{
		UnityEngine.Object[] oRet = null;

		string outstr = string.Empty;
		string sURL = PathGenerator(sResourceName, ".unity3d", out outstr);


		Debug.LogWarning("Loading ALL for " + sResourceName + " and type + " + typ);
		AssetBundle LoadedBundle = AssetBundle.LoadFromFile(sURL);

		if (LoadedBundle != null)
		{
			oRet = LoadedBundle.LoadAllAssets(typ);
			if (oRet != null)
			{
				Debug.LogWarning("got our array of " + typ + " in " + sURL); ;
			}
			LoadedBundle.Unload(false);
		}
		return oRet;
	}

	/// <summary>
	/// Base location of bundle files by platform: a remote folder for web players, the app's
	/// external files folder on Android, the Raw folder inside the data path on iOS, and an
	/// assetbundles folder beside the data folder everywhere else. Each result ends with a slash,
	/// ready for a file name.
	/// </summary>
	public static string AssetbundleBaseURL
	{
		get
		{
			Debug.Log("=========AssetbundleBaseURL===========");
			string sPath = string.Empty;

			if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
			{
				sPath = "http://assets.example/Pitchblack/";
			}
			else
			{
				if (Application.platform == RuntimePlatform.Android)
				{
					sPath = "file:///mnt/sdcard/Android/data/com.Surreal.Character/files/";
				}
				else
				{
					if (Application.platform == RuntimePlatform.IPhonePlayer)
					{
						sPath = "file://" + Application.dataPath + "/Raw/";
					}
					else
					{
						sPath = "file://" + Application.dataPath + "/../assetbundles/";
					}
				}
			}

			Debug.LogWarning("sPath was " + sPath + " and persistent was " + Application.persistentDataPath);
			return sPath;
		}
	}

	/// <summary>
	/// Has only two cases. Web players get the same remote base as AssetbundleBaseURL, and every
	/// other platform gets the Android external files path.
	/// </summary>
	public static string TestAssetbundleBaseURL
	{
		get
		{
			string sPath = string.Empty;

			if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
			{
				sPath = "http://assets.example/Pitchblack/";
			}
			else
			{
				sPath = "file:///mnt/sdcard/Android/data/com.Surreal.Character/files/";
			}
			Debug.LogWarning("sPath was " + sPath + " and persistent was " + Application.persistentDataPath);
			return sPath;
		}
	}

	/// <summary>
	/// Polls Hotspot.bServerTalkInProgress every 0.1 s and warns every 100 polls, about 10 s. After
	/// 1001 polls, about 100 s, it clears the flag itself and returns.
	/// </summary>
	static IEnumerator HotspotReady()
	{
		int iCatch = 0;
		while (Hotspot.bServerTalkInProgress == true)
		{
			iCatch++;
			yield return new WaitForSeconds(.1f);
			if (iCatch % 100 == 0)
			{
				Debug.LogWarning("iterating a bit much waiting for hotspot for:" + Hotspot.sCurrentAPI + " at " + DateTime.Now);
			}
			if (iCatch > 1000)
			{
				Hotspot.bServerTalkInProgress = false;
				break;
			}
		}
	}


	/// <summary>
	/// Does nothing while bundlesAndLoadImagesCollection is null. Otherwise
	/// t2dTransitionBackgrounds must be set, and an uncached URL is downloaded and waited on.
	/// </summary>
	public static IEnumerator SetTextureToURL(Texture textureTV, string sURL)
	{
		if (bundlesAndLoadImagesCollection != null) {
			if (t2dTransitionBackgrounds.ContainsKey (sURL) == false) {
				WWW www = new WWW (sURL);

				// loop around until we got it loaded in
				yield return www;

				if (www.error == null) {
					Debug.LogWarning ("loading background image for " + sURL + " at " + DateTime.Now);
					textureTV = www.textureNonReadable;
				}
			} else {
				textureTV = t2dTransitionBackgrounds [sURL];
			}
		}
	}

	/// <summary>
	/// Picks the loading image for a level and downloads it unless its URL is already in
	/// t2dTransitionBackgrounds. The key is load_ plus the lowercased level name, so Pool reads
	/// load_pool. For creation, the key is load_creation plus the gender, and a non-empty test
	/// gender from the options replaces the identity's. Unknown keys fall back to load_greathall,
	/// and the indexer throws if that key is missing too.
	/// </summary>
	public static IEnumerator SetBackgroundImage(string LevelName, LogoPlayer logoPlayer = null)
	{
		if (bundlesAndLoadImagesCollection != null)
		{
			string sKey = "load_" + LevelName.ToLower();
			if (LevelName.ToLower() == "creation")
			{
				string sGender = FBRouter.FacebokIdentity.gender;
				if (AssetLoaderOptions.TestUserGenderStatic != string.Empty)
				{
					if (AssetLoaderOptions.TestUserGenderStatic != sGender)
					{
						sGender = AssetLoaderOptions.TestUserGenderStatic;
					}
				}
				sKey = "load_creation" + sGender;
			}

			string sURL;
			if (bundlesAndLoadImagesCollection.LoadImages.ContainsKey(sKey))
			{
				sURL = bundlesAndLoadImagesCollection.LoadImages[sKey];
			}
			else
			{
				sURL = bundlesAndLoadImagesCollection.LoadImages["load_greathall"];
			}

			if (t2dTransitionBackgrounds.ContainsKey(sURL) == false)
			{
				WWW www = new WWW(sURL);

				// loop around until we got it loaded in
				yield return www;

				if (www.error == null)
				{
					Debug.LogWarning("loading background image for " + sURL + " at " + DateTime.Now);
					t2dTransitionBackground = www.textureNonReadable;
					// A fresh download sets both background fields. A URL already in the cache
					// sets only Surreal.t2dTransitionBackground, and downloaded images are not
					// added to the cache here.
					Surreal.t2dTransitionBackground = www.textureNonReadable;

					if (logoPlayer != null)
					{
						// The logo player is released only after a successful download, and its
						// object is kept when it is named VRHolder.
						Resources.UnloadUnusedAssets();
						if (logoPlayer.name != "VRHolder")
						{
							GameObject.Destroy(logoPlayer.gameObject);
						}
					}
				}
			}
			else
			{
				Surreal.t2dTransitionBackground = t2dTransitionBackgrounds[sURL];
			}
		}
	}

	/// <summary>
	/// Same bounded poll as HotspotReady, applied to HotelServices.bAvatarRequestComplete. After
	/// 1001 polls of 0.1 s it sets the flag to true itself and returns.
	/// </summary>
	static IEnumerator AvatarJsonReady()
	{
		int iCatch = 0;
		while (HotelServices.bAvatarRequestComplete == false)
		{
			yield return new WaitForSeconds(.1f);
			iCatch++;
			if (iCatch % 100 == 0)
			{
				Debug.LogWarning("iterating a bit much waiting for hotspot");
			}
			if (iCatch > 1000)
			{
				HotelServices.bAvatarRequestComplete = true;
				break;
			}
		}
	}
	//load our level with a world of options
	public static IEnumerator LoadLevel(MonoBehaviour CallingMono, string LevelName)
	{
		// Unloads unused assets and collects garbage before the guard check, so this also happens
		// for calls that are then ignored. A non-null caller becomes meme, so this load and later
		// ones run on its coroutines, which Unity stops if that object is destroyed. The level
		// name is lowercased.
		bLoadingLevel = true;
		bOvrPlayerReliable = false;
		Debug.LogWarning("Prior to resource unload for loading " + LevelName + " at " + DateTime.Now);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		// Re-entrant calls while a load is running are ignored; the flag is cleared after the new
		// scene is set up or the scene download fails.
		if (bInLevelLoad == false)
		{
			// Set before the load starts; the value is cleared only once the next scene is set up
			// or the scene download fails.
			bInLevelLoad = true;
			if (CallingMono != null)
			{
				meme = CallingMono;
			}
			Debug.LogWarning("actually starting coroutine to load " + LevelName + " at " + DateTime.Now);
			yield return meme.StartCoroutine(InternalLoadLevel(CallingMono, LevelName.ToLower()));
		}
		yield break;
	}

	/// <summary>
	/// Loads without fading: records whether activation should wait, cancels any scene download
	/// still running and loads through meme. bInLevelLoad is neither checked nor set here.
	/// </summary>
	public static IEnumerator LoadLevel(string LevelName, bool bDelaySwitch)
	{
		bLoadingLevel = true;
		bOvrPlayerReliable = false;
		bDelayLevelSwitching = bDelaySwitch;
		if (WWWCurrentlyDownloadingScene != null)
		{
			WWWCurrentlyDownloadingScene.Dispose();
		}
		WWWCurrentlyDownloadingScene = null;
		if (AssetBundleLoader.meme != null)
		{
			yield return meme.StartCoroutine(InternalLoadLevel(null, LevelName.ToLower()));
		}
		yield break;
	}

	/// <summary>
	/// Waits for the frame to finish, then starts FadeOut, or FadeIn with the level name, on every
	/// CustomOVRScreenFade whose camera is enabled, running them on Hotspot.hotSunavi. When faders
	/// exist it waits a fixed 5 s. The loop ends after its first pass whenever the search returns
	/// an array.
	/// </summary>
	public static IEnumerator VRFadeInOrOutIfNecessary(string LevelName, bool bFadeOut, SurrealNavAgent.ClientArrivalNotification onFadeIn = null)
	{
		yield return new WaitForEndOfFrame();
		bool bWaitForFaders = true;
		while (bWaitForFaders == true)
		{
			CustomOVRScreenFade[] oscrs = GameObject.FindObjectsOfType<CustomOVRScreenFade>();
			if (oscrs != null)
			{
				if (oscrs.Length > 0)
				{
					foreach (CustomOVRScreenFade osc in oscrs)
					{
						if (osc.gameObject.GetComponent<Camera>().enabled == true)
						{
							if (bFadeOut == true)
							{
								Hotspot.hotSunavi.StartCoroutine(osc.FadeOut(onFadeIn));
							}
							else
							{
								Hotspot.hotSunavi.StartCoroutine(osc.FadeIn(LevelName));
							}
						}
					}
					yield return new WaitForSeconds(5f);
				}
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		yield break;
	}

	/// <summary>
	/// Fades out first, then loads. The level name is published for the faders, and the fade runs
	/// on Hotspot.hotSunavi or on any AssetBundleLoader. Loading flags and any running scene
	/// download are reset, and SurrealLocationManager is told its locations are stale. After fDelay
	/// seconds the level loads through meme; nothing loads when meme is null.
	/// </summary>
	public static IEnumerator LoadLevel(string LevelName, float fDelay = 0f, SurrealNavAgent.ClientArrivalNotification onFadeIn = null)
	{
		CustomOVRScreenFade.NextLevelName = LevelName;
		if (Hotspot.hotSunavi != null)
		{
			yield return Hotspot.hotSunavi.StartCoroutine(VRFadeInOrOutIfNecessary(LevelName, true, onFadeIn));
		}
		else
		{
			AssetBundleLoader asb = GameObject.FindObjectOfType<AssetBundleLoader>();
			if (asb != null)
			{
				yield return asb.StartCoroutine(VRFadeInOrOutIfNecessary(LevelName, true));
			}
		}
		bOvrPlayerReliable = false;
		bDelayLevelSwitching = false;
		if (WWWCurrentlyDownloadingScene != null)
		{
			WWWCurrentlyDownloadingScene.Dispose();
		}
		WWWCurrentlyDownloadingScene = null;

		SurrealLocationManager monoLocationManager = GameObject.FindObjectOfType<SurrealLocationManager>();

		if (monoLocationManager != null)
		{
			monoLocationManager.bLocationsLoaded = false;
		}

		if (AssetBundleLoader.meme != null)
		{
			if (fDelay > 0)
			{
				yield return new WaitForSeconds(fDelay);
			}
			yield return meme.StartCoroutine(InternalLoadLevel(null, LevelName.ToLower()));
		}
		yield break;
	}

	/// <summary>
	/// Returns the level's stream progress from 0 to 1, or -1 when the query throws. While bundle0
	/// is not available, the value is capped by BundleLoadingProgress, so stream progress 1 with
	/// bundle progress 0.3 reads 0.3. A value of -1 is left as it is.
	/// </summary>
	public static float SmartLevelPercentageCheck(string LevelName)
	{
		float fPercentageFound = -1f;


		try
		{
			fPercentageFound = Application.GetStreamProgressForLevel(LevelName);
			Debug.LogWarning("in SmartLevelCheck for " + LevelName + " perfentage was " + fPercentageFound + " at " + DateTime.Now);
		}
		catch
		{
			Debug.LogWarning("caught me a missing level at " + LevelName);
			fPercentageFound = -1f;
		}
		if (IsBundleAvailable ("bundle0") == false) {
			if (fPercentageFound >= 0) {
				fPercentageFound = Mathf.Min (BundleLoadingProgress, fPercentageFound);
			}
		}
		return fPercentageFound;
	}

	/// <summary>
	/// Acts only on a load held with activation disabled. It allows activation and clears the
	/// pending state, so a second call does nothing.
	/// </summary>
	public static void SwitchToPendingLevel()
	{

		if ((LoadingLevelAsync != null) && (LoadingLevelAsync.allowSceneActivation == false))
		{
			Debug.LogWarning("switching to pending level " + PendingLevelName);
			PendingLevelName = string.Empty;
			bDelayLevelSwitching = false;
			LoadingLevelAsync.allowSceneActivation = true;
			LoadingLevelAsync = null;
		}
	}
	/// <summary>
	/// Closes the box whatever button was chosen.
	/// </summary>
	void SceneNotLoadingMenuChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
	{
		Surreal.CloseMessageBox(this.SceneNotLoadingMenuChoice, mbLevel);
	}

	public void TellUserSceneNotComing(string LevelName)
	{
		// Passes the level name as the box key, along with this instance's handler for closing it.
		Surreal.ShowMessageBox(this.SceneNotLoadingMenuChoice,
                   		"This Area is Undergoing Maintenance",
        			"This area of the ship is undergoing maintenance, please come back later",
           			LevelName,
				null,
				MessageBox.MessageBoxType.OK,
				MessageBox.MessageBoxLevel.Important,
				MessageBox.MessageBoxIcon.Attention,
				null,
           			"#736c40"
           			);
	}

	/// <summary>
	/// Does nothing outside the assetloader scene. With async bundles it waits in 0.1 s steps for
	/// LogoPlayer.bPublicAllowSceneSwitch. Otherwise it waits for the avatar request through
	/// AvatarJsonReady, hosted on meme when it exists and run inline otherwise.
	/// </summary>
	static IEnumerator AssetLoaderProcessing()
	{
		if (bBundlesAreAsync == true)
		{
			if (Application.loadedLevelName == "assetloader")
			{
				while (LogoPlayer.bPublicAllowSceneSwitch == false)
				{
					yield return new WaitForSeconds(.1f);
				}
			}
		}
		else
		{
			if (Application.loadedLevelName == "assetloader")
			{
				Debug.LogWarning("saw the other code! at " + DateTime.Now);
				if (meme != null)
				{
					yield return (meme.StartCoroutine(AvatarJsonReady()));
				}
				else
				{
					yield return (AvatarJsonReady());
				}
			}
		}
	}

	/// <summary>
	/// Waits on HotspotReady through meme; with no meme it only logs and returns at once.
	/// </summary>
	static IEnumerator MemePreparer(string LevelName)
	{
		Debug.LogWarning("About to check hotspot for loading" + LevelName + " total level count is " + Application.levelCount + " at " + DateTime.Now);
		if (meme != null)
		{

			yield return meme.StartCoroutine(HotspotReady());
		}

		if (meme == null)
		{
			Debug.LogWarning("MEME was null, loading " + LevelName + DateTime.Now);
		}
	}

	/// <summary>
	/// Fetches a recommended session name for every level except Creation, assetloader and
	/// LogoPlayer. The comparison is case-sensitive, and names from the LoadLevel overloads arrive
	/// lowercased. Without meme it runs on Hotspot.hotSunavi.
	/// </summary>
	static IEnumerator SessionPreparer(string LevelName)
	{
		if (LevelName != "Creation" && LevelName != "assetloader" && LevelName != "LogoPlayer")
		{
			if (meme != null)
			{
				yield return meme.StartCoroutine(HotelServices.GetRecommendedSessionName(LevelName));
			}
			else
			{
				yield return Hotspot.hotSunavi.StartCoroutine(HotelServices.GetRecommendedSessionName(LevelName));
			}
			Debug.LogWarning("got back a recommended session for " + LevelName + " at " + DateTime.Now);
		}
	}

	static WWW SceneBundleURL(string LevelName)
	{
		string sURL = ScenePathGenerator(LevelName);
		if (sURL.StartsWith ("http") == false) {
			sURL = "file://" + sURL;
		}
		int cacheVersion = iCurrentCacheVersion;
		if (bundlesAndLoadImagesCollection != null) {
			if (bundlesAndLoadImagesCollection.BundlesDirectory != null) {
				if (bundlesAndLoadImagesCollection.BundlesDirectory.ContainsKey (LevelName + ".unity3d")) {
					cacheVersion = bundlesAndLoadImagesCollection.BundlesDirectory [LevelName + ".unity3d"].Version;
				}
			}
		}

		Debug.LogWarning ("checking scene bundle " + LevelName + " for cache version " + cacheVersion);
		Debug.LogWarning ("Caching status is SpaceFree:" + Caching.spaceFree + " and SpaceOccupied:" + Caching.spaceOccupied + " and SpaceAvailable:" + Caching.spaceAvailable);
		if (Caching.IsVersionCached (sURL, cacheVersion)) {
			Debug.LogWarning ("loading scene bundle " + sURL + " from cache at " + DateTime.Now);
		} else {
			Debug.LogWarning ("loading scene bundle " + sURL + " from WEB at " + DateTime.Now);
		}

		WWW client = WWW.LoadFromCacheOrDownload (sURL, cacheVersion);

		return client;
	}


	/// <summary>
	/// Runs one scene load. It prepares state, waits for server and avatar data, then loads the
	/// level from the build, from the stream or from a downloaded scene bundle, keeping
	/// LevelLoadingProgress current. Audio is muted unless starting from assetloader and is not
	/// turned back on here. Hotspot.bLoadingLevel and Surreal.bInModalDialog are cleared at the end
	/// on every path.
	/// </summary>
	public static IEnumerator InternalLoadLevel(MonoBehaviour CallingMono, string LevelName)
	{
		Hotspot.bServerTalkInProgress = false;

		Hotspot.bLoadingLevel = true;

		if (Application.loadedLevelName != "assetloader") {
			UnityEngine.AudioListener.volume = 0;
		}

		Resources.UnloadUnusedAssets ();
		System.GC.Collect();

		if (FirstSceneName == string.Empty)
		{
			FirstSceneName = "elitepool_surreal2_vr";
		}
		if (LevelName != FirstSceneName)
		{
			LevelLoadingProgress = 0f;
		}

		float fAsyncLoadLevelProgress = 0f;
		float fStreamingLoadLevelProgress = 0f;
		float fWWWDownloadLevelProgress = 0f;
		float fAveragetimeLoadProgress = 0f;
		float AverageTime = 10;
		float fStartTime = Time.time;
		bool bError = false;

		AsyncOperation async = null;
		LoadingLevelAsync = null;

		if (PreviousLoadedLevel != null)
		{
			PreviousLoadedLevel.Unload(false);
			PreviousLoadedLevel = null;
		}

		// Yielding the enumerators directly runs them inline as part of this coroutine.
		yield return MemePreparer(LevelName);

		yield return AssetLoaderProcessing();

		Debug.LogWarning("In " + Application.loadedLevelName + " going to " + LevelName + " checking right level at " + DateTime.Now);

		// From assetloader, an avatar with no saved data or the NPC creation option sends the
		// player to Creation instead of the requested level.
		if (Application.loadedLevelName == "assetloader")
		{
			if (HotelServices.AvatarJson == string.Empty || AssetLoaderOptions.bCreateNPC == true)
			{
				LevelName = "Creation";
			}
		}

		fAveragetimeLoadProgress = Mathf.Min (1f, (Time.time - fStartTime) / AverageTime);
		Hotspot.SurrealRoomName = LevelName;
		yield return SessionPreparer (LevelName);

		//Check if the level can be loaded
		if (Application.CanStreamedLevelBeLoaded (LevelName)) {
			Debug.LogWarning ("Level " + LevelName + " in build and available, loading " + LevelName + " at " + DateTime.Now);
			async = Application.LoadLevelAsync (LevelName);
		} else if (IsLevelInBuild (LevelName)) {
			// The level is listed in the build but not yet streamed, so poll every 0.1 s until it
			// can load. The wait gives up when stream progress reads 1 after more than five polls
			// without the level becoming loadable, or when it stays 0 for over 10 s.
			int iTryingToStreamCount = 0;
			bool bLevelInBuild = true;
			float ftimeStartedCheckingStreamingLevel = Time.time;
			float fSecondtimeToCheck = Time.time;
			while (!Application.CanStreamedLevelBeLoaded (LevelName)) {
				iTryingToStreamCount++;
				fStreamingLoadLevelProgress = Application.GetStreamProgressForLevel (LevelName);
				if ((fStreamingLoadLevelProgress == 1f && iTryingToStreamCount > 5) ||
						(Time.time - ftimeStartedCheckingStreamingLevel > 10f && fStreamingLoadLevelProgress == 0f)) 
				{
					Debug.LogWarning ("Level " + LevelName + " is not in build, breakig at " + DateTime.Now);
					bLevelInBuild = false;
					break;
				}
				fAveragetimeLoadProgress = Mathf.Min (1f, (Time.time - fStartTime) / AverageTime);
				// Each of four parts weighs a quarter: the time estimate (elapsed seconds over 10,
				// capped at 1), async load, stream and download progress. After 5 s with async
				// 0.9, stream 0 and download 1, this gives 0.125 + 0.225 + 0 + 0.25 = 0.6.
				LevelLoadingProgress = fAveragetimeLoadProgress / 4 + fAsyncLoadLevelProgress / 4 + fStreamingLoadLevelProgress / 4 + fWWWDownloadLevelProgress / 4;
				if (Time.time - fSecondtimeToCheck > 1f) {
					Debug.LogWarning ("Level in build but NOT YET available, progress at " + fStreamingLoadLevelProgress + " for " + LevelName + " at " + DateTime.Now);
					fSecondtimeToCheck = Time.time;
				}
				yield return new WaitForSeconds (.1f);
			}
			if (bLevelInBuild == true) {
				async = Application.LoadLevelAsync (LevelName);
			}
		} else {
			Debug.LogWarning ("Failed IsLevelInBuild for " + LevelName + " and " + Application.GetStreamProgressForLevel (LevelName) + " at " + DateTime.Now);
		}

		if (async != null) {
			while (!async.isDone) {
				fAsyncLoadLevelProgress = async.progress;
				fAveragetimeLoadProgress = Mathf.Min (1f, (Time.time - fStartTime) / AverageTime);
				// For the first scene the value only rises, keeping progress carried over from
				// startup; other levels take the fresh value.
				if (LevelName != FirstSceneName) {
					LevelLoadingProgress = fAveragetimeLoadProgress / 4 + fAsyncLoadLevelProgress / 4 + fStreamingLoadLevelProgress / 4 + fWWWDownloadLevelProgress / 4;
				} else {
					LevelLoadingProgress = Mathf.Max (LevelLoadingProgress, fAveragetimeLoadProgress / 4 + fAsyncLoadLevelProgress / 4 + fStreamingLoadLevelProgress / 4 + fWWWDownloadLevelProgress / 4);
				}
				yield return new WaitForSeconds (.1f);
			}
		} else {
			// The level is neither built-in nor streamable, or the streaming wait gave up, so the
			// scene bundle is downloaded instead.
			WWWCurrentlyDownloadingScene = SceneBundleURL (LevelName);
			bDisplayNetworkError = false;

			while (true)
			{
				yield return new WaitForSeconds(.1f);
				fAveragetimeLoadProgress = Mathf.Min(1f, (Time.time - fStartTime) / AverageTime);
				fWWWDownloadLevelProgress = WWWCurrentlyDownloadingScene.progress;
				Debug.LogWarning(fWWWDownloadLevelProgress + " for " + WWWCurrentlyDownloadingScene.url + " " + WWWCurrentlyDownloadingScene.error + " at " + DateTime.Now);
				// While downloading, the time estimate is left out and the other three parts weigh
				// a third each, so a download at 0.6 with nothing else started reads 0.2.
				LevelLoadingProgress = fAsyncLoadLevelProgress / 3 + fStreamingLoadLevelProgress / 3 + fWWWDownloadLevelProgress / 3;
				if (WWWCurrentlyDownloadingScene.error != null)
				{
					Debug.LogError("breaking out of loop, www error was " + WWWCurrentlyDownloadingScene.url + " " + WWWCurrentlyDownloadingScene.error + " at " + DateTime.Now);
					Surreal.t2dTransitionBackground = null;
					bDisplayNetworkError = true;
					// -1 marks failure. The progress bars clamp it to 0, and the error screen
					// replaces the bar.
					LevelLoadingProgress = -1f;
					break;
				}
				if (WWWCurrentlyDownloadingScene.isDone)
				{
					break;
				}
			}

			if (bDisplayNetworkError == true)
			{
				bInLevelLoad = false;
				// The message box appears only when the current scene's build index is above 1.
				if (Application.loadedLevel > 1)
				{
					Surreal.ShowMessageBox(null,
							"Unable to load " + LevelName,
							"Unable to load " + LevelName + " at this time, please try again later!",
						WWWCurrentlyDownloadingScene.url,
							null,
							MessageBox.MessageBoxType.OK,
							MessageBox.MessageBoxLevel.Error,
							MessageBox.MessageBoxIcon.Attention,
							null,
							"#736c40"
							);
				}
			}
			else
			{
				// The scene bundle stays loaded in PreviousLoadedLevel so LoadLevelAsync can find
				// the scene by name; the next load unloads it.
				PreviousLoadedLevel = WWWCurrentlyDownloadingScene.assetBundle;
				async = Application.LoadLevelAsync(LevelName);

				float fTimeStartedLoadingAsync = Time.time;
				while (!async.isDone)
				{
					fAveragetimeLoadProgress = Mathf.Min(1f, (Time.time - fStartTime) / AverageTime);
					fAsyncLoadLevelProgress = async.progress;
					LevelLoadingProgress = fAveragetimeLoadProgress / 4 + fAsyncLoadLevelProgress / 4 + fStreamingLoadLevelProgress / 4 + fWWWDownloadLevelProgress / 4;
					if (Time.time - fTimeStartedLoadingAsync > 1f)
					{
						fTimeStartedLoadingAsync = Time.time;
					}
					yield return new WaitForSeconds(.1f);
				}
				// Saved under the avatar's name so StartupOrchestrator can reopen this scene next
				// time. Levels loaded from the build are not saved here.
				PlayerPrefs.SetString(FBRouter.SuggestedAvatarName + ".lastscene", LevelName);
			}
		}
		// Reached on the build, stream, downloaded and failed paths alike.
		Surreal.bInModalDialog = false;
		Hotspot.bLoadingLevel = false;
		yield break;
	}


	/// <summary>
	/// True whenever the stream progress query succeeded, even at 0; only the -1 from a thrown
	/// query counts as absent.
	/// </summary>
	public static bool IsLevelInBuild(string LevelName)
	{
		float fPerc = SmartLevelPercentageCheck(LevelName);
		bool bRet = (fPerc >= 0);
		return bRet;
	}

	/// <summary>
	/// Removes the clips recorded for this file from the object's Animation component. The record
	/// itself is kept, and nothing happens for a file never loaded.
	/// </summary>
	public static void RemoveCharacterSpecificAnimations(GameObject go, string animationfile)
	{
		List<string> lsClips;
		if (AnimationClipNames.TryGetValue(animationfile, out lsClips) == true)
		{
			foreach (string sClip in lsClips)
			{
				go.GetComponent<Animation>().RemoveClip(sClip);
			}
		}
	}

	public static bool SetAnimatorController(GameObject goAvatar, string gender, bool bFuse)
	{
		return SetAnimatorController(goAvatar, null, gender, null, bFuse);
	}

	/// <summary>
	/// Loads an animator controller from Resources at bundle/controllers/name_gender, defaulting to
	/// bundle0 and Locomotion, so gender female gives bundle0/controllers/Locomotion_female. On an
	/// avatar with an Animator it assigns the controller. When a spine bone exists, it also sets up
	/// a hidden kinematic capsule parented to that bone, with a nav agent and collision detector.
	/// Returns true whenever the controller loaded and the Animator exists.
	/// </summary>
	public static bool SetAnimatorController(GameObject goAvatar, string bundle, string gender, string specific, bool bFuse)
	{
		bool bret = false;
		if (goAvatar == null)
		{
			Debug.LogError("No avatar object to add controller to at " + DateTime.Now);
		}
		else
		{
			string sControllerName = "Locomotion";
			string sBundleName = "bundle0";
			if (bundle != null)
			{
				if (bundle != string.Empty)
				{
					sBundleName = bundle;
				}
			}

			if (specific != null)
			{
				if (specific != string.Empty)
				{
					sControllerName = specific;
				}
			}

			string sResource = sBundleName + "/controllers/" + sControllerName + "_" + gender;
			UnityEngine.Object oh = Resources.Load(sResource);
			if (oh == null)
			{
				Debug.LogWarning("unable to load controller from bundle0 at " + DateTime.Now);
			}

			if (oh != null)
			{
				Animator an = goAvatar.GetComponent<Animator>();

				if (an != null)
				{
					// The cast throws if the resource is not a RuntimeAnimatorController.
					if (an.runtimeAnimatorController != (RuntimeAnimatorController)oh)
					{
						an.runtimeAnimatorController = (RuntimeAnimatorController)oh;
					}
					Transform trAnimatorSpineData = an.GetBoneTransform(HumanBodyBones.Spine);
					GameObject goCapsule = null;
					if (trAnimatorSpineData != null)
					{
						// An existing capsule collider anywhere under the avatar is reused; only
						// without one is a new primitive created.
						CapsuleCollider ccExisting = goAvatar.GetComponentInChildren<CapsuleCollider>();
						if (ccExisting != null)
						{
							goCapsule = ccExisting.gameObject;
						}
						else
						{
							goCapsule = GameObject.CreatePrimitive(PrimitiveType.Capsule);
						}
						goCapsule.transform.position = trAnimatorSpineData.position;
						ccExisting = goCapsule.GetComponent<CapsuleCollider>();
						ccExisting.isTrigger = false;
						ccExisting.radius = .2f;
						ccExisting.center = new Vector3(0f, -.1f, 0);

                        // Genders starting with m in any case get a capsule 1.8 tall, and all
                        // others get 1.6.
                        if (gender.ToLower().StartsWith("m"))
                        {
                            ccExisting.height = 1.8f;
                        }
                        else
                        {
                            ccExisting.height = 1.6f;
                        }
                        goCapsule.name = goAvatar.name;
						goCapsule.GetComponent<MeshRenderer>().enabled = false;
						goCapsule.layer = 12;
						Rigidbody rbAvatar = null;
						rbAvatar = goCapsule.GetComponent<Rigidbody>();
						if (rbAvatar == null)
						{
							rbAvatar = goCapsule.AddComponent<Rigidbody>();
						}
						if (rbAvatar != null)
						{
							rbAvatar.useGravity = false;
							rbAvatar.isKinematic = true;
						}
						goCapsule.transform.parent = trAnimatorSpineData;

						// A new SurrealNavAgent is added on each call, and both it and the
						// detector are linked to the capsule.
						SurrealNavAgent sna = goAvatar.AddComponent<SurrealNavAgent>();
						sna.OurCapsuleCollider = goCapsule;
						AvatarCollisionDetector cdct = goCapsule.GetComponent<AvatarCollisionDetector>();
						if (cdct == null)
						{
							cdct = goCapsule.AddComponent<AvatarCollisionDetector>();
						}
						if (cdct != null)
						{
							cdct.sunavi = sna;
						}
					}
					bret = true;
				}
			}
		}
		return bret;
	}
	//load our temporary level asset bundle to add our animations to
	public static IEnumerator AddCharacterSpecificAnimations(GameObject go, string animationfile, CharacterSpecificAnimationStatus cfa)
	{
		// Downloads the animation bundle for a file once and shares it between callers through
		// ouranimationbundles. Each AnimationClip it holds is added to the object's Animation
		// component under the clip's name, skipping names already present. The first caller
		// registers a null placeholder and downloads with the daily cache version, while
		// concurrent callers poll once a second for up to 60 s.
		string sPath;
		sPath = Application.dataPath.Replace ("Assets", "assetbundles");

		if (Application.platform == RuntimePlatform.Android) {
			sPath = Application.persistentDataPath;
		}
		sPath = "http://assets.example:8083/assetbundles/Animations/" + animationfile + ".unity3d";

		WWW wwwAnimationBundle = null;
		AssetBundle AnimationBundle = null;

		if (ouranimationbundles.TryGetValue (sPath, out AnimationBundle) == false) {
			ouranimationbundles.Add (sPath, AnimationBundle);
			wwwAnimationBundle = WWW.LoadFromCacheOrDownload(sPath, iCurrentCacheVersion);
			yield return wwwAnimationBundle;
			if(wwwAnimationBundle.error == null)
			{
				ouranimationbundles[sPath] = wwwAnimationBundle.assetBundle;
				AnimationBundle = ouranimationbundles[sPath];
				wwwAnimationBundle.Dispose();
			}
			else{
				Debug.LogWarning("for " + sPath + " error was " + wwwAnimationBundle.error);
			}
			
		} else if (AnimationBundle == null) {
			AssetBundle bundleBeingLoaded = null;
			// Another call registered the URL but has no bundle yet. Poll up to 60 times, one
			// second apart, stopping early if the entry disappears or gets its bundle. A failed
			// download leaves the entry null, so these waits run the full 60 s.
			int iSafely = 60;
			while (iSafely-- > 0)
			{
				if (ouranimationbundles.TryGetValue(sPath, out bundleBeingLoaded) == false)
				{
					break;
				}
				if (bundleBeingLoaded != null)
				{
					AnimationBundle = bundleBeingLoaded;
					break;
				}
				Debug.LogWarning("waiting for bundle to be assigned...");
				yield return new WaitForSeconds(1f);
			}
		} else {
			Debug.LogWarning (sPath + " bundle found in cache");
		}



		// A waiting caller that timed out has no request and no bundle. The first caller after an
		// error has a request but no bundle.
		if(wwwAnimationBundle == null && AnimationBundle == null)
		{
			Debug.LogWarning("WWW bundle for " + sPath + " failed to initialize!");
		}
		else if(AnimationBundle == null)
		{
			Debug.LogWarning("couldn't load animation bundle for " + sPath);
		}
		else
		{
			UnityEngine.Object[] animations = AnimationBundle.LoadAllAssets();
			foreach(UnityEngine.Object an in animations)
			{
				// Each asset is handled in its own try, so an object without an Animation
				// component logs once per asset instead of ending the coroutine.
				try
				{
					if (an.GetType() == typeof(UnityEngine.AnimationClip))
					{
						AnimationClip ani = (AnimationClip)an;
						if (go.GetComponent<Animation>().GetClip(ani.name) == null)
						{
							go.GetComponent<Animation>().AddClip(ani, ani.name);
						}
						List<string> listClips = null;
						if (AnimationClipNames.TryGetValue(animationfile, out listClips) == false)
						{
							listClips = new List<string>();
							AnimationClipNames.Add(animationfile, listClips);
						}
						listClips.Add(ani.name);
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("got " + e + " attempting to assign object " + an);
				}
			}
		}
	}
	/// <summary>
	/// Makes sure a Director object exists in the new scene, loading the prefab from Resources
	/// every 0.1 s until it instantiates, then clears bInLevelLoad. The flag stays set for as long
	/// as the prefab cannot be loaded.
	/// </summary>
	IEnumerator SafeDirectorLoader()
	{
		Debug.LogWarning("AssetBundleLoader:level loaded was " + Application.loadedLevelName + " at " + DateTime.Now);
		GameObject HerrDirector = GameObject.Find("Director");

		if (HerrDirector == null)
		{
			while (true)
			{
				yield return new WaitForSeconds(.1f);
				Object oDirector = Resources.Load("_Prefabs/Director");
				if (oDirector != null)
				{
					GameObject goHerrDirector = (GameObject)Instantiate(oDirector);
					if (goHerrDirector != null)
					{
						goHerrDirector.name = "Director";
						break;
					}
				}
				if (oDirector == null)
				{
					Debug.LogWarning("waiting for resources to arrive at " + DateTime.Now);
				}
			}
		}
		Debug.LogWarning("in " + Application.loadedLevelName + " setting in level load to false at " + DateTime.Now);
		bInLevelLoad = false;
	}

	//if we load our level
	void OnLevelWasLoaded(int level)
	{
		// The creation and startup scenes skip the director setup; the creation scene clears
		// bInLevelLoad itself.
		if (Application.loadedLevelName != "Creation" && Application.loadedLevelName != "assetloader")
		{
			// Started on this persistent instance so the Director check runs in the scene just
			// loaded.
			StartCoroutine(SafeDirectorLoader());
		}
		else if (Application.loadedLevelName == "Creation")
		{
			bInLevelLoad = false;
			t2dTransitionBackground = null;
		}
	}
}

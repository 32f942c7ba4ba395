/*
 * Runs the start-up loading screen and then hands off to the "assetloader" scene. Awake keeps the
 * object alive across scene loads (unless it is named VRHolder) and starts SafeAwake, which
 * animates the VR wheel, hooks the movie's stop event, waits for the bundle version request and
 * then downloads background images. OnGUI works as a state machine: a bar drops down the screen,
 * then the logo movie plays, and when the movie stops a progress view with two spinning gears is
 * drawn while the scene load is started. Once another level loads, OnLevelWasLoaded waits for the
 * images and for bundle progress to reach 1, then destroys this object. A VRHolder instance draws
 * no GUI and starts the scene load as soon as the images are done.
 */
using UnityEngine;
using System.Collections;
using System;

public class LogoPlayer : MonoBehaviour 
{
	/// <summary>
	/// Its first five WheelTextures are cycled by VRWheelLoader for as long as this object lives.
	/// </summary>
	public VRLoadingWheel vrWheel;

	bool bImagesAreLoaded;
	int iBackImageIndex;
	public Texture2D t2dProgressBarPast;
	public Texture2D t2dProgressBarGear;
	public Texture2D[] t2dTransitionBackground;
	/// <summary>
	/// DateTime.MinValue marks that the gears state has not been drawn yet; the first OnGUI in that
	/// state resets the timers and replaces it.
	/// </summary>
	DateTime StartTime = DateTime.MinValue;
	/// <summary>
	/// The last bar fraction shown. It is used to keep the bar from moving backwards when
	/// BundleLoadingProgress drops.
	/// </summary>
	float fPreviousBarProgress = -1;
	float fTimeUnloadStarted;
	public Texture2D t2dNetworkConnectionError;
	bool bUnloadWasStarted;
	/// <summary>
	/// The top edge of the dropping bar in pixels. It starts at two thirds of the screen height and
	/// moves down 10 px per step.
	/// </summary>
	static float initialBarY = 0;
	public Texture2D t2dProgressBarBlack;
	public Texture2D t2dProgressBarWhite;
	public Texture2D t2dProgressBarFuture;
	float fStartTime;
	public Texture2D txProgressBar;
	/// <summary>
	/// The frame on which the dropping bar last moved.
	/// </summary>
	static int iFrameCount;
	LogoLoaderState ourLoaderState;
	bool bAllowSceneSwitch;
	/// <summary>
	/// Set to true by AllowSceneLoad just before the "assetloader" level load is started.
	/// </summary>
	public static bool bPublicAllowSceneSwitch = false;

	MoviePlayer moviePlayer;
	enum LogoLoaderState
	{
		DroppingBar =0,
		ShowingLogoMovie =1,
		ShowingSceneProgressGears = 2
	}

	/// <summary>
	/// Runs the start-up steps in order: the wheel starts first so something moves during the
	/// waits, and images are fetched only after the version request and a 0.1 s pause.
	/// </summary>
	IEnumerator SafeAwake ()
	{
		StartCoroutine(VRWheelLoader());
		Application.runInBackground = true;
		
		moviePlayer = GetComponent<MoviePlayer>();
		if( moviePlayer != null ) 
		{
			moviePlayer.OnStop += moviePlayer_OnStop;
		}

		yield return StartCoroutine(HotelServices.GetBundlesVersion());

		// A fresh map from image URL to texture. GetBackgroundImages fills it and
		// RenderLevelPreviewProgressBar draws from it.
		AssetBundleLoader.t2dTransitionBackgrounds = new System.Collections.Generic.Dictionary<string, Texture2D>();
		iFrameCount = Time.frameCount;
		// Integer arithmetic, so for a 1080 px screen this gives 2*1080/3 = 720.
		initialBarY = 2 * Screen.height / 3;

		yield return new WaitForSeconds(0.1f);

		StartCoroutine(GetBackgroundImages());
	}
	
	/// <summary>
	/// When the movie ends, the view switches to gears, the movie is turned off, and the scene load
	/// is scheduled.
	/// </summary>
	void moviePlayer_OnStop(MoviePlayerBase caller)
	{
		ourLoaderState = LogoLoaderState.ShowingSceneProgressGears;
		
		moviePlayer.enabled = false;
		StartCoroutine(AllowSceneLoad(this.name));
	}
	void Awake ()
	{
		// Persisting lets this object keep drawing progress after the scene switch and destroy
		// itself later in UnloadLogoPlayerResources.
		if( name != "VRHolder" ) DontDestroyOnLoad(this);

		StartCoroutine(SafeAwake());
	}
	IEnumerator GetBackgroundImages()
	{
		UnityEngine.Debug.LogWarning("New version of app at " +DateTime.Now);
		if( AssetBundleLoader.bundlesAndLoadImagesCollection != null &&  name.ToLower() != "vrholder" )
		{
			foreach (string sURL in AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages.Values) 
			{			
				// Only URLs containing one of these three substrings are downloaded. Each download
				// is awaited in turn, so images load one after another.
				if( sURL.Contains("creation") ||  sURL.Contains("stateroom") || sURL.Contains("surreal") )
				{
					WWW www = new WWW(sURL);
					yield return www;

					if(www.error == null)
					{
						AssetBundleLoader.t2dTransitionBackgrounds[sURL] = www.textureNonReadable;
					}
					else
					{
						// A failed image is logged and skipped; the loop goes on, and
						// bImagesAreLoaded is still set afterwards.
						Debug.LogError("error " +www.error +" loading background image for " +sURL + " at " +DateTime.Now);
					}
				}
	        }
		}
		// Set even if nothing was downloaded, so UnloadLogoPlayerResources is not held up by an
		// empty or missing image list.
		bImagesAreLoaded = true;

		// A VRHolder object has no logo sequence, so it records its transform for
		// AssetBundleLoader and starts the scene load at once.
		if( name == "VRHolder" )
		{
			AssetBundleLoader.trVRHolder = transform;
			AssetBundleLoader.bOvrPlayerFromCreation = true;
			StartCoroutine(AllowSceneLoad (this.name));
		}
	}

	IEnumerator VRWheelLoader()
	{
		if(vrWheel != null && vrWheel.WheelTextures.Count >0)
		{
			int i =0;
			while(true)
			{
	            if (OVRManager.isHSWDisplayed)
	            {
	                OVRManager.DismissHSWDisplay();
	            }

				// Gives the frame sequence 0,1,2,3,4,0,... each fTimeBetweenFrames seconds.
				int iImageIndex = i % 5;
				i++;
				vrWheel.GetComponent<Renderer>().material.mainTexture = vrWheel.WheelTextures[iImageIndex];
				
				yield return new WaitForSeconds(vrWheel.fTimeBetweenFrames);
			}
		}
	}

	// Use this for initialization
	void Start () 
	{
		// Unnamed line; no comment.
		if( name != "VRHolder" )
			Camera.main.backgroundColor = Color.black;
	}
	
	void Update () 
	{

	}

	void  OnDestroy()
	{
		Debug.LogWarning("why me?");
	}

	/// <summary>
	/// Waits 2 s before loading, except for VRHolder, and then starts AssetBundleLoader.LoadLevel
	/// on "assetloader".
	/// </summary>
	IEnumerator AllowSceneLoad(string sCaller)
	{
		Debug.LogWarning("allow scene load called at " +DateTime.Now);

		if( sCaller.ToLower() != "vrholder" )
			yield return new WaitForSeconds(2);

		bPublicAllowSceneSwitch = true;
		StartCoroutine(AssetBundleLoader.LoadLevel (this, "assetloader"));
	}

	void OnGUI()
	{
		if( name == "VRHolder" ) return;

		if( ourLoaderState == LogoLoaderState.DroppingBar )
		{
			int iCurrentFrameCount = Time.frameCount;

			// The bar moves 10 px every third frame. At 60 fps that is 200 px/s, so on a 1080 px
			// screen it travels from 720 px off the bottom in 36 steps, or 108 frames.
			if( iCurrentFrameCount -iFrameCount >= 3 )
			{
				iFrameCount = iCurrentFrameCount;
				initialBarY+= 10;
			}

			if( initialBarY <= Screen.height )
			{
				GUI.DrawTexture(new Rect((Screen.width -txProgressBar.width)/2, initialBarY, txProgressBar.width, txProgressBar.height), txProgressBar);
			}
			else
			{
				// Once the bar has left the screen the movie starts; its stop event moves on to
				// the gears state.
				ourLoaderState = LogoLoaderState.ShowingLogoMovie;
				moviePlayer.enabled = true;
			}
		}
		else if( ourLoaderState == LogoLoaderState.ShowingSceneProgressGears )
		{

			if( StartTime == DateTime.MinValue ) 
			{
				fPreviousBarProgress = -1;
				StartTime = DateTime.Now;
				fStartTime = Time.time;
			}

			// Starts the unload once even if the level-loaded message is missed. bUnloadWasStarted
			// keeps it from repeating, and the -1 index is ignored by OnLevelWasLoaded.
			if (Application.loadedLevelName != "LogoPlayer" && Application.loadedLevelName != "assetloader" && !bUnloadWasStarted) {

				bUnloadWasStarted = true;
				bImagesAreLoaded = true;

				// LogoPlayer.cs does the destroying - NOT THE SCENE LOADING PROCESS.
				UnityEngine.Debug.LogWarning("Forcing background image OUT in LogoPlayer at " +DateTime.Now);
				OnLevelWasLoaded(-1);
			} 

			RenderLevelPreviewProgressBar();
		}
	}


	public void RenderLevelPreviewProgressBar()
	{
		// The progress view is drawn only while the LogoPlayer or assetloader scene is active.
		if( Application.loadedLevelName.ToLower() != "logoplayer" && Application.loadedLevelName.ToLower() != "assetloader" ) return;

		if (AssetBundleLoader.bundlesAndLoadImagesCollection == null || AssetBundleLoader.LevelLoadingProgress < 0)
		{
			// With no bundle data yet, an error image is shown after 30 s only if Photon is still
			// not connected.
			if( Time.time -fStartTime > 30.0f && !PhotonNetwork.connected)
			{
				GUI.DrawTexture(new Rect(Screen.width/2 -t2dNetworkConnectionError.width/2,Screen.height / 2, t2dNetworkConnectionError.width, t2dNetworkConnectionError.height), t2dNetworkConnectionError);
			}
			return;
		}
		
		int GUI_Bar_Height = 130;
		float GUI_Bar_Width_Factor = Screen.width * 0.15f;
		float GUI_Bar_Past_Future_Height = t2dProgressBarPast.height;
		float GUI_Bar_Gear_WidthAndHeight = t2dProgressBarGear.width/2;
		
		// background
		float gui_background_aspect_w = 1;
		float screen_aspect = ((float)Screen.width) / ((float)Screen.height);
		Rect GUI_Back;
		Rect GUI_Bar;
		// The test is true for screens about square or taller. On 1920x1080 the aspect is about
		// 1.78, so the else branch sets the bar height to round(130/1.78) = 73.
		if (screen_aspect - gui_background_aspect_w < 0.05)
		{
			// same aspect ratio 
			GUI_Back = new Rect(0, 0, Screen.width, Screen.height - GUI_Bar_Height);
			GUI_Bar = GUI_Back;
		}
		else
		{
			// screen is wider, need black bar at bottom.
			int iBarHeight = (int)Mathf.Round(GUI_Bar_Height * (gui_background_aspect_w / screen_aspect));
			GUI_Bar_Height = Mathf.Min(GUI_Bar_Height, iBarHeight);
			GUI_Back = new Rect(0, 0, Screen.width, Screen.height);
			GUI_Bar = new Rect(0, 0, Screen.width, Screen.height - GUI_Bar_Height);
		}
		
		float fCurrentPercent = 0;
		string strDayPart = "female";
		if( FBRouter.FacebokIdentity.gender != string.Empty) strDayPart = FBRouter.FacebokIdentity.gender;
		// The background key defaults to "load_creationfemale"; the gender is used when it is
		// non-empty, and it is replaced by the first scene's key when the scene download is not a
		// creation URL.
		string sLevel_ = "load_creation" + strDayPart;

		if( AssetBundleLoader.BundleLoadingProgress < 1 && AssetBundleLoader.BundleLoadingProgress > 0 )
		{
			fCurrentPercent = AssetBundleLoader.BundleLoadingProgress;
		}
		else
		{
			if(AssetBundleLoader.WWWCurrentlyDownloadingScene != null )
			{
				if( !AssetBundleLoader.WWWCurrentlyDownloadingScene.url.ToLower().Contains("creation")) 
					sLevel_ = "load_" + AssetBundleLoader.FirstSceneName;
				
				if(AssetBundleLoader.WWWCurrentlyDownloadingScene != null)
				{
					AssetBundleLoader.LevelLoadingProgress = AssetBundleLoader.WWWCurrentlyDownloadingScene.progress;
				}
				fCurrentPercent = AssetBundleLoader.LevelLoadingProgress;
			}
			else fCurrentPercent = AssetBundleLoader.LevelLoadingProgress;
		}


		fCurrentPercent = Mathf.Min((Time.time-fStartTime)/3.0f,0.5f) + AssetBundleLoader.BundleLoadingProgress/2;
		fCurrentPercent = Mathf.Min(fCurrentPercent,1);

		// Only this last branch decides the shown fraction. With no bundle progress the bar fills
		// over time, capped at 0.5 (reached after 5 s, so 3 s gives 0.3). If progress falls back,
		// the bar creeps up by 0.0001 per call, capped at 0.95. Otherwise it follows the real
		// progress.
		if (AssetBundleLoader.BundleLoadingProgress == 0.0f) 
		{
			fCurrentPercent = Mathf.Min ((Time.time - fStartTime) / 10.0f, 0.5f);
			fPreviousBarProgress = fCurrentPercent;
		} 
		else if( AssetBundleLoader.BundleLoadingProgress < fPreviousBarProgress )
		{
			fCurrentPercent = Mathf.Min(fPreviousBarProgress + 0.0001f, 0.95f);
			fPreviousBarProgress = fCurrentPercent;
		}
		else
		{
			fCurrentPercent = AssetBundleLoader.BundleLoadingProgress;
			fPreviousBarProgress = fCurrentPercent;
		}

		AssetBundleLoader.TotalInitialLoadingProgress = fCurrentPercent;

		string sURL = string.Empty;
		
		if( AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages.ContainsKey(sLevel_))
		{
			sURL = AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages[sLevel_];
		}
		
		GUI_Back = new Rect(0, 0, Screen.width, Screen.height - GUI_Bar_Height);
		
		// The background is drawn only if that URL's image was downloaded.
		if( AssetBundleLoader.t2dTransitionBackgrounds.ContainsKey(sURL))
		{
			GUI.DrawTexture(GUI_Back, AssetBundleLoader.t2dTransitionBackgrounds[sURL]);
		}
		// Below the background goes a black strip of bar height, and then a 1 px white line on its
		// top edge.
		GUI_Back.y = GUI_Back.height;
		GUI_Back.height = GUI_Bar_Height;
		GUI.DrawTexture(GUI_Back, t2dProgressBarBlack, ScaleMode.StretchToFill);
		GUI_Back.y-=1;
		GUI_Back.height =1;
		GUI.DrawTexture(GUI_Back, t2dProgressBarWhite, ScaleMode.StretchToFill);
		
		// The bar keeps a 15% margin on each side. At 1920 px wide that is 288 px, giving a 1344
		// px track; at 0.5 the past segment is 672 px.
		float fWidth_ = Screen.width - 2*GUI_Bar_Width_Factor;
		Rect Progress_Rect = new Rect(GUI_Bar_Width_Factor, GUI_Back.y- GUI_Bar_Past_Future_Height/2, fWidth_ * fCurrentPercent, GUI_Bar_Past_Future_Height);
		GUI.DrawTexture(Progress_Rect, t2dProgressBarPast, ScaleMode.ScaleToFit);
		
		// The gear pivot sits at the end of the filled segment, on the bar's centre line.
		Vector2 vGearWheel = new Vector2(Progress_Rect.x + fWidth_ * fCurrentPercent, Progress_Rect.y + GUI_Bar_Past_Future_Height/2);
		
		fCurrentPercent = 1 - fCurrentPercent;
		if( fCurrentPercent >0)
		{
			Progress_Rect.x+= Progress_Rect.width;
			Progress_Rect.width = fWidth_ * fCurrentPercent;
			GUI.DrawTexture(Progress_Rect, t2dProgressBarFuture, ScaleMode.ScaleToFit);
		}
		
		// RotateAroundPivot changes GUI.matrix. Restoring the saved matrix after each gear keeps
		// the rotations from adding up and from tilting later GUI calls.
		Matrix4x4 StartPosition = GUI.matrix;

		vGearWheel.x -= 99-GUI_Bar_Gear_WidthAndHeight;
		vGearWheel.y-= 107-GUI_Bar_Gear_WidthAndHeight;
		
		// The first gear turns 48 degrees per second starting at 22 degrees; the second turns the
		// opposite way, so they look meshed.
		GUIUtility.RotateAroundPivot(Time.timeSinceLevelLoad*48+22, vGearWheel);
		
		vGearWheel.x -= GUI_Bar_Gear_WidthAndHeight;
		vGearWheel.y -= GUI_Bar_Gear_WidthAndHeight;
		
		Rect gear_wheel_rect = new Rect(vGearWheel.x,vGearWheel.y,t2dProgressBarGear.width,t2dProgressBarGear.height);
		GUI.DrawTexture(gear_wheel_rect, t2dProgressBarGear);
		
		GUI.matrix = StartPosition;
		
		vGearWheel.x += 70+GUI_Bar_Gear_WidthAndHeight;
		vGearWheel.y += 86+GUI_Bar_Gear_WidthAndHeight;
		
		GUIUtility.RotateAroundPivot(-Time.timeSinceLevelLoad*48, vGearWheel);
		
		vGearWheel.x -= GUI_Bar_Gear_WidthAndHeight;
		vGearWheel.y -= GUI_Bar_Gear_WidthAndHeight;
		
		gear_wheel_rect.x = vGearWheel.x;
		gear_wheel_rect.y = vGearWheel.y;
		GUI.DrawTexture(gear_wheel_rect, t2dProgressBarGear);
		
		GUI.matrix = StartPosition; 

		// Draws stream and bundle progress as text in the top-left corner.
		float f1 = Application.GetStreamProgressForLevel("assetloader");
		float f2 = AssetBundleLoader.BundleLoadingProgress;
		string sMsg = "assetloader " +f1.ToString() +" and bundle0 progress is " +f2.ToString();
		GUI.Label(new Rect(0,0,100,100), sMsg);

		if( Application.CanStreamedLevelBeLoaded(AssetLoaderOptions.FirstLevelNameStatic) )
		{
			string strTmp = AssetLoaderOptions.FirstLevelNameStatic +  " " +  Application.GetStreamProgressForLevel(AssetLoaderOptions.FirstLevelNameStatic).ToString();
			GUI.Label(new Rect(105,0,100,100), strTmp);
		}
	}


	/// <summary>
	/// Waits for the image downloads and full bundle progress, checking once per frame, then frees
	/// unused assets and destroys this persistent object.
	/// </summary>
	IEnumerator UnloadLogoPlayerResources()
	{
		UnityEngine.Debug.LogWarning("Unloading LogoPlayer resources at " +DateTime.Now);
		while(!bImagesAreLoaded  )
		{
			yield return new WaitForEndOfFrame();
		}

		while (AssetBundleLoader.BundleLoadingProgress < 1)
		{
			yield return new WaitForEndOfFrame();
		}

		UnityEngine.Debug.LogWarning("All images have been loaded in LogoPlayer at " +DateTime.Now);

		Resources.UnloadUnusedAssets();
		Destroy( gameObject );
	}

	IEnumerator SetNewLevelBackgroundWhenReady()
	{
		// Polls every 0.1 s until "bundle0" is available, then loads the first level's background
		// only if none is set yet.
		while (!AssetBundleLoader.IsBundleAvailable("bundle0")) 
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		if( Surreal.t2dTransitionBackground == null && !AssetLoaderOptions.bCreateNPC )
		{
			Surreal.LoadingSurrealLevel(AssetLoaderOptions.FirstLevelNameStatic,
			                            false, this);
		}
	}

	void OnLevelWasLoaded ( int iLevel )
	{
		// Any level other than the two loader scenes starts teardown. Its AudioListener is
		// disabled first so it does not stay active alongside the new scene's.
		if (Application.loadedLevelName != "LogoPlayer" && Application.loadedLevelName != "assetloader") 
		{
			bUnloadWasStarted = true;
			fTimeUnloadStarted = Time.time;
			AudioListener al = GetComponent<AudioListener>(); 
			if( al != null ) al.enabled = false;
			
			UnityEngine.Debug.LogWarning(Application.loadedLevelName + " loaded, Starting to unload LogoPlayer resources at " +DateTime.Now);
			// LogoPlayer.cs does the destroying - NOT THE SCENE LOADING PROCESS.
			StartCoroutine (UnloadLogoPlayerResources ());
		}
		else if( Application.loadedLevelName == "assetloader" && Surreal.t2dTransitionBackground == null && !AssetLoaderOptions.bCreateNPC )
		{
			// In the assetloader scene the first level's background is prepared as soon as its
			// bundle is ready.
			StartCoroutine(SetNewLevelBackgroundWhenReady());
		}
	}
}

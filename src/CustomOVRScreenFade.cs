/*
 * Draws a full-screen quad in the fade colour after this camera renders, and lowers its alpha from
 * opaque to clear once the level and the local avatar are ready. Start and OnLevelWasLoaded both
 * launch FadeIn with the static NextLevelName. FadeIn checks the loaded level name and the Hotspot
 * avatar flags once per frame until they all pass, then reduces alpha over fadeTime. FadeOut sets
 * isFadingOut while it polls for the loaded level name to change, and after that it invokes the
 * callback. OnPostRender tests isFading before isFadingOut, so the fade-in quad wins when both
 * flags are set.
 */
using UnityEngine;
using System.Collections;

public class CustomOVRScreenFade : MonoBehaviour
{
	public Shader fadeShader = null;
	public Color fadeColor = new Color(0.01f,0.01f,0.01f);
	public float fadeTime = 2.0f;

	private Material fadeMaterial = null;
	private Material fadeOutMaterial = null;

	private bool  isFading = false;
	public bool  isFadingOut = false;
	private bool  isCardboardFading = false;

	public static string NextLevelName = string.Empty;
	public bool StartFadingOut = false;

	void Awake()
	{
		// When no shader is assigned, the built-in Transparent/Diffuse shader is used. The two
		// separate materials let fade-in and fade-out hold their own colours.
		fadeMaterial = fadeShader != null ? new Material(fadeShader) : new Material(Shader.Find("Transparent/Diffuse"));
		fadeOutMaterial = fadeShader != null ? new Material(fadeShader) : new Material(Shader.Find("Transparent/Diffuse"));
	}

	void Start()
	{
		// FadeIn starts only while both this component and the Camera on the same object are
		// enabled. The object must carry a Camera.
		if (enabled && GetComponent<Camera>().enabled)
		{
			StartCoroutine(FadeIn(NextLevelName));
		}
	}

	void OnEnable()
	{
	}

	void OnLevelWasLoaded(int level)
	{
		if (enabled && GetComponent<Camera>().enabled)
		{
			StartCoroutine(FadeIn(NextLevelName));
		}
	}

	/// <summary>
	/// Returns true only when the client is in a Photon room and all four avatar checks pass. These
	/// are the same checks FadeIn makes, without the transition-background check.
	/// </summary>
	private bool ReadyToRoll()
	{
		bool bRollToIt = false;

		if (PhotonNetwork.inRoom && 
			Hotspot.hotSunavi != null && 
			Hotspot.hotSunavi.IsAnimatorLocomotionComplete() && 
			Hotspot.hotSunavi.bInitialized && 
			!Hotspot.bProcessingCast &&
                        Hotspot.hotSunavi.bInitialPositionIsSatisfied)
        {
			bRollToIt = true;
		}

		return bRollToIt;
	}

	public IEnumerator FadeIn(string sCaller = "")
	{
		float elapsedTime = 0.0f;

		Color sourceColor = fadeColor;
		// A Color built from three components has alpha 1, so the overlay starts fully opaque. It
		// stays opaque for the whole readiness wait, because isFading is already true.
		fadeMaterial.color = sourceColor;

		Color color = sourceColor;
		isFading = true;

		Debug.LogError(sCaller + " and " + Application.loadedLevelName + " custom starting to fade in at " + System.DateTime.Now);

		bool bNotReadyToFade = true;

		while (bNotReadyToFade)
		{
			// Each `continue` drops back to this yield, so every readiness check runs at most once
			// per frame. There is no timeout.
			yield return new WaitForEndOfFrame();

			//check for that sloppy instance outside how its managed.
			if (Application.loadedLevelName != sCaller)
			{
				continue;
			}

			if (Hotspot.hotSunavi == null)
			{
				continue;
			}

			if (!Hotspot.hotSunavi.IsAnimatorLocomotionComplete())
			{
				continue;
			}

			// While a transition background exists, the fade-in stays held at full opacity.
			if (Surreal.t2dTransitionBackground != null)
            {
				continue;
            }

			if (!Hotspot.hotSunavi.bInitialized)
			{
				continue;
			}

			if (Hotspot.bProcessingCast)
			{
				continue;
			}

			if (!Hotspot.hotSunavi.bInitialPositionIsSatisfied)
			{
				continue;
			}

			bNotReadyToFade = false;
		}

		while (elapsedTime < fadeTime)
		{
			yield return new WaitForEndOfFrame();

			elapsedTime += Time.deltaTime;
			// Example: with fadeTime 2 and elapsedTime 0.5, alpha is 1 - 0.25 = 0.75. The clamp
			// keeps alpha at 0 on the last step, when elapsedTime passes fadeTime.
			color.a = 1.0f - Mathf.Clamp01(elapsedTime / fadeTime);
			fadeMaterial.color = color;

			if (fadeMaterial == null)
			{
				//scene changed
				break;
			}
		}

		isFading = false;

		Debug.LogError(sCaller + " finished fade IN at " + System.DateTime.Now);
	}

	public IEnumerator FadeOut(SurrealNavAgent.ClientArrivalNotification onFadeOut = null)
	{
		float elapsedTime = 0.0f;

		Color sourceColor = fadeColor;
		// fadeColor's alpha of 1 is what OnPostRender draws during the fade-out. The local color
		// with alpha 0 is never written back to the material.
		fadeOutMaterial.color = sourceColor;

		Color color = sourceColor;
		color.a = 0.0f;
		isFadingOut = true;

		//this is tricky. let current level still fade out as we're starting to
		//load the next level.
		//wait for next level to be loaded.

		string sLoadedLevel = Application.loadedLevelName;

		Debug.LogWarning(sLoadedLevel + " starting to look for new scene at " + System.DateTime.Now);

		// Polls every 0.1 s until the loaded level name differs from the one captured above. The
		// opaque quad covers the screen for that whole time.
		while (sLoadedLevel == Application.loadedLevelName)
		{
			yield return new WaitForSeconds(0.1f);
		}

		Debug.LogWarning(Application.loadedLevelName + " starting to fade out at " + System.DateTime.Now);

		// The flag is cleared before the callback runs, so the overlay is gone by the time the
		// caller is notified.
		isFadingOut = false;

		if (onFadeOut != null)
        {
			onFadeOut(null);
        }

		Debug.LogWarning(Application.loadedLevelName + " finished fade OUT at " + System.DateTime.Now);
	}

	void Update()
	{
	}

	void OnDestroy()
	{
		if (fadeMaterial != null)
		{
			Destroy(fadeMaterial);
		}
	}

	void OnPostRender()
	{
		// Only one quad is drawn per frame, and the fade-in quad takes priority.
		if (isFading)
		{
			fadeMaterial.SetPass(0);
			GL.PushMatrix();
			// LoadOrtho maps 0..1 onto the viewport, so these four vertices cover the entire
			// screen.
			GL.LoadOrtho();
			GL.Color(fadeMaterial.color);
			GL.Begin(GL.QUADS);
			GL.Vertex3(0f, 0f, -12f);
			GL.Vertex3(0f, 1f, -12f);
			GL.Vertex3(1f, 1f, -12f);
			GL.Vertex3(1f, 0f, -12f);
			GL.End();
			GL.PopMatrix();
		}
        else if (isFadingOut)
		{
			fadeOutMaterial.SetPass(0);
			GL.PushMatrix();
			GL.LoadOrtho();
			GL.Color(fadeOutMaterial.color);
			GL.Begin(GL.QUADS);
			GL.Vertex3(0f, 0f, -12f);
			GL.Vertex3(0f, 1f, -12f);
			GL.Vertex3(1f, 1f, -12f);
			GL.Vertex3(1f, 0f, -12f);
			GL.End();
			GL.PopMatrix();
		}
	}
}

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The game's hub. Everything is reached through its static members: resource loading, the modal UI
/// (message boxes, listbox, corner menu, chat, the shared pointer), the actor registry, colour and atlas
/// helpers and the global scene and UI state. One instance lives in the scene (kept across level loads);
/// it reads the pointer each frame and draws the modal UI.
/// </summary>
public class Surreal : MonoBehaviour
{
	public enum TextileLayerType { undefined = 0, skin = 1, hair = 2, decoration = 3, clothing = 4, accessory = 5, emphasis = 6 };

	public const int StandardTextureDimension = 512;

	// Global scene and UI state
	public static GameObject	goAvatarHolder;
	public static string		SceneDressCode = string.Empty;
	public static bool			bInModalDialog;
	public static Font			fontMain;
	public static Texture2D		t2dTransitionBackground;
	public static Texture2D		t2dTutorialBackground1;
	public static Texture2D		t2dTutorialBackground2;
	public static Vector2		ReticleMousePosition;
	public static bool			ReticleActionWarranted;
	public static bool			useJoystick;
	public static float			fSceneScale = 1.0f;
	public static float			LastGoodVolume = 1.0f;

	// The modal UI
	static MessageBox			mb;
	static SurrealListbox		listbox;
	static SurrealMenu			menuValue;
	static SurrealChat			chatValue;
	static PointingInput		opiValue;
	static PhatRobit.SimpleRpgCamera	scam;

	public static MessageBox messageBox { get { if (mb == null) mb = new MessageBox(); return mb; } }
	public static SurrealListbox listBox { get { if (listbox == null) listbox = new SurrealListbox(); return listbox; } }
	public static SurrealMenu menu { get { if (menuValue == null) menuValue = new SurrealMenu(); return menuValue; } set { menuValue = value; } }
	public static SurrealChat chat { get { return chatValue; } }
	public static PointingInput opi { get { if (opiValue == null) opiValue = new PointingInput(); return opiValue; } }

	// Actors
	public static Actor			Star;
	static Dictionary<string, Actor>	actors = new Dictionary<string, Actor>();

	void Awake()
	{
		if (FindObjectsOfType<Surreal>().Length > 1)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		if (chatValue == null)
		{
			chatValue = new SurrealChat(fontMain);
			chatValue.Awake();
		}
	}

	void Start()
	{
		chatValue.Start();
	}

	void Update()
	{
		opi.DetectPointingInput();
		// Message boxes own the input while one is open, then the listbox (Escape answers its Cancel as it does a message
		// box's), then the corner menu (its corner button too while closed); the rest goes to the scene, unless a modal
		// dialog (a store's rack) has it.
		bool bBoxes = messageBox.ManageInput(opi);
		if (!bBoxes && !listBox.IsClosing() && Input.GetKeyDown(KeyCode.Escape))
			listBox.ManageEscape();
		if (!bBoxes && !listBox.ManageInput(opi) && !menu.ManageMenuInput(opi) && !bInModalDialog)
			StartCoroutine(SceneInput());
	}

	/// <summary>At the end of the frame, the input the GUI's buttons left goes to the scene, where the local avatar walks,
	/// sits or interacts.</summary>
	IEnumerator SceneInput()
	{
		yield return new WaitForEndOfFrame();
		// The stalking camera is kept once found: a game may switch it off for its own camera, and the avatar's input
		// then goes to the game's GUI (LookForUserInput).
		if (scam == null) scam = FindObjectOfType<PhatRobit.SimpleRpgCamera>();
		if (Hotspot.hotSunavi != null && scam != null)
			Hotspot.hotSunavi.LookForUserInput(opi, scam, FindObjectOfType<SurrealReticle>());
	}

	void OnGUI()
	{
		if (chatValue != null)
		{
			chatValue.ManageChatInput(opi);
			chatValue.RenderChatWindow(opi);
		}
		menu.RenderMenu(opi);
		listBox.Render();
		messageBox.Render();
	}

	void OnLevelWasLoaded(int iLevel)
	{
		goAvatarHolder = GameObject.Find("Avatars");
		// The loading screen's background is over once the level is in (those waiting on it go on).
		t2dTransitionBackground = null;
	}

	// ---------------------------------------------------------------- resources

	/// <summary>Loads from the local resources first, then from the asset bundle named by the path's first part.</summary>
	public static UnityEngine.Object ResourcesLoad(string strPath)
	{
		UnityEngine.Object o = Resources.Load(strPath);
		if (o == null)
			o = AssetBundleLoader.Load(strPath);
		return o;
	}

	public static string ExpandResourcePath(string strFolder, string strName)
	{
		int iBundle = 0;
		return ExpandResourcePath(strFolder, strName, ref iBundle);
	}

	/// <summary>
	/// "folder" + "name" becomes "bundleN/folder/name". A name may carry its own bundle as "usenn/name"; otherwise
	/// the bundle given is used.
	/// </summary>
	public static string ExpandResourcePath(string strFolder, string strName, ref int iBundle)
	{
		string strPath = strFolder.TrimEnd('/') + "/" + strName;
		FindBundle(ref strPath, out iBundle);
		return "bundle" + iBundle + "/" + strPath;
	}

	/// <summary>Takes a "bundleN/" or "usenn/" part out of the path and answers its number (0 when there is none).</summary>
	public static void FindBundle(ref string strPath, out int iBundle)
	{
		iBundle = 0;
		string[] astrParts = strPath.Split('/');
		for (int i = 0; i < astrParts.Length; i++)
		{
			string strPart = astrParts[i];
			string strNumber = strPart.StartsWith("bundle") ? strPart.Substring(6) : (strPart.StartsWith("use") ? strPart.Substring(3) : null);
			int iNumber;
			if (strNumber != null && strNumber.Length > 0 && int.TryParse(strNumber, out iNumber))
			{
				iBundle = iNumber;
				var list = new List<string>(astrParts);
				list.RemoveAt(i);
				strPath = string.Join("/", list.ToArray());
				return;
			}
		}
	}

	/// <summary>A bundle has arrived: actors dressed while it was missing are dressed again from it.</summary>
	public static void BundleArrived(int iBundle)
	{
		foreach (Actor actor in new List<Actor>(actors.Values))
		{
			if (actor.go != null)
				actor.DressAvatar(actor.go, iBundle);
		}
	}

	// ---------------------------------------------------------------- actors

	/// <summary>Creates the actor an avatar's JSON describes under the avatar holder and registers it by name; its name label
	/// follows it on the main camera's view.</summary>
	public static Actor OnNewActor(string strJson)
	{
		if (goAvatarHolder == null)
			goAvatarHolder = GameObject.Find("Avatars") ?? new GameObject("Avatars");
		Json json = new Json(strJson);
		string strName = json.Get("name", string.Empty);
		// A Fuse avatar chosen at the start takes its model's name as it is assembled (Actor.AssembleAvatar): the player's own
		// JSON makes the star then.
		bool bIsTheStar = Star == null && strName != string.Empty && (strName == PhotonNetwork.playerName
			|| (AssetLoaderOptions.FuseAvatarSelected && strJson == HotelServices.AvatarJson));
		Actor actor = new Actor(goAvatarHolder, strJson, bIsTheStar);
		if (actor.go == null)
			return null;
		actors[actor.go.name] = actor;
		if (bIsTheStar)
			Star = actor;
		if (Camera.main != null)
			actor.CreateLabel(actor.go);
		return actor;
	}

	public static Actor FindActor(GameObject go)
	{
		if (go == null)
			return null;
		foreach (Actor actor in actors.Values)
		{
			if (actor.go == go)
				return actor;
		}
		return null;
	}

	public static Actor FindActor(string strName)
	{
		Actor actor;
		return strName != null && actors.TryGetValue(strName, out actor) ? actor : null;
	}

	public static void DismissActor(string strName)
	{
		Actor actor = FindActor(strName);
		if (actor == null)
			return;
		actors.Remove(strName);
		if (actor == Star)
			Star = null;
		if (actor.go != null)
			Destroy(actor.go);
	}

	/// <summary>Finds a descendant by name, or by a path of names separated by '/'.</summary>
	public static GameObject FindChild(GameObject goRoot, string strPath)
	{
		if (goRoot == null || strPath == null)
			return null;
		if (strPath.Contains("/"))
		{
			Transform tr = goRoot.transform;
			foreach (string strPart in strPath.Split('/'))
			{
				if (strPart.Length == 0)
					continue;
				GameObject go = FindChild(tr.gameObject, strPart);
				if (go == null)
					return null;
				tr = go.transform;
			}
			return tr.gameObject;
		}
		foreach (Transform tr in goRoot.GetComponentsInChildren<Transform>(true))
		{
			if (tr.name == strPath)
				return tr.gameObject;
		}
		return null;
	}

	// ---------------------------------------------------------------- scene

	/// <summary>Shows the level's loading background (the callers load the level themselves).</summary>
	public static void LoadingSurrealLevel(string strScene, bool bDelaySwitch, MonoBehaviour mono)
	{
		AssetBundleLoader meme = FindObjectOfType<AssetBundleLoader>();
		MonoBehaviour runner = mono != null ? mono : (MonoBehaviour)meme;
		if (runner != null)
			runner.StartCoroutine(AssetBundleLoader.SetBackgroundImage(strScene, mono as LogoPlayer));
	}

	// ---------------------------------------------------------------- modal UI

	public static int ShowMessageBox(MessageBox.MessageBoxDelegate fnNotify, string strTitle, string strMessage, string strKey, Texture2D t2d,
									 MessageBox.MessageBoxType mbType = MessageBox.MessageBoxType.OK,
									 MessageBox.MessageBoxLevel mbLevel = MessageBox.MessageBoxLevel.Normal,
									 MessageBox.MessageBoxIcon mbIcon = MessageBox.MessageBoxIcon.None,
									 string strOtherOptions = null, string strButtonColor = null, string strPromptText = null)
	{
		return messageBox.Show(fnNotify, strTitle, strMessage, strKey, t2d, mbType, mbLevel, mbIcon, strOtherOptions, strButtonColor, strPromptText);
	}

	public static void CloseMessageBox(MessageBox.MessageBoxDelegate fnNotify, MessageBox.MessageBoxLevel mbLevel = MessageBox.MessageBoxLevel.Normal)
	{
		messageBox.Close(fnNotify, mbLevel);
	}

	public static int ShowListbox(SurrealListbox.ListboxDelegate fnNotify, string strTitle, string strMessage, string strKey, Texture2D t2d,
								  string[] astrItems, bool bMultiSelect, SurrealListbox.ListBoxInit init)
	{
		return listBox.Show(fnNotify, strTitle, strMessage, strKey, t2d, astrItems, bMultiSelect, init);
	}

	public static bool CloseListbox(SurrealListbox.ListboxDelegate fnNotify)
	{
		return listBox.Close(fnNotify);
	}

	public static bool IsDialogOpen()
	{
		return messageBox.GetOpenMessageBoxCount() > 0 || !listBox.IsClosing();
	}

	// ---------------------------------------------------------------- colours

	static Dictionary<string, string> colorNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		{ "black", "#000000" }, { "white", "#FFFFFF" }, { "red", "#FF0000" }, { "green", "#00FF00" }, { "blue", "#0000FF" },
		{ "yellow", "#FFFF00" }, { "cyan", "#00FFFF" }, { "magenta", "#FF00FF" }, { "gray", "#808080" }, { "grey", "#808080" },
		{ "orange", "#FFA500" }, { "purple", "#800080" }, { "pink", "#FFC0CB" }, { "brown", "#A52A2A" }
	};

	/// <summary>"#rrggbb", or "#aarrggbb" with the alpha first.</summary>
	public static Color ColorFromString(string strColor)
	{
		string strHex = strColor.TrimStart('#');
		uint uValue = Convert.ToUInt32(strHex, 16);
		float fAlpha = strHex.Length == 8 ? ((uValue >> 24) & 0xFF) / 255f : 1f;
		return new Color(((uValue >> 16) & 0xFF) / 255f, ((uValue >> 8) & 0xFF) / 255f, (uValue & 0xFF) / 255f, fAlpha);
	}

	public static bool IsAColor(string strColor)
	{
		if (string.IsNullOrEmpty(strColor) || strColor[0] != '#' || (strColor.Length != 7 && strColor.Length != 9))
			return false;
		for (int i = 1; i < strColor.Length; i++)
		{
			if (Uri.IsHexDigit(strColor[i]) == false)
				return false;
		}
		return true;
	}

	/// <summary>A colour's name becomes its "#rrggbb" form; anything else stays as it is.</summary>
	public static void GetColorFromName(ref string strColor)
	{
		string strHex;
		if (strColor != null && colorNames.TryGetValue(strColor, out strHex))
			strColor = strHex;
	}

	public static bool IsNullOrEmpty(string str)
	{
		return string.IsNullOrEmpty(str);
	}

	// ---------------------------------------------------------------- atlases

	/// <summary>Turns a pixel rect of the atlas (origin top left) into texture coordinates (origin bottom left).</summary>
	public static void ComputeAtlasRect(ref Rect rUV, float fX, float fY, float fWidth, float fHeight, Texture2D t2dAtlas)
	{
		if (t2dAtlas == null)
			return;
		float fW = t2dAtlas.width, fH = t2dAtlas.height;
		rUV = new Rect(fX / fW, 1f - (fY + fHeight) / fH, fWidth / fW, fHeight / fH);
	}

	/// <summary>The cell of a one-row strip of cells of the given size.</summary>
	public static void ComputeAtlasRect(ref Rect rUV, int iColumn, float fHeight, float fWidth, Texture2D t2dAtlas)
	{
		ComputeAtlasRect(ref rUV, iColumn * fWidth, 0f, fWidth, fHeight, t2dAtlas);
	}

	/// <summary>How many images go on a row of a square grid holding this many.</summary>
	public static int FindSquare(int iCount)
	{
		int iSide = 1;
		while (iSide * iSide < iCount)
			iSide++;
		return iSide;
	}

	/// <summary>log2 of a power of two.</summary>
	public static int BinaryLog(int iValue)
	{
		int iLog = 0;
		while ((iValue >>= 1) > 0)
			iLog++;
		return iLog;
	}

	/// <summary>Packs the thumbnails the paths name into one square atlas; iSize gets the atlas side.</summary>
	public static Texture2D BuildAtlas(string[] astrThumbnails, ref int iSize, Camera camera)
	{
		var list = new List<Texture2D>();
		foreach (string strThumbnail in astrThumbnails)
		{
			Texture2D t2d = ResourcesLoad(strThumbnail) as Texture2D;
			list.Add(t2d != null ? t2d : new Texture2D(64, 64));
		}
		return BuildAtlas(list.ToArray(), list.Count, ref iSize);
	}

	/// <summary>Packs the swatches of the first iCount textiles into one square atlas; iWidth gets its side.</summary>
	public static Texture2D BuildAtlas(Textile[] aTextiles, int iCount, ref int iWidth)
	{
		var list = new List<Texture2D>();
		for (int i = 0; i < iCount && i < aTextiles.Length; i++)
			list.Add(aTextiles[i] != null && aTextiles[i].Swatch != null ? aTextiles[i].Swatch : new Texture2D(64, 64));
		return BuildAtlas(list.ToArray(), list.Count, ref iWidth);
	}

	static Texture2D BuildAtlas(Texture2D[] at2d, int iCount, ref int iSize)
	{
		int iCell = 64;
		foreach (Texture2D t2d in at2d)
			iCell = Mathf.Max(iCell, Mathf.Max(t2d.width, t2d.height));
		iSize = Mathf.NextPowerOfTwo(FindSquare(Mathf.Max(1, iCount)) * iCell);
		// The pickers read an atlas as rows of (width / cell) cells.
		int iPerRow = iSize / iCell;
		Texture2D t2dAtlas = new Texture2D(iSize, iSize, TextureFormat.ARGB32, false);
		for (int i = 0; i < iCount; i++)
		{
			Texture2D t2d = at2d[i];
			int iX = (i % iPerRow) * iCell, iY = iSize - (i / iPerRow + 1) * iCell;
			t2dAtlas.SetPixels(iX, iY, t2d.width, t2d.height, t2d.GetPixels());
		}
		t2dAtlas.Apply();
		return t2dAtlas;
	}

	/// <summary>In the editor, writes a texture to the persistent data folder, for looking at generated atlases and swatches.</summary>
	public static void SaveAtlas(Texture2D t2d, string strName)
	{
		if (t2d == null || !Application.isEditor)
			return;
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, strName + ".png"), t2d.EncodeToPNG());
	}
}

/*
 * Represents one avatar in a scene and manages how it is built and dressed. The constructor parses
 * the avatar JSON twice: once into a typed AvatarDetail and once into the generic Json used for
 * later reads. It then sets the flag bits and the gender, and either reuses an existing child
 * object or calls AssembleAvatar. Layer groups and layers come from a text resource, are built
 * once into static arrays shared by every actor, and index the per-group garment lists in
 * alistGarments. AssembleAvatar fills those lists from the JSON, and DressAvatar applies them
 * either as mesh children through SetAppearance or as a material array on a group renderer.
 * TryItOn, TakeItOff and WardrobeChange edit the lists and then dress again, and DressAvatar(int)
 * finishes groups that were waiting for a bundle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RootMotion.FinalIK;
using RootMotion.Demos;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.UI;
using PelriRa.Head;

public class Actor
{
	/// <summary>
	/// Flag bits for iBits, combined with Set, Clear and IsSet. The properties below test the
	/// literals 1, 2 and 4, which match ciIsTheStar, ciIsFemale and ciNPC. The constructor's
	/// literal 33 is ciIsTheStar | ciIsMobile.
	/// </summary>
	public const int ciIsTheStar = 1;

	public const int ciIsFemale = 2;

	public const int ciNPC = 4;

	public const int ciLoading = 8;

	public const int ciIsLayered = 16;

	public const int ciIsMobile = 32;

	private const int ciTextureIndex = 0;

	private const int ciColorIndex = 1;

	private const int ciPatternIndex = 2;

	public GameObject go;

	/// <summary>
	/// Bit set of the ci flags, starting at 0, so an actor reads as male and human until the
	/// constructor sets bits.
	/// </summary>
	public int iBits;

	public SurrealNavAgent scriptMovement;

	/// <summary>
	/// Pack names, each followed by '|', with a leading '|'. It starts as "|", so a lookup of
	/// "|name|" matches whole names only.
	/// </summary>
	private string strAnimationPacksLoaded;

	private string strPendingAnimation;

	private string strJSON;

	/// <summary>
	/// Holds only "female" or "male": any other gender value in the JSON, including a missing one,
	/// becomes "male".
	/// </summary>
	private string strGender;

	/// <summary>
	/// Sum of iChildren over all layer groups, recomputed in AssembleAvatar on the non-fuse path.
	/// </summary>
	private int iMaxLayersDefined;

	/// <summary>
	/// One list per layer group, indexed by group number (ActorLayer.ParentNumber), with the array
	/// length equal to aLayerGroups.Length. A garment belongs in the list of its layer's parent
	/// group.
	/// </summary>
	public List<Garment>[] alistGarments;

	/// <summary>
	/// Reset at the start of each dressing pass and raised again by any garment still reporting
	/// WaitingForBundle. DressAvatar(GameObject,int) does nothing while it is false.
	/// </summary>
	private bool bWaitingForABundle;

	/// <summary>
	/// Ten head and four body morph weights. PrepareAvatar fills them with 1, ExtractMorphRange
	/// overwrites some, and they are applied through Morph.UpdateObjectMorph.
	/// </summary>
	private float[] afHeadMorph;

	private float[] afBodyMorph;

	/// <summary>
	/// Built once by BuildLayerControls and shared by all actors. Null means not yet built, which
	/// FindLayer and the constructor check before use.
	/// </summary>
	public static ActorLayerGroup[] aLayerGroups;

	/// <summary>
	/// Every layer of every group in one flat array. A layer's index is its global number, and each
	/// group's layers occupy a contiguous run of indices.
	/// </summary>
	public static ActorLayer[] aLayers;

	public AvatarDetails.AvatarDetail avi;

	private const float cfEyeSpecularColorValue = 0.118f;

	private const string cstrShirtCamTextureLocation = "UserTextureShirtCam";

	/// <summary>
	/// The last dress code passed to DressAvatar(GameObject,string,bool), including "*" from
	/// TryItOn.
	/// </summary>
	public string LastDressCode = string.Empty;

	/// <summary>
	/// When not empty, AssembleAvatar uses this as the star's fuse avatar name and object name
	/// instead of a gender default.
	/// </summary>
	public static string PreselectedVRAvi = string.Empty;

	/// <summary>
	/// Written into a group's list by TryItOn at the index of a dress found while a bottom is being
	/// tried on.
	/// </summary>
	public Garment defaultTop;

	public Garment defaultBottom;

	/// <summary>
	/// Static, so the path rewrite in SetAppearance happens once per process, for the first
	/// matching mesh path across all actors.
	/// </summary>
	private static bool bDoneItOnce = false;

	/// <summary>
	/// While true, AssembleAvatar replaces an empty heritage with "base" and a complexion outside
	/// 1..6 with 2.
	/// </summary>
	private bool bUseSafetyDefaults = true;

	public bool IsTheStar
	{
		get
		{
			return (iBits & 1) > 0;
		}
	}

	/// <summary>
	/// Male is simply the absence of bit 2, so any actor without the female bit counts as male.
	/// </summary>
	public bool IsMale
	{
		get
		{
			return (iBits & 2) == 0;
		}
	}

	public bool IsFemale
	{
		get
		{
			return (iBits & 2) > 0;
		}
	}

	public string Gender
	{
		get
		{
			return strGender;
		}
	}

	public string JSON
	{
		get
		{
			return strJSON;
		}
	}

	public bool IsWaitingForBundles
	{
		get
		{
			return bWaitingForABundle;
		}
	}

	public void Set(int iFlag)
	{
		iBits |= iFlag;
	}

	public void Clear(int iFlag)
	{
		iBits &= ~iFlag;
	}

	/// <summary>
	/// True only when every bit of iFlag is set. For example, IsSet(33) needs both the star bit and
	/// the mobile bit.
	/// </summary>
	public bool IsSet(int iFlag)
	{
		return (iBits & iFlag) == iFlag;
	}

	/// <summary>
	/// Human means bit 4 (ciNPC) is clear. The constructor leaves it clear for the star and for
	/// actors whose role is exactly "Player".
	/// </summary>
	public bool IsAHuman
	{
		get
		{
			return (iBits & 4) == 0;
		}
	}

	public bool IsAnNPC
	{
		get
		{
			return (iBits & 4) > 0;
		}
	}

	/// <summary>
	/// Builds the static layer tables first if needed, then searches for the name with an exact,
	/// case-sensitive comparison.
	/// </summary>
	public static ActorLayer FindLayer(string strLayer)
	{
		int iLayer = 0;
		return FindLayer(strLayer, out iLayer);
	}

	/// <summary>
	/// Linear scan that stops at the first layer whose name matches. Returns null with iLayer -1
	/// when no layer has that name.
	/// </summary>
	public static ActorLayer FindLayer(string strLayer, out int iLayer)
	{
		ActorLayer result = null;
		iLayer = -1;
		if (aLayerGroups == null)
		{
			BuildLayerControls();
		}
		for (int i = 0; i < aLayers.Length; i++)
		{
			if (aLayers[i].Name == strLayer)
			{
				result = aLayers[i];
				iLayer = i;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Builds parent_gender_layer plus suffix, using "shared" as the gender for gender-neutral
	/// layers. For example, layer "x" under parent "p" with gender "female" and suffix "3" gives
	/// "p_female_x3". Returns an empty string for an unknown layer.
	/// </summary>
	public static string BuildLayerTextureName(string strLayer, string strGender, string strSuffix)
	{
		string strName = string.Empty;
		ActorLayer actorLayer = FindLayer(strLayer);
		if (actorLayer != null)
		{
			if (actorLayer.IsGenderNeutral)
			{
				strGender = "shared";
			}
			strName = actorLayer.ParentName + "_" + strGender + "_" + actorLayer.Name + strSuffix;
		}
		return strName;
	}

	/// <summary>
	/// The garment lists must exist before AssembleAvatar runs, because it adds garments to them by
	/// group index. If the Json built before the try block throws, the exception leaves the
	/// constructor.
	/// </summary>
	public Actor(GameObject goAvatarHolder, string strJSON, bool bIsTheStar)
	{
		if (aLayerGroups == null)
		{
			BuildLayerControls();
		}
		alistGarments = new List<Garment>[aLayerGroups.Length];
		for (int i = 0; i < aLayerGroups.Length; i++)
		{
			alistGarments[i] = new List<Garment>();
		}
		this.strJSON = strJSON;
		Json json = new Json(strJSON);
		try
		{
			JsonReader jsonReader = new JsonReader(strJSON);
			avi = jsonReader.Deserialize<AvatarDetails.AvatarDetail>();
			// For the star, bTracked records whether an OVR tracker exists and is present or
			// enabled. PrepareFuseAvatar disables the Leap motion component when it is false.
			if (bIsTheStar)
			{
				avi.bTracked = OVRManager.tracker != null;
				if (avi.bTracked)
				{
					avi.bTracked = OVRManager.tracker.isPresent || OVRManager.tracker.isEnabled;
				}
			}
		}
		catch
		{

			// On a parse failure, an empty avi with the JSON's gender is used when none was read,
			// and the JSON is logged.
			if (avi == null)
			{
				avi = new AvatarDetails.AvatarDetail();
				avi.heritage = string.Empty;
				avi.gender = (json.Get("gender", string.Empty) == "female") ? "female" : "male";
			}
			Debug.LogError("avatar could not be deserialized for " + strJSON + " at " + DateTime.Now);
		}
		string strName = json.Get("name", string.Empty);
		strGender = json.Get("gender", string.Empty);
		if (strGender != "female")
		{
			strGender = "male";
		}
		string strRole = json.Get("role", string.Empty);
		// The star gets the star and mobile bits and is never marked as an NPC. Any other actor
		// whose role is not exactly "Player" is an NPC, including one with no role.
		if (bIsTheStar)
		{
			iBits |= 33;
			Debug.Log(strJSON);
		}
		else if (strRole != "Player")
		{
			iBits |= 4;
		}
		if (strGender == "female")
		{
			iBits |= 2;
		}
		// A child of the holder with the avatar's name is reused as is. In that case
		// AssembleAvatar never runs, so no garments are read from the JSON and alistGarments stays
		// empty. An empty name always assembles a new avatar.
		if (goAvatarHolder != null && strName != string.Empty)
		{
			Transform trExisting = goAvatarHolder.transform.FindChild(strName);
			if (trExisting != null)
			{
				go = trExisting.gameObject;
			}
		}
		if (go == null)
		{
			go = AssembleAvatar(strName, json, avi, bIsTheStar);
		}
		if (goAvatarHolder != null && go != null)
		{
			go.transform.parent = goAvatarHolder.transform;
		}
		// Resets the pack list to its empty form, keeping the leading bar that the "|name|" lookup
		// relies on.
		strAnimationPacksLoaded = "|";
		string strDefaultTop = "\"top\":{";
		string strTexture = "\"t\":\"clothing_female_top5_shirt0\"";
		string strMesh = "\"m\":\"female_tops_1-13/top5\"";
		string strColor = "\"c\":\"#FFFFFF\"";
		if (strGender.ToLower().StartsWith("m"))
		{
			strTexture = "\"t\":\"clothing_male_top7_shirt0\"";
			strMesh = "\"m\":\"male_tops_1-10/top7\"";
		}
		strDefaultTop = strDefaultTop + strTexture + "," + strMesh + "," + strColor + "}";
	}

	public void AddWayPoint(Vector3 v3Dest, Vector3 v3Facing)
	{
	}

	public void Goto(Vector3 v3Dest, Vector3 v3Facing, string strAnimation, int iFrame, Action action, Action<float> onAnimationStarted)
	{
	}

	/// <summary>
	/// Returns true when the name is already recorded between bars. For example, after
	/// AddAnimationPack("a") the list is "|a|", so "a" gives true and "ab" gives false.
	/// </summary>
	public bool NeedsAnimationPack(string strAnimationPack)
	{
		return strAnimationPacksLoaded.Contains("|" + strAnimationPack + "|");
	}

	/// <summary>
	/// Appends without checking for duplicates. The trailing bar keeps the "|name|" pattern valid
	/// for the next name.
	/// </summary>
	public void AddAnimationPack(string strAnimationPack)
	{
		strAnimationPacksLoaded = strAnimationPacksLoaded + strAnimationPack + "|";
	}

	/// <summary>
	/// Reads the AvatarLayerDefinitions resource, where the avatar node holds one child per group
	/// and each group has an optional layers child. The first pass creates the groups and gives
	/// each group its run of global layer indices. The second pass creates the ActorLayer objects
	/// in the same order so that their indices match. The statics are only assigned when at least
	/// one layer exists; otherwise they stay null and later callers rebuild.
	/// </summary>
	private static void BuildLayerControls()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("json/AvatarLayerDefinitions");
		int nodeIndex = 0;
		Json json = new Json(textAsset.text);
		if (json.Get("avatar.node()", ref nodeIndex))
		{
			int iGroupCount = json.GetChildCount(nodeIndex);
			if (iGroupCount > 0)
			{
				int iLayerCount = 0;
				ActorLayerGroup[] aNewGroups = new ActorLayerGroup[iGroupCount];
				nodeIndex = json.GetFirstChild(nodeIndex);
				for (int i = 0; i < iGroupCount; i++)
				{
					ActorLayerGroup actorLayerGroup = new ActorLayerGroup(json, nodeIndex);
					int nodeLayers = 0;
					if (json.FindChild(nodeIndex, "layers", ref nodeLayers))
					{
						int iGroupLayerCount = json.GetChildCount(nodeLayers);
						if (iGroupLayerCount > 0)
						{
							// iLayerCount is the global index of this group's first layer. It only
							// advances for groups that have layers.
							actorLayerGroup.SetChildren(iLayerCount, iGroupLayerCount, nodeLayers);
							iLayerCount += iGroupLayerCount;
						}
					}
					// A group without layers is kept too, so every slot holds a group.
					aNewGroups[i] = actorLayerGroup;
					nodeIndex = json.GetNextSibling(nodeIndex);
				}
				if (iLayerCount > 0)
				{
					// The walk follows the same group order and sibling order as the counting
					// pass, so iLayer reproduces the starting index each group was given through
					// SetChildren.
					int iLayer = 0;
					ActorLayer[] aNewLayers = new ActorLayer[iLayerCount];
					for (int j = 0; j < aNewGroups.Length; j++)
					{
						nodeIndex = json.GetFirstChild(aNewGroups[j].NodeLayers);
						while (json.NodeIsValid(nodeIndex))
						{
							aNewLayers[iLayer] = new ActorLayer(iLayer, aNewGroups[j], j, json, nodeIndex);
							aNewGroups[j].AddChildName(aNewLayers[iLayer++].Name);
							nodeIndex = json.GetNextSibling(nodeIndex);
						}
					}
					aLayerGroups = aNewGroups;
					aLayers = aNewLayers;
				}
				// Runs after every group has collected its child names through AddChildName. Each
				// coverable layer's obscuring list is then passed through every group's
				// ReplaceMeWithMyChildren.
				for (int k = 0; k < iLayerCount; k++)
				{
					if (aLayers[k].IsCoverable)
					{
						for (int l = 0; l < aNewGroups.Length; l++)
						{
							aLayerGroups[l].ReplaceMeWithMyChildren(ref aLayers[k].strOtherLayersThatObscure);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Re-checks every garment against the new code, then dresses through DressAvatar(go, 0), which
	/// only acts while bWaitingForABundle is set. The new code is not stored in LastDressCode here.
	/// </summary>
	public void WardrobeChange(string strNewDressCode)
	{
		for (int i = 0; i < alistGarments.Length; i++)
		{
			foreach (Garment item in alistGarments[i])
			{
				item.CheckGarmentMeetsDresscode(strNewDressCode);
			}
		}
		DressAvatar(go, 0);
	}

	/// <summary>
	/// Adds garmentNew to its group, either as a preview (bPutOn false) or as worn (bPutOn true),
	/// then dresses with the code "*". A garment whose layer is outside aLayers is ignored. A
	/// single scan over every garment in every group handles same-layer clashes, dress and bottom
	/// interplay, obscuring and the insert point.
	/// </summary>
	public void TryItOn(Garment garmentNew, bool bPutOn = false, bool bAlreadyOnActor = false)
	{
		bool bReplacingDress = false;
		int layer = garmentNew.Layer;
		if (layer >= 0 && layer < aLayers.Length)
		{
			int iInsertAt = -1;
			int iDressIndex = -1;
			int iIndexInGroup = 0;
			ActorLayer actorLayer = aLayers[layer];
			string strOtherLayersThatObscure = actorLayer.strOtherLayersThatObscure;
			bool isStackable = actorLayer.IsStackable;
			bool isCoverable = actorLayer.IsCoverable;
			int parentNumber = actorLayer.ParentNumber;
			List<Garment> listGroup = alistGarments[parentNumber];
			for (int i = 0; i < alistGarments.Length; i++)
			{
				for (int j = 0; j < alistGarments[i].Count; j++)
				{
					Garment garment = alistGarments[i][j];
					if (garment.Layer == layer)
					{
						if (!isStackable)
						{
							// Disable(2) here pairs with ClearStatus(2) further down, so a garment
							// hidden in one try-on can be shown again in a later one.
							garment.Disable(2);
						}
						// When putting on, iInsertAt ends up as the index j of the last same-layer
						// garment found in the scan.
						if (bPutOn)
						{
							iInsertAt = j;
						}
						// Swapping a dress for a garment that is not a dress sets bReplacingDress,
						// which re-enables bottoms that a dress had disabled before. A garment of
						// texture "0" (none, as no tattoo) has no detailed name.
						if (garment.strDetailedName != null && garment.strDetailedName.Contains("dress") && !garmentNew.strDetailedName.Contains("dress"))
						{
							bReplacingDress = true;
						}
					}
					else if (garmentNew.strDetailedName != null)
					{
						// A new dress (detailed name containing "dress" but not "pants") disables
						// every other garment whose name contains "bottom", in any group.
						if (garmentNew.strDetailedName.Contains("dress") && !garmentNew.strDetailedName.Contains("pants"))
						{
							if (garment.strName.ToLower().Contains("bottom"))
							{
								garment.Disable(2);
							}
						}
						else if (garmentNew.strName.ToLower().Contains("bottom"))
						{
							if (bReplacingDress)
							{
								garment.ClearStatus(2);
							}
							else if (garment.strDetailedName != null && garment.strDetailedName.Contains("dress"))
							{
								iDressIndex = j;
							}
						}
					}
					// For a coverable layer, every garment in every group is offered
					// RemoveIfObscures with that layer's obscuring list.
					if (isCoverable)
					{
						garment.RemoveIfObscures(strOtherLayersThatObscure);
					}
					// When previewing, the insert point is the first garment in the same group
					// with a higher layer. This keeps the list sorted: for layers [1,3,5] and a
					// new layer 4, iInsertAt is 2.
					if (iInsertAt < 0 && parentNumber == i && garment.Layer > layer && !bPutOn)
					{
						iInsertAt = iIndexInGroup;
					}
					// Counts only in preview mode and is reset after each group, so it is the
					// position within group i.
					if (!bPutOn)
					{
						iIndexInGroup++;
					}
				}
				iIndexInGroup = 0;
			}
			// With no match the garment goes to the end of its group. For a put-on with no
			// same-layer garment, this makes the branch below append it.
			if (iInsertAt < 0)
			{
				iInsertAt = listGroup.Count;
			}
			if (!bPutOn)
			{
				// The garment is marked as being tried on before it is inserted, so the
				// DressAvatar call below sees it in that state.
				garmentNew.TryingItOn();
				if (iInsertAt >= listGroup.Count)
				{
					listGroup.Add(garmentNew);
				}
				else
				{
					listGroup.Insert(iInsertAt, garmentNew);
				}
			}
			else if (iInsertAt >= 0)
			{
				if (iInsertAt >= listGroup.Count)
				{
					listGroup.Add(garmentNew);
				}
				else if (isStackable)
				{
					listGroup.Insert(iInsertAt, garmentNew);
				}
				else
				{
					// On a non-stackable layer, putting a garment on overwrites the existing
					// garment at iInsertAt instead of adding a second one.
					listGroup[iInsertAt] = garmentNew;
				}
				// A copy is iterated because garments are removed from listGroup inside the loop.
				List<Garment> listCopy = new List<Garment>(listGroup);
				// Putting on "body_shared_tattoo0" removes every other tattoo from the group,
				// along with any same-layer garment that has no detailed name.
				if (garmentNew.strDetailedName == "body_shared_tattoo0")
				{
					foreach (Garment garmentOther in listCopy)
					{
						if (garmentOther.strDetailedName != null)
						{
							if (garmentOther.strDetailedName.Contains("tattoo") && garmentOther.strDetailedName != "body_shared_tattoo0")
							{
								listGroup.Remove(garmentOther);
							}
						}
						else if (garmentOther.Layer == garmentNew.Layer && garmentNew != garmentOther)
						{
							listGroup.Remove(garmentOther);
						}
					}
				}
				if (garmentNew.PutItBackTheWayItWas())
				{
					garmentNew.PutItBackTheWayItWas();
				}
			}
			if (iDressIndex >= 0)
			{
				listGroup[iDressIndex] = defaultTop;
			}
			// The dress code "*" is recorded in LastDressCode, and bTryingOn is true only for
			// previews.
			DressAvatar(go, "*", !bPutOn);
		}
	}

	/// <summary>
	/// Asks each garment whether PutItBackTheWayItWas applies. The last one in group and list order
	/// that returns true is removed from its layer's group list. The avatar is then dressed with
	/// Surreal.SceneDressCode, even when no garment was removed.
	/// </summary>
	public void TakeItOff()
	{
		Garment garmentOff = null;
		for (int i = 0; i < alistGarments.Length; i++)
		{
			foreach (Garment garment in alistGarments[i])
			{
				if (garment.PutItBackTheWayItWas())
				{
					garmentOff = garment;
				}
			}
		}
		if (garmentOff != null)
		{
			int parentNumber = aLayers[garmentOff.Layer].ParentNumber;
			alistGarments[parentNumber].Remove(garmentOff);
		}
		DressAvatar(go, Surreal.SceneDressCode);
	}

	/// <summary>
	/// Hosts a GUIText with the avatar's name on a cube whose renderer and collider are disabled.
	/// LabelManager is given the avatar transform, a vertical offset of 2.2 and the text, and the
	/// label is parented to the main camera.
	/// </summary>
	public void CreateLabel(GameObject goAvatar)
	{
		GameObject goLabel = GameObject.CreatePrimitive(PrimitiveType.Cube);
		if (goLabel != null)
		{
			goLabel.GetComponent<Renderer>().enabled = false;
			goLabel.GetComponent<Collider>().enabled = false;
			string strName = goAvatar.name;
			goLabel.name = "label" + strName;
			GUIText gtLabel = (GUIText)goLabel.AddComponent(typeof(GUIText));
			gtLabel.anchor = TextAnchor.UpperCenter;
			gtLabel.alignment = TextAlignment.Center;
			gtLabel.font = Surreal.fontMain;
			gtLabel.fontSize = 20;
			gtLabel.text = strName;
			LabelManager labelManager = goLabel.AddComponent<LabelManager>();
			labelManager.target = goAvatar.transform;
			labelManager.offset.y = 2.2f;
			labelManager.gt = gtLabel;
			goLabel.transform.parent = Camera.main.transform;
		}
	}

	public void Destroy(UnityEngine.Object obj)
	{
		// With allowDestroyingAssets set to true, an asset passed in is destroyed as well, not
		// only a scene instance.
		UnityEngine.Object.DestroyImmediate(obj, true);
	}

	/// <summary>
	/// Recursive, so every descendant of go ends up on iLayer.
	/// </summary>
	private void SetObjectLayer(GameObject go, int iLayer)
	{
		go.layer = iLayer;
		foreach (Transform trChild in go.transform)
		{
			SetObjectLayer(trChild.gameObject, iLayer);
		}
	}

	private bool GetLayerName(int iLayer, out string strName)
	{
		bool result = false;
		strName = string.Empty;
		if (iLayer >= 0 && iLayer < aLayers.Length)
		{
			strName = aLayers[iLayer].Name;
			result = true;
		}
		return result;
	}

	private bool PetsAllowed()
	{
		bool result = false;
		if (Application.loadedLevelName.ToLower().Contains("store") || Application.loadedLevelName == "aqua" || Application.loadedLevelName == "persephone" || Application.loadedLevelName.Contains("corridor"))
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Only an avatar object named "suzie" gets a pet. The pet type follows the path text: a dragon
	/// gets a DragonFollowOwner, and a dino reuses or adds a FollowHumanForSmallDinos, each pointed
	/// at goPlayer.
	/// </summary>
	private GameObject[] PrepareAvatarPets(GameObject goPlayer)
	{
		List<GameObject> listPets = new List<GameObject>();
		if (goPlayer != null && goPlayer.name == "suzie")
		{
			string strPetPath = "bundle0/pets/dino";
			strPetPath = "bundle0/pets/dragon";
			GameObject goPetPrefab = (GameObject)Surreal.ResourcesLoad(strPetPath);
			if (goPetPrefab != null)
			{
				GameObject goPet = UnityEngine.Object.Instantiate(goPetPrefab);
				if (goPet != null)
				{
					if (strPetPath.ToLower().Contains("dragon"))
					{
						DragonFollowOwner dragonFollowOwner = goPet.AddComponent<DragonFollowOwner>();
						if (dragonFollowOwner != null)
						{
							dragonFollowOwner.goOwner = goPlayer;
						}
					}
					else if (strPetPath.ToLower().Contains("dino"))
					{
						FollowHumanForSmallDinos followHumanForSmallDinos = goPet.GetComponent<FollowHumanForSmallDinos>();
						if (followHumanForSmallDinos == null)
						{
							followHumanForSmallDinos = goPet.AddComponent<FollowHumanForSmallDinos>();
						}
						if (followHumanForSmallDinos != null)
						{
							followHumanForSmallDinos.PetFeatureOn = true;
							followHumanForSmallDinos.TargetObj = goPlayer.transform;
						}
					}
					listPets.Add(goPet);
				}
			}
		}
		return listPets.ToArray();
	}

	/// <summary>
	/// Resets every morph weight to 1 before ExtractMorphRange overwrites some of them. An empty
	/// prefab path falls back to the gender's character, and "_highpoly_fbx" is always appended;
	/// for example, a female gets "bundle0/characters/female_highpoly_fbx".
	/// </summary>
	private GameObject PrepareAvatar(string strPrefab)
	{
		afHeadMorph = new float[10];
		afBodyMorph = new float[4];
		for (int i = 0; i < afHeadMorph.Length; i++)
		{
			afHeadMorph[i] = 1f;
		}
		for (int j = 0; j < afBodyMorph.Length; j++)
		{
			afBodyMorph[j] = 1f;
		}
		if (strPrefab == null || strPrefab == string.Empty)
		{
			strPrefab = "bundle0/characters/" + strGender;
		}
		strPrefab += "_highpoly_fbx";
		GameObject goPrefab = (GameObject)Surreal.ResourcesLoad(strPrefab);
		return UnityEngine.Object.Instantiate(goPrefab);
	}

	/// <summary>
	/// The prefab path is democharacters/prefabs/&lt;gender&gt;/ plus the second dash-separated
	/// part of the heritage, or the avatar name when the heritage has no dash. For example,
	/// heritage "fuse-x" for a male gives democharacters/prefabs/male/x. A child of the AvatarCache
	/// object with the avatar's name is reused and its cached Animator re-enabled. The prefab is
	/// loaded and instantiated only when no cached avatar is found.
	/// </summary>
	private GameObject PrepareFuseAvatar(AvatarDetails.AvatarDetail avi)
	{
		string strPrefabPath = "democharacters/prefabs/" + avi.gender;
		string[] astrHeritage = avi.heritage.Split('-');
		if (astrHeritage.Length < 2)
		{
			strPrefabPath = strPrefabPath + "/" + avi.name;
		}
		else
		{
			strPrefabPath = strPrefabPath + "/" + astrHeritage[1];
		}
		GameObject goCache = GameObject.Find("AvatarCache");
		GameObject goAvatar = null;
		GameObject goPrefab = null;
		if (goCache != null)
		{
			Transform trCached = goCache.transform.Find(avi.name);
			if (trCached != null)
			{
				foreach (Animator animator in goCache.GetComponent<AvatarCache>().OurCachedAvis)
				{
					if (animator.name == avi.name)
					{
						animator.enabled = true;
						break;
					}
				}
				goAvatar = trCached.gameObject;
			}
		}
		if (goAvatar == null)
		{
			goPrefab = (GameObject)Surreal.ResourcesLoad(strPrefabPath);
		}
		FullBodyBipedIK fullBodyBipedIK = null;
		FBBIKLeapMotion fBBIKLeapMotion = null;
		if (goPrefab == null)
		{
			if (goAvatar != null)
			{
			}
		}
		else
		{
			goAvatar = UnityEngine.Object.Instantiate(goPrefab);
		}
		if (goAvatar != null)
		{
			// The avatar must carry a HeadFollow component, whose fbb and fbleap fields supply the
			// IK components used below.
			fullBodyBipedIK = goAvatar.GetComponent<HeadFollow>().fbb;
			fBBIKLeapMotion = goAvatar.GetComponent<HeadFollow>().fbleap;
			if (fullBodyBipedIK != null)
			{
				fullBodyBipedIK.enabled = true;
				// When Hotspot.hotSunavi exists and has a different name, this avatar's IK runs at
				// full position weight with a single solver iteration.
				if (Hotspot.hotSunavi != null && Hotspot.hotSunavi.name != avi.name)
				{
					fullBodyBipedIK.solver.IKPositionWeight = 1f;
					fullBodyBipedIK.solver.iterations = 1;
				}
			}
		}
		if (!avi.bTracked && goAvatar != null && fBBIKLeapMotion != null)
		{
			fBBIKLeapMotion.enabled = false;
		}
		return goAvatar;
	}

	/// <summary>
	/// Takes one of three paths: the star with a fuse avatar selected, a non-fuse heritage built
	/// from a character prefab with morphs, facial features and garments from the JSON, or a fuse
	/// heritage through PrepareFuseAvatar. All three then share the layer, animator, movement and
	/// dressing steps.
	/// </summary>
	public GameObject AssembleAvatar(string strAvatarName, Json json, AvatarDetails.AvatarDetail avi, bool bIsStar)
	{
		GameObject goAvatar = null;
		if (bIsStar && AssetLoaderOptions.FuseAvatarSelected)
		{
			// The name read from the JSON is kept so the object gets it back unless a preselected
			// VR avatar was used. With no preselection, TestUserGenderStatic picks a default
			// avatar and gender; with one, only the gender is taken from it.
			string strJsonName = avi.name;
			avi.name = Actor.PreselectedVRAvi;
			if (avi.name == string.Empty)
			{
				if (AssetLoaderOptions.TestUserGenderStatic == "male")
				{
					avi.gender = "male";
					avi.name = "vr_leap_male_05";
				}
				else
				{
					avi.gender = "female";
					avi.name = "vr_leap_female_04";
				}
			}
			else
			{
				avi.gender = AssetLoaderOptions.TestUserGenderStatic;
			}
			goAvatar = PrepareFuseAvatar(avi);
			if (goAvatar != null)
			{
				Debug.LogError("AVATAR LOADED SUCCESSFULLY");
				goAvatar.name = ((Actor.PreselectedVRAvi == string.Empty) ? strJsonName : avi.name);
			}
		}
		else if (!avi.heritage.Contains("fuse"))
		{
			goAvatar = PrepareAvatar(json.Get("prefab", string.Empty));
			if (strAvatarName == string.Empty)
			{
				strAvatarName = ((!(strGender == "male")) ? "JaneDoe" : "JohnDoe");
			}
			goAvatar.name = strAvatarName;
			// In each pair, negative values go, negated, to the first index and positive values to
			// the second. For example, facemorph -30 sets afHeadMorph[5] to 30, and facemorph 40
			// sets afHeadMorph[4] to 40.
			ExtractMorphRange(json, "facemorph", ref afHeadMorph, 5u, 4u);
			ExtractMorphRange(json, "mouthmorph", ref afHeadMorph, 6u, 7u);
			ExtractMorphRange(json, "nosemorph", ref afHeadMorph, 8u, 9u);
			ExtractMorphRange(json, "sizemorph", ref afBodyMorph, 0u, 1u);
			ExtractMorphRange(json, "musclemorph", ref afBodyMorph, 2u);
			if (strGender == "female")
			{
				ExtractMorphRange(json, "sexualmorph", ref afBodyMorph, 3u);
			}
			string strHeritage = json.Get("heritage", string.Empty);
			if (bUseSafetyDefaults && strHeritage == string.Empty)
			{
				strHeritage = "base";
			}
			Morph.MorphForHeritageChange(strHeritage, ref afHeadMorph);
			Morph.UpdateObjectMorph(goAvatar, "head", afHeadMorph);
			Morph.UpdateObjectMorph(goAvatar, "body", afBodyMorph);
			GameObject goHead = goAvatar.transform.Find("head").gameObject;
			// The star's own head is hidden when an Oculus is present; eyes and facial features
			// are hidden the same way in their own methods.
			if (IsTheStar && SurrealLocationManager.IsOculusPresent())
			{
				goHead.GetComponent<Renderer>().enabled = false;
			}
			int iComplexion = 0;
			json.Get("complexion", ref iComplexion);
			if (bUseSafetyDefaults && (iComplexion < 1 || iComplexion > 6))
			{
				iComplexion = 2;
			}
			iMaxLayersDefined = 0;
			for (int i = 0; i < aLayerGroups.Length; i++)
			{
				iMaxLayersDefined += aLayerGroups[i].iChildren;
			}
			int iNodeGroup = 0;
			AddEyes(goAvatar, json);
			AddPairedFacialFeatures(goAvatar, "teeth", "teeth_upper", "teeth_lower", new UnityEngine.Color(1f, 0.949f, 0.902f));
			// Each group found under the root node by its JsonPath is searched for each of its
			// layers, from iFirstChild to iLastChild. A layer node of type 4 is read as a list of
			// garments, types 5 to 7 yield none, and any other type yields one garment. All of
			// them go into group i's list.
			for (int i = 0; i < aLayerGroups.Length; i++)
			{
				if (!json.FindChild(0, aLayerGroups[i].JsonPath, ref iNodeGroup))
				{
					continue;
				}
				for (int j = aLayerGroups[i].iFirstChild; j <= aLayerGroups[i].iLastChild; j++)
				{
					int iNodeLayer = 0;
					int iGarments = 1;
					if (json.FindChild(iNodeGroup, aLayers[j].JsonPath, ref iNodeLayer))
					{
						switch (json.GetType(iNodeLayer))
						{
							case 4:
								iGarments = json.GetChildCount(iNodeLayer);
								iNodeLayer = json.GetFirstChild(iNodeLayer);
								break;
							case 5:
							case 6:
							case 7:
								iGarments = 0;
								break;
						}
						// The pre-decrement runs the body iGarments times. For example, an array of
						// 3 adds three garments, and the loop stops early if a sibling is invalid.
						while (--iGarments >= 0 && json.NodeIsValid(iNodeLayer))
						{
							alistGarments[i].Add(new Garment(json, iNodeLayer, aLayers[j], strGender));
							if (iGarments > 0)
							{
								iNodeLayer = json.GetNextSibling(iNodeLayer);
							}
						}
					}
				}
			}
		}
		else
		{
			goAvatar = PrepareFuseAvatar(avi);
			if (goAvatar)
			{
				goAvatar.name = avi.name;
			}
		}
		if (goAvatar != null)
		{
			// Puts the whole hierarchy on layer 12, the same layer SetAppearance gives worn
			// meshes.
			SetObjectLayer(goAvatar, 12);
			goAvatar.transform.position = new Vector3(goAvatar.transform.position.x, goAvatar.transform.position.y - 0.2f, goAvatar.transform.position.z);
			goAvatar.transform.position = new Vector3(goAvatar.transform.position.x, goAvatar.transform.position.y + 0.2f, goAvatar.transform.position.z);
			// Uses avi.gender when it differs from strGender. On the fuse star path, avi.gender
			// was set from TestUserGenderStatic rather than from the JSON.
			string t_gender=this.Gender;
			if (this.Gender != avi.gender) {
				t_gender = avi.gender;	
			}
			AssetBundleLoader.SetAnimatorController(goAvatar, t_gender, avi.heritage.Contains("fuse") || (bIsStar && AssetLoaderOptions.FuseAvatarSelected));
			scriptMovement = goAvatar.GetComponent<SurrealNavAgent>();
			if (scriptMovement != null)
			{
				scriptMovement.bIsStar = IsTheStar;
				scriptMovement.bIsAnNPC = IsAnNPC;
				scriptMovement.bIsFemale = IsFemale;
				scriptMovement.strRole = json.Get("role", string.Empty);
				if (avi.heritage.Contains("fuse") || (bIsStar && AssetLoaderOptions.FuseAvatarSelected))
				{
					scriptMovement.bIsFuse = true;
				}
			}
			// Only non-fuse avatars are dressed, because fuse avatars have no garments read into
			// alistGarments.
			if (!avi.heritage.Contains("fuse") && (!bIsStar || !AssetLoaderOptions.FuseAvatarSelected))
			{
				DressAvatar(goAvatar, Surreal.SceneDressCode);
			}
			PrepareAvatarPets(goAvatar);
		}
		return goAvatar;
	}

	/// <summary>
	/// Applies every group. Mesh groups go through SetAppearance per garment, and texture groups
	/// get a material array built from their ready garments. bWaitingForABundle is reset, then
	/// raised again by any garment still waiting. Always returns true.
	/// </summary>
	public bool DressAvatar(GameObject goAvatar, string strTempDressCode, bool bTryingOn = false)
	{
		bWaitingForABundle = false;
		LastDressCode = strTempDressCode;
		for (int i = 0; i < aLayerGroups.Length; i++)
		{
			List<Garment> listGroup = alistGarments[i];

			if (aLayerGroups[i].UsesMeshes)
			{
				bool bHasDress = false;
				foreach (Garment garment in listGroup)
				{
					garment.CheckGarmentMeetsDresscode(strTempDressCode);
					if (garment.IsDress)
					{
						bHasDress = true;
					}
					SetAppearance(goAvatar, aLayerGroups[i].Name, garment, afBodyMorph, 0, bTryingOn);
					if (garment.WaitingForBundle)
					{
						bWaitingForABundle = true;
					}
				}
				// A dress in a mesh group triggers a second pass that re-checks each clothing
				// garment with bHasDress true and applies it again.
				if (bHasDress)
				{
					foreach (Garment garment in listGroup)
					{
						if (garment.IsClothing)
						{
							garment.CheckGarmentMeetsDresscode(strTempDressCode, bHasDress);
							SetAppearance(goAvatar, aLayerGroups[i].Name, garment, afBodyMorph, 0, bTryingOn);
						}
					}
				}
				// Children of the group object whose names start with no garment's strName are
				// deactivated. For example, a garment named "top" keeps both "top5" and "top7"
				// active.
				Transform trGroup = goAvatar.transform.FindChild(aLayerGroups[i].JsonPath);
				if (trGroup != null)
				{
					foreach (Transform trMesh in trGroup)
					{
						bool bMatched = false;
						foreach (Garment garment in listGroup)
						{
							if (trMesh.name.StartsWith(garment.strName))
							{
								bMatched = true;
							}
							else
							{
							}
						}
						if (!bMatched)
						{
							trMesh.gameObject.SetActive(false);
						}
					}
				}
				continue;
			}
			int iReady = 0;
			foreach (Garment garment in listGroup)
			{
				garment.CheckGarmentMeetsDresscode(strTempDressCode);
				if (garment.ReadyToWear)
				{
					iReady++;
				}
				if (garment.WaitingForBundle)
				{
					bWaitingForABundle = true;
				}
			}
			// One slot per ready garment, filled in list order, so the renderer's material order
			// follows the order of garments in the group.
			UnityEngine.Material[] aMaterials = new UnityEngine.Material[iReady];
			int iMaterial = 0;
			foreach (Garment garment in listGroup)
			{
				if (garment.ReadyToWear)
				{
					foreach (UnityEngine.Material material in garment.WeaveTheGarment())
					{
						aMaterials[iMaterial++] = material;
					}
				}
			}
			// The group needs a direct child named by its JsonPath that carries a Renderer.
			goAvatar.transform.FindChild(aLayerGroups[i].JsonPath).gameObject.GetComponent<Renderer>().materials = aMaterials;
		}
		return true;
	}

	public bool DressAvatar(int iBundle)
	{
		return DressAvatar(go, iBundle);
	}

	/// <summary>
	/// Called when bundle iBundle arrives and acts only if the previous pass left
	/// bWaitingForABundle set. Mesh groups apply only the garments that need this bundle, and
	/// texture groups rebuild their materials only when some garment needs it. The flag is
	/// recomputed from garments that are still waiting.
	/// </summary>
	public bool DressAvatar(GameObject goAvatar, int iBundle)
	{
		if (bWaitingForABundle)
		{
			bWaitingForABundle = false;
			for (int i = 0; i < aLayerGroups.Length; i++)
			{
				List<Garment> listGroup = alistGarments[i];
				if (aLayerGroups[i].UsesMeshes)
				{
					foreach (Garment garment in listGroup)
					{
						if (garment.NeedThisBundle(iBundle))
						{
							SetAppearance(goAvatar, aLayerGroups[i].Name, garment, afBodyMorph, iBundle);
						}
						if (garment.WaitingForBundle)
						{
							bWaitingForABundle = true;
						}
					}
				}
				else
				{
					int iReady = 0;
					bool bNeedsThisBundle = false;
					foreach (Garment garment in listGroup)
					{
						if (garment.NeedThisBundle(iBundle))
						{
							bNeedsThisBundle = true;
						}
						if (garment.ReadyToWear)
						{
							iReady++;
						}
						if (garment.WaitingForBundle)
						{
							bWaitingForABundle = true;
						}
					}
					if (!bNeedsThisBundle)
					{
						continue;
					}
					UnityEngine.Material[] aMaterials = new UnityEngine.Material[iReady];
					int iMaterial = 0;
					foreach (Garment garment in listGroup)
					{
						if (garment.ReadyToWear)
						{
							foreach (UnityEngine.Material material in garment.WeaveTheGarment())
							{
								aMaterials[iMaterial++] = material;
							}
						}
					}
					goAvatar.transform.FindChild(aLayerGroups[i].JsonPath).gameObject.GetComponent<Renderer>().materials = aMaterials;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// A null or empty colour becomes "1". For example, colour "3" gives the resource
	/// "eyes_shared_eyes3" under eyes/shared/eyes/textures, expanded through
	/// Surreal.ExpandResourcePath.
	/// </summary>
	private string GetEyeTexture(string strEyeColor)
	{
		if (strEyeColor == null || strEyeColor == string.Empty)
		{
			strEyeColor = "1";
		}
		return Surreal.ExpandResourcePath("eyes/shared/eyes/textures", "eyes_shared_eyes" + strEyeColor);
	}

	/// <summary>
	/// Reads the value only when the node's type is 1 or 2 and reports whether it did; otherwise
	/// strEyeColor keeps its previous value.
	/// </summary>
	private bool GetEyeColor(Json json, int iNodeEye, ref string strEyeColor)
	{
		int iType = json.GetType(iNodeEye);
		bool result = iType == 2 || iType == 1;
		if (result)
		{
			json.Get(iNodeEye, ref strEyeColor, string.Empty);
		}
		return result;
	}

	/// <summary>
	/// Does nothing when the first feature is missing. Both features share one material built from
	/// the layer's default shader and default texture and tinted with c, and both are hidden for
	/// the star when an Oculus is present.
	/// </summary>
	private void AddPairedFacialFeatures(GameObject goAvatar, string strLayerName, string strFirstFeature, string strSecondFeature, Color c)
	{
		GameObject goFirst = Surreal.FindChild(goAvatar, strFirstFeature);
		if (goFirst != null)
		{
			ActorLayer actorLayer = FindLayer(strLayerName);
			if (actorLayer != null)
			{
				Material material = new Material(Shader.Find(actorLayer.DefaultShader));
				if (material == null)
				{
					Debug.LogWarning("cant find shader " + actorLayer.DefaultShader);
				}
				string strResourceName = actorLayer.BuildFullLayerTexturePath(strGender, actorLayer.DefaultTexture);
				material.mainTexture = (Texture2D)AssetBundleLoader.Load(strResourceName);
				material.color = c;
				goFirst.GetComponent<Renderer>().material = material;
				if (IsTheStar && SurrealLocationManager.IsOculusPresent())
				{
					goFirst.GetComponent<Renderer>().enabled = false;
				}
				GameObject goSecond = Surreal.FindChild(goAvatar, strSecondFeature);
				if (goSecond)
				{
					goSecond.GetComponent<Renderer>().material = material;
				}
				if (goSecond && IsTheStar && SurrealLocationManager.IsOculusPresent())
				{
					goSecond.GetComponent<Renderer>().enabled = false;
				}
			}
		}
	}

	private void AddTeeth(GameObject goAvatar, Json json)
	{
		GameObject goUpper = Surreal.FindChild(goAvatar, "teeth_upper");
		if (!(goUpper != null))
		{
			return;
		}
		ActorLayer actorLayer = FindLayer("teeth");
		if (actorLayer != null)
		{
			Material material = new Material(Shader.Find(actorLayer.DefaultShader));
			if (material == null)
			{
				Debug.LogWarning("cant find shader " + actorLayer.DefaultShader);
			}
			string strResourceName = actorLayer.BuildFullLayerTexturePath(strGender, actorLayer.DefaultTexture);
			material.mainTexture = (Texture2D)AssetBundleLoader.Load(strResourceName);
			material.color = new UnityEngine.Color(1f, 0.949f, 0.902f);
			goUpper.GetComponent<Renderer>().material = material;
			GameObject goLower = Surreal.FindChild(goAvatar, "teeth_lower");
			if (goLower)
			{
				goLower.GetComponent<Renderer>().material = material;
			}
		}
	}

	/// <summary>
	/// An eyes value that is not type 4 colours both eyes. A type-4 node with exactly two children
	/// gives the left colour, then the right. The right eye reuses the left texture unless its own
	/// colour was read. Any other child count leaves both eyes at "1".
	/// </summary>
	private void AddEyes(GameObject goAvatar, Json json)
	{
		string strEyeColor = "1";
		string strRightEyeColor = "1";
		int iNodeEyes = 0;
		bool bRightEyeRead = false;
		if (json != null && json.FindChild(0, "eyes", ref iNodeEyes))
		{
			if (json.GetType(iNodeEyes) != 4)
			{
				GetEyeColor(json, iNodeEyes, ref strEyeColor);
			}
			else if (json.GetChildCount(iNodeEyes) == 2)
			{
				int iNodeEye = json.GetFirstChild(iNodeEyes);
				GetEyeColor(json, iNodeEye, ref strEyeColor);
				iNodeEye = json.GetNextSibling(iNodeEye);
				bRightEyeRead = GetEyeColor(json, iNodeEye, ref strRightEyeColor);
			}
		}
		string strTexture = GetEyeTexture(strEyeColor);
		AddEye(goAvatar, "left_eye", strTexture);
		if (bRightEyeRead)
		{
			strTexture = GetEyeTexture(strRightEyeColor);
		}
		AddEye(goAvatar, "right_eye", strTexture);
		AddPairedFacialFeatures(goAvatar, "eyelashes", "top_eyelashes", "bottom_eyelashes", UnityEngine.Color.black);
	}

	public void AddEye(GameObject goAvatar, string strEyeName, string strTexture)
	{
		
		// Requires a direct child named strEyeName. The material uses a light grey tint, a
		// specular colour of cfEyeSpecularColorValue on each RGB channel, and shininess 1.
		GameObject goEye = goAvatar.transform.FindChild(strEyeName).gameObject;
		UnityEngine.Material material = new UnityEngine.Material(Shader.Find("Specular"));
		if (material == null)
		{
			Debug.LogWarning("cant find shader Specular");
		}
		material.mainTexture = (Texture2D)AssetBundleLoader.Load(strTexture);
		material.color = new UnityEngine.Color(0.84765625f, 0.84765625f, 0.84765625f);
		UnityEngine.Color color = new UnityEngine.Color(cfEyeSpecularColorValue, cfEyeSpecularColorValue, cfEyeSpecularColorValue, 1f);
		material.SetColor("_SpecColor", color);
		material.SetFloat("_Shininess", 1f);
		goEye.GetComponent<Renderer>().material = material;
		if (IsTheStar && SurrealLocationManager.IsOculusPresent())
		{
			goEye.GetComponent<Renderer>().enabled = false;
		}
	}

	/// <summary>
	/// Both indices are equal, so only values in (0, 100] are stored and negative values are
	/// ignored.
	/// </summary>
	private void ExtractMorphRange(Json json, string strJsonPath, ref float[] afMorph, uint uiIndex)
	{
		ExtractMorphRange(json, strJsonPath, ref afMorph, uiIndex, uiIndex);
	}

	/// <summary>
	/// Values in [-100, 0) are stored negated at uiIndexLo when the indices differ, and values in
	/// (0, 100] are stored at uiIndexHi. For example, -100 stores 100 at uiIndexLo, while 0 or 150
	/// changes nothing.
	/// </summary>
	private void ExtractMorphRange(Json json, string strJsonPath, ref float[] afMorph, uint uiIndexLo, uint uiIndexHi)
	{
		float fValue = 0f;
		json.Get(strJsonPath, ref fValue);
		if (uiIndexLo != uiIndexHi && fValue >= -100f && fValue < 0f)
		{
			afMorph[uiIndexLo] = 0f - fValue;
		}
		else if (fValue > 0f && fValue <= 100f)
		{
			afMorph[uiIndexHi] = fValue;
		}
	}

	private void ChangeMaterial(GameObject goAvatar, string strCategoryName, string strMeshName, string strBaseTexture, string strPatternTexture, Color color, int iTiling)
	{
		if (strMeshName == null)
		{
			int iUnderscore = strBaseTexture.IndexOf("_");
			strMeshName = strBaseTexture.Substring(iUnderscore + 1);
		}
		GameObject goCategory = goAvatar.transform.FindChild(strCategoryName).gameObject;
		if (goCategory != null)
		{
			GameObject goMesh = goCategory.transform.FindChild(strMeshName).gameObject;
			if (goMesh != null)
			{
				string strCurrentShader = goMesh.GetComponent<Renderer>().material.shader.name;
				if (strPatternTexture == null)
				{
					string strShader = "Diffuse";
					if (strMeshName == "shoe1")
					{
						strShader = "Transparent/Diffuse";
					}
					if (strCurrentShader != strShader)
					{
						Material material = new Material(Shader.Find(strShader));
						if (material == null)
						{
							Debug.LogWarning("cant find shader " + strShader);
						}
						goMesh.GetComponent<Renderer>().material = material;
					}
					goMesh.GetComponent<Renderer>().material.color = color;
				}
				else
				{
					string strShader = "Custom/AlphaTextureShader";
					if (strCurrentShader != strShader)
					{
						Vector2 textureScale = new Vector2(iTiling, iTiling);
						Material material = new Material(Shader.Find(strShader));
						material.SetTextureScale("_BlendTex", textureScale);
						goMesh.GetComponent<Renderer>().material = material;
					}
					goMesh.GetComponent<Renderer>().material.SetTexture("_BlendTex", (Texture2D)AssetBundleLoader.Load(strPatternTexture));
				}
			}
		}
	}


	/// <summary>
	/// Shows one garment's mesh under its parent object. The parent is the skeleton bone named by
	/// the layer's ParentingBone when one is set; otherwise it is the group object, created under
	/// the avatar with the layer's parent name if missing. When the garment is ready and its mesh
	/// is missing or needs this bundle, the mesh is requested from AssetBundleLoader and then
	/// looked up again.
	/// </summary>
	private void SetAppearance(GameObject goAvatar, string strCategory, Garment g, float[] afProperties, int iBundle, bool bTryingOn = false)
	{
		string strMeshPrefix = null;
		string strMesh = g.Mesh;
		string strLayerJsonPath = null;
		string defaultMeshPath = g.DefaultMeshPath;
		ActorLayer actorLayer = null;
		bool bIsInHand = false;
		int layer = g.Layer;
		if (0 <= layer && layer <= aLayers.Length)
		{
			actorLayer = aLayers[layer];
			int parentNumber = actorLayer.ParentNumber;
			strMeshPrefix = actorLayer.Name;
			strLayerJsonPath = actorLayer.JsonPath;
			if (0 <= parentNumber && parentNumber <= aLayerGroups.Length)
			{
				strCategory = aLayerGroups[parentNumber].JsonPath;
			}
		}
		GameObject goParent = null;
		GameObject starter = null;
		GameObject goMesh = null;
		if (actorLayer != null)
		{
			if (actorLayer.ParentingBone != null && actorLayer.ParentingBone != string.Empty)
			{
				starter = (goParent = Surreal.FindChild(goAvatar, Movement.GetSkeletalPath(actorLayer.ParentingBone)));
			}
			else
			{
				goParent = Surreal.FindChild(goAvatar, strCategory);
				if (goParent == null)
				{
					goParent = new GameObject(actorLayer.ParentName);
					goParent.transform.parent = goAvatar.transform;
					goParent.transform.localPosition = Vector3.zero;
					goParent.transform.localScale = Vector3.one;
				}
			}
		}
		if (g.IsBeingTriedOn && !g.ReadyToWear)
		{
			Debug.LogError(g.strDetailedName + " cannot be worn yet wants to be!");
		}
		if (goParent != null)
		{
			if (strMeshPrefix == null)
			{
				Debug.Log("Got a null MeshPrefix for " + g.strName);
				strMeshPrefix = null;
			}
			if (strMeshPrefix != null)
			{
				// Among the parent's children that start with the layer name, only the one named
				// exactly g.Mesh is kept as goMesh; the rest are deactivated.
				foreach (Transform trChild in goParent.transform)
				{
					if (trChild.name.StartsWith(strMeshPrefix))
					{
						GameObject goChild = trChild.gameObject;
						if (trChild.name == strMesh)
						{
							goMesh = goChild;
						}
						else
						{
							goChild.SetActive(false);
						}
					}
				}
			}
			if (g.ReadyToWear && (null == goMesh || g.NeedMeshFromThisBundle(iBundle)))
			{
				if (g.MeshPath != null)
				{
					string strMeshPath = g.MeshPath;
					int iSlash = strMeshPath.LastIndexOf('/');
					// Requires the last slash to sit at index 2 or later, so a path without a
					// folder part is not requested.
					if (1 < iSlash)
					{
						bool queueItUp = false;
						AssetBundleLoader.ResourceAvailability avail = AssetBundleLoader.ResourceAvailability.NotAvailable;
						string meshName = g.Mesh;
						strMeshPath = g.MeshPath;
						// The first "bundle711" path seen by any actor is rewritten to
						// "bundle811". After the loader call, any "bundle811" path is treated as
						// Downloading, so the garment waits for that bundle.
						if(!bDoneItOnce && strMeshPath.StartsWith("bundle711")){
							bDoneItOnce = true;
							strMeshPath = strMeshPath.Replace("711","811");
							queueItUp = true;
						}
						if (g.MeshPath.Contains("male_hats")){
							Debug.Log("our hat!");
						}
						AssetBundleLoader.AddDownloadableMesh(goAvatar,this.Gender, strCategory, strLayerJsonPath, meshName, strMeshPath, defaultMeshPath, out avail, out queueItUp, out bIsInHand,starter);
						if(strMeshPath.StartsWith("bundle811")){
							avail = AssetBundleLoader.ResourceAvailability.Downloading;
							queueItUp = true;
						}
						if (avail == AssetBundleLoader.ResourceAvailability.Downloading)
						{
							g.MeshWaitingForBundle(queueItUp);
						}
						// Any availability other than the enum's zero value replaces the current
						// mesh: it is destroyed, and the child named g.Mesh is looked up under
						// goParent again.
						if (avail != 0)
						{
							if (goMesh != null)
							{
								UnityEngine.Object.DestroyImmediate(goMesh, false);
							}
							goMesh = Surreal.FindChild(goParent, meshName);
						}
					}
				}
			}
			if (goMesh != null)
			{
				bool readyToWear = g.ReadyToWear;
				if (readyToWear)
				{
					
					goMesh.GetComponent<Renderer>().materials = g.WeaveTheGarment();
					goMesh.layer = 12;
				}
				Morph.UpdateObjectMorph(goMesh, afProperties);
				// For the star with an Oculus, head-area meshes (eyelashes, head, eyes, teeth,
				// hair) and in-hand meshes stay hidden even when they are ready.
				if (readyToWear && IsTheStar && SurrealLocationManager.IsOculusPresent())
				{
					if (goMesh.name.Contains("eyelashes") || goMesh.name == "head" || goMesh.name == "left_eye" || goMesh.name == "right_eye" || goMesh.name.Contains("teeth") || goMesh.name.Contains("hair"))
					{
						readyToWear = false;
					}
					else if (bIsInHand)
					{
						readyToWear = false;
					}
				}
				// Both the renderer and the active state follow readyToWear, so a garment that is
				// not ready is fully deactivated.
				goMesh.GetComponent<Renderer>().enabled = readyToWear;
				goMesh.SetActive(readyToWear);
			}
		}
	}
}

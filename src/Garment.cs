using System;
using UnityEngine;
using System.IO;

public class Garment 
{
	//
	// The reasons for temporarily disabling a garment
	//
	private const int ciGarmentDisabledWrongDresscode = 0x0001;			// its dresscode doesn't match the scene's dresscode
	public const int ciGarmentDisabledTryingSomethingOn = 0x0002;		// the user is trying something art and in the way of this garment
	public const int ciGarmentHidden = 0x0004;							// user chose to just take it off
	private const int ciGarmentDisabledDoesntExist = 0x0008;			// the appropriate mesh isn't there
	private const int ciGarmentDisabledAwaitingMesh = 0x0010;			// the mesh isn't back from the server yet
	const int ciGarmentStatusAwaitingMesh = 0x0001;						// just where we are now
	private const int ciGarmentStatusAwaitingTexture = 0x0002;
	private const int ciGarmentStatusAwaitingPattern = 0x0004;
	const int ciGarmentStatusJustTryingItOn = 0x0008;
	//
	private const int ciGarmentWaitingForBundle = ciGarmentStatusAwaitingMesh | ciGarmentStatusAwaitingTexture | ciGarmentStatusAwaitingPattern;
	public const int ciLayerUndefined = -1;
	string strDressCode;								// to be derived from the parent avatar,  combination of includes and excludes???

	string strMesh;
	int iMeshBundle;
	string strMeshPath;

	string strDefaultMesh;
	string strCombinedMesh;
	public string strName;
	string strPath;
	string strAlphaMap;
	int iAlphaMapBundle;
	string strAlphaMapPath;
	int iProperties;
	int iType;

	// whether this garment has been disabled, for example, if it doesn't belong to the user's account
	private int iGarmentDisabledReasons;
	private int iGarmentStatus;
	private Textile textile;
	private Material mat;
	private Material[] amats;
	private int iMaterialsCount;
	private int iMaterialsReadyCount;
	public MaterialManager[] amm;

	public Garment(Json json, int iNode, ActorLayer layer, string strGender)
		: this(json, iNode, layer, null, strGender, null, null)
	{
	}

	public  string strDetailedName = string.Empty;
	private string strShader = "Diffuse";
	private Vector2 v2Tiling = Vector2.one;
	private int iLayer = ciLayerUndefined;
	private float fShaderAlphaCutoff = -1.0f;
	public Garment(Json json, int iNode, ActorLayer layer, string strLayerName, string strGender, string strDefaultMesh, string strDefaultTexture)
	{
		strDetailedName = strDefaultTexture;								// seed the name with the default

		int iMaterial = ciLayerUndefined;
		if (layer == null)
		{
			layer = Actor.FindLayer(strLayerName, out iLayer);				// figure out which layer this applies to
		}
		else
		{
			iLayer = layer.Index;
		}
		strName = layer.Name;
		iProperties = layer.Properties;										// fetch the mesh/texture requirement flags
		iType = layer.Type;													// better garment type of skin, hair, clothing etc.
		if (layer.IsClothingLayer)											// e.g. the Asessoiries and Uniform layers do not use dresscode
		{
			strDressCode = json.Get(iNode, "dresscode", string.Empty);		// get the novel dress code, if any
			if (strDressCode == null || strDressCode == string.Empty)		// and if none
			{
				strDressCode = layer.DefaultDressCode;						// use the layer default
			}
			if (strDressCode == null || strDressCode == string.Empty)		// and if neither, as in "underwear"
			{
				strDressCode = "casual";									// just say anything goes
			}
			// Wrapping the code in commas lets a scene code be matched as ",code," so "pool"
			// cannot match inside "poolside". For example, "formal,casual" becomes
			// ",formal,casual,".
			strDressCode = "," + strDressCode + ",";						// faciliate operating as a list
		}

		// This runs after the clothing branch and replaces any dress code, so every layer whose
		// name contains "underwear" gets ",private," even when it is not a clothing layer.
		if (layer.Name.Contains("underwear")) 
		{
			strDressCode = ",private,";										// the underwear doesnt fly on the bar scape
		}
		
		if (strDefaultMesh == null || strDefaultMesh == string.Empty)
		{
			strDefaultMesh = layer.DefaultMesh;
		}
		if (strDefaultTexture == null || strDefaultTexture == string.Empty)
		{
			strDefaultTexture = layer.DefaultTexture;
		}
		//
		//	The mats array contains alternate materials objects for the same garment.  i.e. long/short sleeves
		//	The traditional garments object will only contain a single material, but newer types of garments
		//	will contain alternates.
		//
		iMaterialsCount = 1;											// usually only one	
		int iMats = -1;
		// With no "mats" child, or a null one, the garment node holds its own single material.
		// Only an object (type 4) holds alternates, and each of its children becomes one
		// MaterialManager.
		if (!json.FindChild(iNode, "mats", ref iMats))
		{
			iMats = iNode;
		}
		else if (json.Get(iNode, "mats", string.Empty) == null)			// inside a blank dress say, with just properties that we want
		{
			iMats = iNode;
		}
		else if (json.GetType(iMats) == 4)								// ok, mats will be an object holding the alternate materials
		{
			iMaterialsCount = json.GetChildCount(iMats);				// in this case there will be several
			iMats = json.GetFirstChild(iMats);							// get the first one
		}

		amm = new MaterialManager[iMaterialsCount];
		amats = new Material[iMaterialsCount];

		for (iMaterial = 0; iMaterial < iMaterialsCount; iMaterial++)
		{
			amats[iMaterial] = null;									// none are just yet
			// The loop walks the siblings of iMats. When there is no "mats" object this reads past
			// the node itself, but with a count of 1 only the first step is ever used.
			amm[iMaterial] = new MaterialManager(json, iMats, layer, strGender, this, iMaterial);
			iMats = json.GetNextSibling(iMats);							// advance to the next material mesh, if any
		}
		if (layer.RequiresMesh)												// garments that need a mesh
		{
			// An "m" child replaces the mesh passed in. If it comes back empty, the layer default
			// is used again, so an empty "m" is no override.
			int iMeshNode = -1;												// just in cast someone chose to override the default mesh
			if (json.FindChild(iNode, "m", ref iMeshNode))					// check if it'd be named m
			{
				strDefaultMesh = json.Get(iMeshNode);
			}
			if (Surreal.IsNullOrEmpty(strDefaultMesh))
			{
				strDefaultMesh = layer.DefaultMesh;
			}
			// The mesh path, name and bundle stay unset when there is no mesh name, and
			// iMeshBundle then stays 0.
			if (!Surreal.IsNullOrEmpty(strDefaultMesh))						// otherwise this garment has its mesh built in
			{
				layer.BuildFullLayerMeshPath(strDefaultMesh, strGender, out strMeshPath, out strMesh, out iMeshBundle);
			}
		}
	}

	public Garment()
	{

	}

	public string Mesh
	{
		get
		{
			return strMesh;
		}
	}

	public string Path
	{
		get
		{
			return strPath;
		}
	}

	public string MeshPath
	{
		get
		{
			return strMeshPath;
		}
	}

	public int Layer
	{
		get
		{
			return iLayer;
		}
	}

	//
	//	Return true if this garment ok to wear
	//	Only looks at permanent disqualifiers such as dresscode
	//
	public bool ReadyToWear
	{
		get
		{
			// Any disabled reason blocks wearing, including try-on and awaiting-mesh, not just
			// dress code.
			return iGarmentDisabledReasons == 0;
		}
	}
	public int MaterialsReady
	{
		get
		{
			return iMaterialsReadyCount;
		}
	}

	public bool WaitingForBundle
	{
		get
		{
			// True while any of the mesh, texture or pattern status bits is set. JustTryingItOn is
			// not part of the mask.
			return (iGarmentStatus & ciGarmentWaitingForBundle) > 0;
		}
	}
	public string DefaultMeshPath
	{
		get
		{
			return strDefaultMesh;
		}
	}

	public bool IsCoverable
	{
		get
		{
			return (iProperties & 2) > 0;
		}
	}

	public bool IsStackable
	{
		get
		{
			return (iProperties & 4) > 0;
		}
	}
	
	public bool IsGenderNeutral
	{
		get
		{
			return ((iProperties & 1) > 0);
		}
	}
	
	public bool RequiresMesh
	{
		get
		{
			return (iProperties & 8) > 0;
		}
	}

	public bool IsBeingTriedOn
	{
		get
		{
			return (iGarmentStatus & ciGarmentStatusJustTryingItOn) > 0;
		}
	}

	public bool IsSkin
	{
		get
		{
			return iType == 1;
		}
	}
	public bool IsHair
	{
		get
		{
			return iType == 2;
		}
	}
	public bool IsClothing
	{
		get
		{
			return iType == 4;
		}
	}

	public bool IsDress
	{
		get
		{
			// A garment counts as a dress when it is clothing, its name contains "_dress" and does
			// not contain "bottom". For example, "red_dress" is a dress and "red_dress_bottom" is
			// not.
			bool bDress = iType == 4 && strDetailedName != null;
			if (bDress)
			{	bDress = strDetailedName.Contains("_dress");
			}
			if (bDress)												// some "_dresses" also have "bottoms"
			{
				bDress = !strDetailedName.Contains("bottom");
			}
			return bDress;
		}
	}

	public Texture2D t2d
	{
		get
		{
			return textile.IsReady() ? textile.t2d : null;
		}
	}
	//
	//	I'm having trouble separating the *garment notion from the *texture one
	//
	public Material GetFirstMaterial()
	{
		return amm[0].GetMaterial;
	}

	//
	//	Make an array out of our array of materials 
	//	Example in AvatarAttachments
	//
	public Material[] GetMaterials()
	{
		// This local array hides the amats field, so the field is left untouched. A null manager
		// leaves a null entry in the result.
		Material[] amats = new Material[amm.Length];
		for (int i = 0; i < amm.Length; i++)
		{
			if (amm[i] != null)
			{
				amats[i] = amm[i].GetMaterial;
			}
		}
		return amats;
	}
	public Texture2D GetTexture()
	{
		return textile.IsReady() ? textile.t2d : null;
	}

	/// <summary>
	/// Reasons are OR-ed together and only specific code paths clear single bits, so every caller
	/// needs a matching clear path for the bit it sets.
	/// </summary>
	public void Disable(int iReason)
	{
		iGarmentDisabledReasons |= iReason;
	}
	public void SetStatus(int iStatus)
	{
		iGarmentStatus |= iStatus;
	}

	public void ClearStatus(int iStatus)
	{
		iGarmentStatus &= ~iStatus;
	}
	
	
	private void ChangeStatus(int iStatus, bool bClear)
	{
		if (bClear)
		{
			iGarmentStatus &= ~iStatus;
		}
		else
		{
			iGarmentStatus |= iStatus;
		}
	}

	public void MeshWaitingForBundle(bool bLoadedDefault)
	{
		// A default mesh that is already loaded lets the garment stay visible while it waits.
		// Without one, the garment is also disabled until the bundle arrives.
		iGarmentStatus |= ciGarmentStatusAwaitingMesh;
		if (!bLoadedDefault)
		{
			iGarmentDisabledReasons |= ciGarmentDisabledAwaitingMesh;
		}
	}
	public void MeshMissingFromBundle()
	{
		iGarmentDisabledReasons |= ciGarmentDisabledDoesntExist;
	}
	public bool NeedMeshFromThisBundle(int iBundle)
	{
		return iMeshBundle == iBundle;
	}
	/// <summary>
	/// Bundle 0 always answers true. For other bundles this both checks for a match and clears the
	/// matching awaiting bits, so calling it has side effects.
	/// </summary>
	public bool NeedThisBundle(int iBundle)
	{
		bool bYep = false;
		// Bundle 0 is the core bundle, which is always available, so it needs no waiting.
		if (iBundle == 0)
		{
			bYep = true;												// core, no need for it at all
		}
		else if (WaitingForBundle)
		{
			if (iMeshBundle == iBundle)									// the mesh came in
			{
				iGarmentStatus &= ~ciGarmentStatusAwaitingMesh;
				bYep = true;
			}
			if (iAlphaMapBundle == iBundle)
			{
				iGarmentStatus &= ~ciGarmentStatusAwaitingTexture;
				bYep = true;
			}
			// textile is read here without a null check, so it must be set before bundles arrive
			// while the garment is waiting.
			if (textile.PatternBundle == iBundle)
			{
				iGarmentStatus &= ~ciGarmentStatusAwaitingPattern;
				bYep = true;
			}
		}
		return bYep;
	}

	public void CheckGarmentMeetsDresscode(string strSceneDressCode, bool bWearingDress = false)
	{
		if (IsClothing)			// mesh or just attachment or property
		{
			// The dress-code bit is cleared first so the check can be re-run for each new scene.
			// Only clothing is checked; other types keep whatever the bit was.
			iGarmentDisabledReasons &= ~ciGarmentDisabledWrongDresscode;	// reset the dress code flag
			// An empty or "*" code on either side means anything goes, and the dress-code bit
			// stays clear.
			if (strDressCode != null &&
				strSceneDressCode != null &&
				strDressCode.Length != 0 && strDressCode != "*" &&
				strSceneDressCode.Length != 0 &&
				strSceneDressCode != "*")
			{
				if (!strDressCode.Contains("," + strSceneDressCode + ","))
				{
					// A ",private," garment survives any non-matching scene, except a scene whose
					// code contains "pool", where it is disabled.
					if (!strDressCode.Contains("private") ||	// special case of underwear or bikini bottoms 
						strSceneDressCode.Contains("pool"))
					{
						iGarmentDisabledReasons |= ciGarmentDisabledWrongDresscode;	// this layer and future ones will not be used
					}
				}
				// Bottoms are dropped while a dress is worn. This check only happens when both
				// codes are real, so a "*" scene keeps the bottoms.
				if (bWearingDress && strDetailedName != null && strDetailedName.Contains("bottom"))
				{
					iGarmentDisabledReasons |= ciGarmentDisabledWrongDresscode;	// this layer and future ones will not be used				
				}
			}
		}
	}

	public void NeedToTakeOffGarmentToTrySomethingOn()
	{
		iGarmentDisabledReasons |= ciGarmentDisabledTryingSomethingOn;
	}

	//	Check if this garment and all those that come after will need to be removed 
	//	as a consequence of trying something else on, if so, remove them
	//
	public void NeedToTakeOffGarmentToTrySomethingOn(int iLayersThatNeedToBeRemoved)
	{
		// Layers are indexed as bits here, so iLayer must be between 0 and 30. With
		// ciLayerUndefined (-1), 1 << -1 shifts by 31 and tests the sign bit.
		if ((iLayersThatNeedToBeRemoved & (1 << iLayer)) > 0)
		{
			iGarmentDisabledReasons |= ciGarmentDisabledTryingSomethingOn;	// this layer and future ones will not be used
		}
	}
	//
	//	Check if this garment and all those that come after will need to be restored 
	//	as a consequence of trying some;ething else on, if so, restore them
	//
	public void NeedToPutOnGarmentAfterTryingSomethingOn(int iLayersThatNeededToBeRemoved)
	{
		if ((iLayersThatNeededToBeRemoved & (1 << iLayer)) > 0)
		{
			iGarmentDisabledReasons &= ~ciGarmentDisabledTryingSomethingOn;
		}
	}

	private Material BuildMaterialFromShaderObject(int iNode, Json json)
	{
		Material mat = null;

		// if we got the garment mesh and texture, create its shader
		int iMatNode = -1;
		int iPrev = 0;
		int iFormatterType = 0;

		// This walks the properties of the shader object in order. A "name" entry must come before
		// the others, because they are skipped until the material exists.
		if (json.Get(iNode, "first()", ref iMatNode))
		{
			// Stops on a zero or negative node, or when "next()" returns the same node, which
			// guards against an endless loop on the last child.
			while (iMatNode > 0 && iMatNode != iPrev)
			{
				string strProperty = json.Get(iMatNode, "name()", string.Empty);

				if (strProperty == "name")
				{
					// The shader is looked up by the value of the "name" property.
					string strShaderName = null;
					json.Get(iMatNode, ref strShaderName, string.Empty);
					Shader shade = Shader.Find(strShaderName);			// will be "name" : "Diffuse Detail"
					mat = new Material(shade);							// a new object with the given properties, see below
				}
				else if (mat != null)
				{
					json.Get(iMatNode, "type()", ref iFormatterType);

					if (iFormatterType == 2)							// a number
					{
						float fNum = 0f;
						json.Get(iMatNode, ref fNum);					// get the float out of this node
						mat.SetFloat(strProperty, fNum);				// shadertype specifc key
					}
					else if (iFormatterType == 1)						// a string
					{
						string strVal=null;
						if (json.Get(iMatNode, ref strVal, string.Empty))
						{
							// Only strings of length 7 or 9 are taken as colours, such as
							// "#RRGGBB" or "#RRGGBBAA". Other strings are ignored.
							if (strVal.Length == 7 || strVal.Length == 9)
							{
								mat.SetColor(strProperty, Surreal.ColorFromString(strVal));
							}
						}
					}
				}

				iPrev = iMatNode;										// save this one
				if (!json.Get(iPrev, "next()", ref iMatNode)) break;	// and go and get the next one
			}
		}
		return mat;
	}
	
	//
	//	This extracts the mesh or map path and its associated bundle and strips off any "usenn/" subdirectory, if they exist
	//	including the appropriate gender /male or /female gender subdirectory 
	//
	public static void ExtractGarmentComponent(string strValue, string strSubDir, ref int iBundle, ref string strPath, ref string strName)
	{
		// The bundle index comes from ExpandResourcePath. strName is left unchanged when strValue
		// is null or empty.
		strPath = Surreal.ExpandResourcePath(strSubDir, strValue, ref iBundle);		// resolve the path, strip off "usenn/unique_lines_female_2" nd see if it's in a bundle

		if (strValue != null && strValue.Length > 0)
		{
			int iFilenameStarts = strValue.LastIndexOf('/');			// find the filename in the path
			// A slash at index 0 counts as no directory, so the whole value, leading slash
			// included, becomes the name.
			if (iFilenameStarts > 0)
			{
				strName = strValue.Substring(iFilenameStarts + 1);		// strip off everything before the last slash
			}
			else
			{
				strName = strValue;
			}
		}
	}

	public void  SetTextile(Textile t)
	{
		if (amm != null)
		{
			amm[0].SetTextile(t);
		}
	}
	public void SetTextile(int iMaterial, Textile t)
	{
		if (amm != null && amm.Length > iMaterial)
		{
			amm[iMaterial].SetTextile(t);
		}
	}
	public void SetTiling(Vector2 v2NewTiling)
	{
		v2Tiling = v2NewTiling;
	}
	public Vector2 GetTiling()
	{
		return v2Tiling;
	}

	public Material[] WeaveTheGarment(int iNewBundle = 0)
	{
		//
		//	Internally each material manager stores the actual material
		//
		Material[] amats = new Material[iMaterialsCount];
		for (int i = 0; i < iMaterialsCount; i++)
		{
			// Each call returns a new copy of the material, so changing the returned materials
			// never changes the ones the managers store.
			amats[i] = new Material(amm[i].WeaveTheMaterial(iNewBundle));
		}
		return amats;
	}

	//
	//	Weave a material and the details of this garment's texture together
	//
	private Material WeaveTheMaterial()
	{
		return WeaveTheMaterial(0);
	}
	private Material WeaveTheMaterial(int iNewBundle)
	{
		// This grey, not white, is multiplied into the detail pattern for "Diffuse Detail", so the
		// pattern renders at 63% brightness.
		Color cWhite = new Color(.63f, .63f, .63f);
		//
		//	If the material has been built but is waiting for another bundle
		//	rebuild it and use what has been downloaded, so far
		//
		if (mat == null || iNewBundle > 0)
		{
			Texture2D t2dMap = null;
			if (mat == null)
			{
				Shader shade = Shader.Find(strShader);			// will be "name" : "Diffuse Detail"
				mat = new Material(shade);							// a new object with the given properties, see below
				if (mat == null)
				{
					Debug.LogWarning("cant find shader " + strShader);
				}
				if (strName != null)
				{
					mat.name = strName;
				}
			}
			if (mat.name == "top" || mat.name == "bottom")
			{

				Debug.LogWarning("dealing with my mat");
			}
			Vector2 v2Tiling = this.v2Tiling;
			if (textile.HasTiling)
			{
				// The layer tiling and the textile tiling multiply. For example, (2,1) times
				// (1.5,3) gives (3,3).
				v2Tiling = new Vector2(v2Tiling.x * textile.v2Tiling.x, v2Tiling.y * textile.v2Tiling.y);
			}

			// get the alpha map, if any
			if (t2dMap == null || (iNewBundle > 0 && iNewBundle == iAlphaMapBundle))
			{
				if (strAlphaMap != null && strAlphaMap != string.Empty)
				{
					t2dMap = (Texture2D)Surreal.ResourcesLoad(strAlphaMapPath);
				}
			}


			mat.color = Color.white;								// start with white but body shaders might override this

			// Set various properties of the material
			switch (strShader)
			{
				case "Diffuse":
				{

					if (textile.IsJustAColor)											// no map and just the color stored in textile.cColor
					{
						if (t2dMap != null)
						{
							mat.SetTexture("_MainTex", t2dMap);
						}
						mat.color = textile.GetColor();
					}
					else if (textile.IsReady())
					{
						Texture2D t2dPrimary = null;

						mat.color = Color.white;											// this gets multiplied into the map color,  C * white
						if (t2dMap != null)													// just cut apparel, no pattern
						{
							t2dPrimary = textile.CutPatternFromAlpha(t2dMap, v2Tiling, new Vector2(0f, 0f));
						}
						else
						{
							t2dPrimary = textile.t2d;
						}
						mat.SetTexture("_MainTex", t2dPrimary);
					}
				}
				break;

				case "Diffuse Detail":
				{
					if (t2dMap != null)
					{
						mat.SetTexture("_MainTex", t2dMap);
					}
					mat.SetTextureScale("_Detail", v2Tiling);							// apply the layer tiling what ever here

					if (textile.IsJustAColor)											// no map and just the color stored in textile.cColor
					{
						mat.color = textile.GetColor();
					}
					else if (textile.IsReady())
					{
						mat.color = cWhite;												// this gets multiplied into the map color,  C * white
						mat.SetTexture("_Detail", textile.t2d);							// the pattern is not going to be the primary map
						if (textile.HasOffset)											// not all garments have pre-set offsets
						{
							mat.SetTextureOffset("_Detail", textile.v2Offset);			// apply the requested texture offset
						}
					}
				}
				break;

				case "Custom/TransparentDiffuseDetail":										// "_MainTex" is its alpha channel, "_Detail" it's pattern picture
				{
					mat.SetTextureScale("_Detail", v2Tiling);
					if (t2dMap != null)
					{
						mat.SetTexture("_MainTex", t2dMap);
					}
					if (textile.IsJustAColor)											// no map and just the color stored in textile.cColor
					{
						mat.color = Color.white;
					}
					else if (textile.IsReady())
					{
						mat.SetTexture("_Detail", textile.t2d);
					}

					if (textile.ac != null && textile.iColors >= 1)						// use the 1st value as a color
					{
						mat.color = textile.ac[0];
					}
				}
				break;

				case "Custom/AlphaColorShader":
				case "Custom/AlphaTextureShader":																	// _Blend can be added as a mad with another color
				{
					mat.SetTextureScale("_BlendTex", textile.v2Tiling);
					if (t2dMap != null)
					{
						mat.SetTexture("_MainTex", t2dMap);
					}
					if (textile.IsJustAColor)											// no map and just the color stored in textile.cColor
					{
						mat.color = Color.white;
					}
					else if (textile.IsReady())
					{
						mat.SetTexture("_BlendTex", textile.t2d);
					}
					// The awaiting-pattern bit is cleared once the textile texture exists and set
					// again while it is missing.
					ChangeStatus(ciGarmentStatusAwaitingPattern, textile.t2d != null);

					if (textile.ac != null && textile.iColors >= 1)						// use the 1st value as a color
					{
						mat.color = textile.ac[0];
					}
				}
				break;

				case "Transparent/Diffuse":
				case "Transparent/Cutout/Diffuse":
				case "Transparent/Specular":
				case "Transparent/Cutout/Soft Edge Unlit":
				{
					//
					//	In these cases, the assumption is that the mat supplies the garment but not the texture
					//
					if (t2dMap == null)
					{
						// Clear makes the garment invisible under a transparent shader when no
						// alpha map is available.
						mat.color = Color.clear;							// something wrong with a Transparaent/... shader with no alpha
					}
					else if (textile.IsJustAColor)											// no map and just the color stored in textile.cColor
					{
						Texture2D t2dPrimary = t2dMap;										// apparel, no pattern

						if (textile.IsntJustAColor)											// "_pattern" was supplied
						{
							t2dPrimary = textile.CutPatternFromAlpha(t2dMap, v2Tiling, new Vector2(0f, 0f));
						}
						mat.SetTexture("_MainTex", t2dPrimary);

						if (textile.ac != null && textile.iColors >= 1)						// use the 1st value as a color
						{
							mat.color = textile.ac[0];
						}
					}
					else if (textile.IsReady())											// we've got textile and a map
					{
						Texture2D t2dPrimary = null;										// apparel, no pattern

						mat.color = Color.white;											// this gets multiplied into the map color,  C * white
						if (t2dMap != null)													// just cut apparel, no pattern
						{
							t2dPrimary = textile.CutPatternFromAlpha(t2dMap, v2Tiling, new Vector2(0f, 0f));
						}
						else
						{
							t2dPrimary = textile.t2d;
						}
						mat.SetTexture("_MainTex", t2dPrimary);
					}
					// A cutoff below 0 means none was configured, so the shader keeps its default.
					if (fShaderAlphaCutoff >= 0 && strShader == "Transparent/Cutout/Diffuse")
					{
						mat.SetFloat("_Cutoff", fShaderAlphaCutoff);
					}
				}
				break;

				case "Specular":															// apparentlt just a standard, nothing special like a transparent shader
				{
					if (t2dMap != null)
					{
						mat.SetTexture("_MainTex", t2dMap);
					}
				}
				break;
			}
		}
		return mat;
	}

	public void TryingItOn()
	{
		SetStatus(ciGarmentStatusJustTryingItOn);
	}
	
	public void TakeItOff()
	{
		ClearStatus(ciGarmentStatusJustTryingItOn);
	}
	/// <summary>
	/// Only the garment being tried on reports a change. A garment that was hidden for the try-on
	/// is quietly re-enabled and returns false.
	/// </summary>
	public bool PutItBackTheWayItWas()
	{
		bool bSomethingChanged = false;
		if ((iGarmentStatus & ciGarmentStatusJustTryingItOn) > 0)
		{
			ClearStatus(ciGarmentStatusJustTryingItOn);
			bSomethingChanged = true;
		}
		else if ((iGarmentDisabledReasons & ciGarmentDisabledTryingSomethingOn) > 0)
		{
			iGarmentDisabledReasons &= ~ciGarmentDisabledTryingSomethingOn;
		}
		return bSomethingChanged;
	}
	//
	//	If this garment can't been seen because it's inside something else...
	//
	public void RemoveIfObscures(string strLayersThatObscure)
	{
		if (strLayersThatObscure.Contains("," + strName + ","))	// found us in the obscuring list
		{
			iGarmentDisabledReasons |= ciGarmentDisabledTryingSomethingOn;
		}
	}

} 

/*
 * Runs a store or closet scene's inventory, along with a timed aura effect that changes an actor's
 * garment. SurrealStore's Start waits for the star actor and for prices, then LoadInventory reads
 * the store JSON and creates a SurrealStoreRack for each active display. It then builds the hanger
 * templates, textiles, pattern atlas and palette from lists that grow through the AddStore*
 * methods. Colors and patterns share one index space: negative indices are colors and non-negative
 * ones are patterns. Costume changes are queued one per actor and advanced by Update, and OnGUI
 * draws the corner buttons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One actor's change in progress. The constructor builds the booth and picks the garments, and
/// Advance is polled each frame until it returns true.
/// </summary>
public class DramaticCostumeChange
{
	/// <summary>
	/// The whole effect lasts 0.5 s, and the garment swap happens once elapsed time reaches half of
	/// that, 0.25 s.
	/// </summary>
	const float cfTotalDuration = 0.5f;
	/// <summary>
	/// The booth's peak local Y scale, reached at the midpoint, before the fParentScale correction.
	/// </summary>
	const float cfAuraHeightMultiplier = 1.5f;
	
	public GameObject goChangingBooth;
	
	/// <summary>
	/// Keeps the midpoint swap in Advance to a single run per change.
	/// </summary>
	bool bHitTheHalfwayPoint = false;
	
	Actor actor = null;
	public Garment garment = null;
	public Garment garmentToPutOn = null;
	/// <summary>
	/// Start time from Time.time. It is also set on every early-return failure path, so Advance
	/// still reaches the end of the duration and reports completion.
	/// </summary>
	float fTryItOnTime = 0.0f;
	/// <summary>
	/// Set when the constructor gets a negative rack index; the midpoint then only takes the
	/// current garment off.
	/// </summary>
	bool bItsAlreadyOnTheActor = false;
	/// <summary>
	/// Picks which garment the midpoint puts on: garmentToPutOn when true, and the dyed garment
	/// otherwise.
	/// </summary>
	public bool bPuttingItOn = false;
	
	/// <summary>
	/// Inverse of the actor's Y scale, so the parented booth's height does not depend on the
	/// actor's scale. It stays 1 if no actor is found, and stays 0 if the actor's Y scale is 0.
	/// </summary>
	private float fParentScale = 1;

	/// <summary>
	/// A negative iStoreRack means undress only. If the prefab fails to load or instantiate, or the
	/// actor is missing, a warning is logged and the constructor returns with the start time set.
	/// </summary>
	public DramaticCostumeChange( string strActorName, int iStoreRack, int iRackItem, int iBaseItemColor, int iDetail1ItemColor, int iDetail2ItemColor, bool bPuttingOn = false)
	{
		SurrealStoreRack ssr = null;
		SurrealStoreRackItem ssri = null;
		bPuttingItOn = bPuttingOn;
		string strPath = "bundle0/ui/selection/auraprefab";
		GameObject goChangingBoothPrefab = (GameObject)Surreal.ResourcesLoad(strPath);
		if(goChangingBoothPrefab == null)
		{
			Debug.LogWarning("Unable to create changing booth prefab for " + strPath + " at " + System.DateTime.Now);
			fTryItOnTime = Time.time;
			return;
		}
		
		goChangingBooth = (GameObject.Instantiate(goChangingBoothPrefab)) as GameObject;
		if(goChangingBooth == null)
		{
			Debug.LogWarning("Unable to instantiate changing booth FROM prefab for " + strPath + " at " + System.DateTime.Now);
			fTryItOnTime = Time.time;
			return;
		}
		
		// The booth starts flat, with zero height; Advance raises it along the curve.
		goChangingBooth.transform.localScale = new Vector3(1,0, 1);
		
		actor = Surreal.FindActor( strActorName );
		if (actor == null)
		{
			Debug.LogWarning("couldnt find actor " + strActorName + " for changing at " + System.DateTime.Now);
			fTryItOnTime = Time.time;
			return;
		}

		// Parenting first and then zeroing localPosition puts the booth at the actor's origin.
		goChangingBooth.transform.parent = actor.go.transform;

		goChangingBooth.transform.localPosition = Vector3.zero;
		
		fParentScale = actor.go.transform.localScale.y;
		if( fParentScale != 0.0f)
		{
			fParentScale = 1.0f/fParentScale;
		}
		
		if(iStoreRack < 0)
		{
			bItsAlreadyOnTheActor = true;
		}
		else
		{
			SurrealStore ss = (SurrealStore)GameObject.FindObjectOfType(typeof(SurrealStore)) as SurrealStore;
			// GetRack and GetItem fill ssr and ssri by ref. If any of the three lookups fails,
			// garment stays null, so Advance neither swaps nor animates and only waits out the
			// duration.
			if(ss != null && ss.GetRack( iStoreRack, ref ssr ) == true && ssr.GetItem( iRackItem, ref ssri ) == true )
			{
				// garment comes from DyeTheGarment. garmentToPutOn starts as the rack's garment
				// and is then passed through DyeTheSpecialGarment with the same three color
				// indices.
				garment = ssri.DyeTheGarment( iBaseItemColor, iDetail1ItemColor, iDetail2ItemColor );
				if(garment == null)
				{
					Debug.LogWarning("couldnt dye null garment in changing booth at "+System.DateTime.Now);
				}
				
				garmentToPutOn = ssri.thisRacksGarment();
				if(garmentToPutOn == null)
				{
					Debug.LogWarning("couldnt get garmenttoputon in changing booth at "+System.DateTime.Now);
				}
				
				garmentToPutOn = ssri.DyeTheSpecialGarment( garmentToPutOn, iBaseItemColor, iDetail1ItemColor, iDetail2ItemColor);
	
				if(garmentToPutOn == null)
				{
					Debug.LogWarning("couldnt dye garment to put on in changing booth at "+System.DateTime.Now);
				}
			}
		}
		
		// Timing starts only after a successful setup.
		fTryItOnTime = Time.time;
	}
	
	/// <summary>
	/// Returns true once the full duration has passed, after destroying the booth; the caller must
	/// then drop this change. A change whose setup failed (no booth, actor or garment) only waits.
	/// </summary>
	public bool Advance(bool bPuttingOn)
	{
		// Example: started at t=10.0. At 10.3 the elapsed time is 0.3, and 0.3*2 >= 0.5, so the
		// swap runs once. At 10.51 the elapsed time is over 0.5, so the booth is destroyed and
		// true is returned.
		bool bCompleted = false;
		float fElapsed = Time.time - fTryItOnTime;
		
		// Strict comparison, so exactly 0.5 s still takes the animation branch.
		if( fElapsed > cfTotalDuration)
		{
			bCompleted = true;
			GameObject.Destroy(goChangingBooth);
		}
		else if(actor != null && (bItsAlreadyOnTheActor || garment != null))
		{
			//Swap the garments at the halfway point
			if(bHitTheHalfwayPoint == false && fElapsed*2 >= cfTotalDuration )
			{
				bHitTheHalfwayPoint = true;
				
				if(bItsAlreadyOnTheActor )
				{
					actor.TakeItOff();
				}
				else
				{
					bool bIsSafeOnUnderwear = garment.strName.ToLower().Contains("underwear") 
						|| garment.strName.ToLower().Contains("swimwear")
						|| garment.strName.ToLower().Contains("tattoo");
					// The current garment comes off before either put-on path.
					actor.TakeItOff();
					
					// When not putting on, the dyed garment is tried on with the caller's flag.
					// Otherwise garmentToPutOn is tried on with true.
					if(!bPuttingItOn)
						actor.TryItOn(garment, bPuttingOn, false);
					else
						actor.TryItOn(garmentToPutOn, bPuttingItOn, false);
					
					bItsAlreadyOnTheActor = !bPuttingItOn; //tricky: use the inverse to get the same dress hoisted behavior
					Debug.LogWarning("put garment ON "+ garment.strName + " and " + garment.strDetailedName +" and set ALREADY ON to "+bItsAlreadyOnTheActor );
				}
			}

			//Adjust the changing booth
			float fCurve = 1.0f - Mathf.Abs(fElapsed*2/cfTotalDuration - 1.0f);
			// fCurve is a triangle: 0 at the start, 1 at 0.25 s and 0 at 0.5 s. For example, an
			// elapsed time of 0.125 gives 1-|0.5-1| = 0.5, so the Y scale is 0.75 times
			// fParentScale.
			goChangingBooth.transform.localScale = new Vector3(1, fCurve*cfAuraHeightMultiplier, 1)*fParentScale;
		}
		
		return bCompleted;
	}

	/// <summary>
	/// Name of the actor's GameObject. AddDramaticCostumeChange compares it with requested names so
	/// that only one change runs per actor.
	/// </summary>
	public string ActorName
	{
		get{return actor.go.name;}
	}
}

/// <summary>
/// Store or closet controller named strStoreName. It owns the string lookup lists, the racks, the
/// UI atlases and the queue of costume changes.
/// </summary>
public class SurrealStore : MonoBehaviour
{
	public string strStoreName;
	/// <summary>
	/// Set by LoadInventory when the store name contains "closet" in any case. It makes the JSON
	/// path gender-specific and switches the OnGUI buttons.
	/// </summary>
	public bool InCloset = false;

	private Json 		json;

	/// <summary>
	/// Built last in LoadInventory from listColors in the same order, so the color stored as -1-k
	/// maps to acStoreColors[k].
	/// </summary>
	public Color[]		acStoreColors;

	Texture2D 			t2dStoreDialogBackground;
	Texture2D 			t2dStoreAtlas;
	Texture2D 			t2dOverlayAtlas;
	Texture2D			t2dLeftCornerAtlas;
	
	public Texture2D	t2dStorePatternAtlas;

	public Transform	trDynamicThumbnailGenerator;
	public Camera		DynamicThumbnailCamera;

	/// <summary>
	/// Filled only in the closet, by sorting Inventory SKUs on words in their JSON text. Because
	/// these are stacks, the last SKU pushed is on top.
	/// </summary>
	public System.Collections.Generic.Stack<Inventory.SKU> stackTops = new System.Collections.Generic.Stack<Inventory.SKU>();
	public System.Collections.Generic.Stack<Inventory.SKU> stackBottoms = new System.Collections.Generic.Stack<Inventory.SKU>();
	public System.Collections.Generic.Stack<Inventory.SKU> stackShoes = new System.Collections.Generic.Stack<Inventory.SKU>();
	public System.Collections.Generic.Stack<Inventory.SKU> stackSwimwear = new System.Collections.Generic.Stack<Inventory.SKU>();
	public System.Collections.Generic.Stack<Inventory.SKU> stackUnderwear = new System.Collections.Generic.Stack<Inventory.SKU>();
	public System.Collections.Generic.Stack<Inventory.SKU> stackTattoos = new System.Collections.Generic.Stack<Inventory.SKU>();
	/// <summary>
	/// Loaded in LoadStoreUIImages and handed to every rack together with the atlases.
	/// </summary>
	Object[]			aoPickerButtons;

	/// <summary>
	/// Lists of unique strings. The index an AddStore* method returns is the string's position in
	/// its list, and the shown code only appends, so those indices stay valid.
	/// </summary>
	private List<string>						listMeshes;
	private List<string>						listTextures;
	private List<string>						listTextureThumbnails;
	private List<string>						listHangers;
	private List<string>						listHangerMeshes;
	public List<string>							listColors;
	private List<string>						listPatterns;
	/// <summary>
	/// Counts every AddStoreColor call, duplicates included.
	/// </summary>
	int iTotalColorsReferenced;
	/// <summary>
	/// Filled by ref from Surreal.BuildAtlas.
	/// </summary>
	private int iPatternAtlasWidth;
	/// <summary>
	/// Created by LoadInventory only when the store text asset loads; until then it is null.
	/// </summary>
	List<DramaticCostumeChange>					listDramaticCostumeChanges;
	
	/// <summary>
	/// When true, OnGUI shows the store buttons. It is cleared by CloseAnyOpenRacks or by the first
	/// button, and each of them broadcasts an undress change.
	/// </summary>
	public bool bStoreWideTryingOn = false;
	
	GameObject[]								agoHangers;
	public GameObject[]							agoHangerMeshes;
	
	/// <summary>
	/// Indexed the same way as listPatterns.
	/// </summary>
	public Textile[]							aTextilePatterns;
	/// <summary>
	/// Three white textiles, one per material slot, that GetTextile recolors on demand.
	/// </summary>
	Textile[]									textileSingleColor;
	
	/// <summary>
	/// Sized to the number of JSON displays. Slots for missing or inactive shelves are left null at
	/// the end.
	/// </summary>
	SurrealStoreRack[]							aRacks;

	public Color[] Palette
	{
		get { return acStoreColors; }
	}
	
	public Texture2D PatternBook
	{
		get { return t2dStorePatternAtlas; }
	}

	/// <summary>
	/// A coroutine: yield return 0 waits one frame, so loading starts only after the star actor
	/// exists and prices are loaded.
	/// </summary>
	IEnumerator Start()
	{
		Surreal.bInModalDialog = false;
		
		while( Surreal.Star == null )
			yield return 0;
		
		while( Inventory.bPricesLoaded == false )
			yield return 0;
		
		LoadInventory();
	}
	
	/// <summary>
	/// Removing an item inside the foreach would break the enumeration, so only the last finished
	/// change found is removed after the loop. Any other finished change stays until a later frame.
	/// </summary>
	void Update()
	{
		DramaticCostumeChange dccRemove = null;
		if(listDramaticCostumeChanges != null && listDramaticCostumeChanges.Count > 0)
		{
			foreach( DramaticCostumeChange dc in listDramaticCostumeChanges )
			{
				if(dc.Advance( dc.bPuttingItOn ) == true)
				{
					dccRemove = dc;
				}
			}
		}
		
		if(dccRemove != null)
		{
			listDramaticCostumeChanges.Remove( dccRemove );
		}
	}
	
	/// <summary>
	/// Returns false with ssr null for an out-of-range index or an empty slot.
	/// </summary>
	public bool GetRack( int iIndex, ref SurrealStoreRack ssr )
	{
		ssr = null;
		if(iIndex >= 0 && iIndex < aRacks.Length)
			ssr = aRacks[iIndex];

		return ssr != null;
	}
		
	/// <summary>
	/// null is stored as an empty string, and a duplicate returns its existing index. Example: with
	/// the list [a, b], adding b returns 1, while adding c appends it and returns 2.
	/// </summary>
	private int AddItemToList( List<string> list, string strItem )
	{
		if(strItem == null) strItem = string.Empty;
		
		int iIndex = list.IndexOf( strItem );
		if(iIndex == -1)
		{
			iIndex = list.Count;
			list.Add( strItem );
		}
		return iIndex;	
	}

	public int AddStoreItemMesh( string strMesh)
	{
		return AddItemToList( listMeshes, strMesh );
	}
	
	/// <summary>
	/// The thumbnail path always uses the shorthand, while the texture path uses
	/// ThumbDifferentThanTexture instead when it is non-empty. Only the texture index is returned.
	/// </summary>
	public int AddStoreItemTexture( string strTexturePath, string strTextureShorthand, string ThumbDifferentThanTexture = ""  )
	{
		AddItemToList( listTextureThumbnails, Surreal.ExpandResourcePath( strTexturePath+"thumbs", strTextureShorthand ) );
		if(ThumbDifferentThanTexture != string.Empty) strTextureShorthand = ThumbDifferentThanTexture;
		return AddItemToList( listTextures, Surreal.ExpandResourcePath( strTexturePath+"textures", strTextureShorthand ) );
	}

	public int AddStoreItemHanger( string strHanger)
	{
		return AddItemToList( listHangers, strHanger );
	}
	
	public int AddStoreItemHangerMesh( string strHangerMesh)
	{
		return AddItemToList( listHangerMeshes, strHangerMesh );
	}
	
	/// <summary>
	/// GetColorFromName may rewrite the string by ref before the color test. Colors are encoded as
	/// -1-index, so the first color gives -1 and the third gives -3. Patterns return their list
	/// index from 0, so 0 always means a pattern.
	/// </summary>
	public int AddStoreColor( string strColorOrPattern)
	{
		int iIndex = 0;
		
		iTotalColorsReferenced++;
		
		Surreal.GetColorFromName(ref strColorOrPattern);
				
		if( Surreal.IsAColor( strColorOrPattern ) )
		{
			iIndex = -1 - AddItemToList( listColors, strColorOrPattern ); // negative index indicates color, not pattern
		}		
		else
		{
			iIndex = AddItemToList( listPatterns, strColorOrPattern );
		}
		
		return iIndex;
	}
	
	/// <summary>
	/// Reverses the AddStoreColor encoding: -3 reads listColors[2] and 2 reads listPatterns[2]. Any
	/// index outside both lists yields "n/a".
	/// </summary>
	public string GetStoreColorName( int iIndex )
	{
		string strName = "n/a";
		
		if(iIndex < 0)
		{
			int iArrayIndex = -iIndex - 1;
			if(iArrayIndex >= 0 && iArrayIndex < listColors.Count)
			{
				strName = listColors[iArrayIndex];
			}
		}
		else
		{
			if( iIndex < listPatterns.Count)
			{
				strName = listPatterns[iIndex];
			}
		}
		return strName;
	}

	/// <summary>
	/// Each path is split at its last '/' into an asset folder, loaded as a base GameObject, and a
	/// child name looked up inside it. The base object and its folder are carried by ref, including
	/// across the two calls in LoadInventory, so consecutive entries from the same folder load it
	/// once. Paths without '/' leave a null slot.
	/// </summary>
	private void LoadHangerObjects( List<string> list, ref GameObject[] ago, ref GameObject goBaseObject, ref string strLastBaseObject )
	{
		ago = new GameObject[list.Count];
		
		for(int iIndex = 0; iIndex < list.Count; iIndex++)
		{
			string strPath = list[iIndex];
			Debug.Log("object: "+strPath);
			// Paths that do not mention "bundle" are expanded under stores/cuts.
			if(strPath.IndexOf("bundle") == -1) 
			{
				strPath = Surreal.ExpandResourcePath( "stores/cuts", strPath );
			}

			Debug.Log("object: "+strPath);
			int iDelim = strPath.LastIndexOf('/');
			
			if(iDelim >=0 )
			{
				string strAssetFolder = strPath.Substring( 0, iDelim );
				
				string strChildFolder = strPath.Substring( iDelim+1 );

				if( strAssetFolder != strLastBaseObject )
				{
					 goBaseObject = (GameObject)Surreal.ResourcesLoad( strAssetFolder );
					if( goBaseObject == null )
					{
						Debug.LogError( "Cant find base object: " + strAssetFolder );
						// Retries once with the AssetResources/ prefix, and that prefixed folder
						// is what gets recorded as the last one loaded.
						strAssetFolder = "AssetResources/" + strAssetFolder;
						goBaseObject = (GameObject)Surreal.ResourcesLoad( strAssetFolder );
					}
					
					if(goBaseObject != null)
					{
						Debug.Log("Loading base object: " + strAssetFolder );
					}

					// The folder is recorded even if both loads failed, so later entries from the
					// same folder do not retry.
					strLastBaseObject = strAssetFolder;
				}
				
				ago[iIndex] = Surreal.FindChild( goBaseObject, strChildFolder );
			
				if(ago[iIndex] == null )
				{
					Debug.LogError("Unable to find " + strChildFolder + " in "+goBaseObject.name);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Creates one Textile per pattern name; with no patterns, aTextilePatterns is left as it was.
	/// </summary>
	private void LoadTextiles()
	{
		if(listPatterns != null && listPatterns.Count > 0)
		{
			aTextilePatterns = new Textile[ listPatterns.Count ];
			
			for (int i=0; i<listPatterns.Count; i++)
				aTextilePatterns [i] = new Textile (listPatterns[i] );
		}
	}
	
	/// <summary>
	/// Works in two passes: the first counts the entries that decode to valid color indices, and
	/// the second fills an array of exactly that size, skipping patterns and out-of-range values.
	/// Example with three store colors: {-1, 2, -3} gives [acStoreColors[0], acStoreColors[2]].
	/// Returns null for null input or when no colors are found.
	/// </summary>
	public Color[] BuildColorArray( int[] aiColorIndices)
	{
		Color[] acColorArray = null;
		
		if(aiColorIndices != null )
		{
			int iColorsFound = 0;
			int iTotalStoreColors = listColors.Count;
			for(int iIndex = 0; iIndex < aiColorIndices.Length; iIndex++)
			{
				int iActualColorIndex = (-aiColorIndices[iIndex]-1);
				if(iActualColorIndex >= 0 && iActualColorIndex < iTotalStoreColors)
				{
					iColorsFound++;
				}
			}
			
			if(iColorsFound > 0)
			{
				acColorArray = new Color[iColorsFound];
				
				int iColorSlot = 0;
				for(int iIndex = 0; iIndex < aiColorIndices.Length; iIndex++)
				{
					int iActualColorIndex = (-aiColorIndices[iIndex]-1);
					if(iActualColorIndex >= 0 && iActualColorIndex < iTotalStoreColors)
					{
						acColorArray[iColorSlot++] = acStoreColors[iActualColorIndex];
					}
				}
			}
		}
		
		return acColorArray;
	}
	
	/// <summary>
	/// A negative index recolors textileSingleColor[iMaterial] through SetColor, using white when
	/// the color is out of range; iMaterial must be 0 to 2. A pattern index past the list also
	/// falls back to white.
	/// </summary>
	public Textile GetTextile(int iIndex, int iMaterial = 0)
	{
		if( iIndex < 0)
		{
			Color cColor = Color.white;
			
			iIndex = -(iIndex+1);
			if(iIndex < listColors.Count)
			{
				cColor = Surreal.ColorFromString(listColors[iIndex]);
			}

			return textileSingleColor[iMaterial].SetColor( cColor );
		}
		else
		{
			if(iIndex < listPatterns.Count)
			{
				return aTextilePatterns[iIndex];
			}
			else
			{
				return textileSingleColor[iMaterial].SetColor( Color.white );
			}
		}
	}

	/// <summary>
	/// A missing or empty tag returns strDefault.
	/// </summary>
	private string LoadNodeWithDefault( Json json, int iNode, string strTag, string strDefault = null )
	{
		string strContent = json.Get( iNode, strTag, string.Empty );
		
		if(strContent == null || strContent == string.Empty)
			strContent = strDefault;
		
		return strContent;
	}
	
	/// <summary>
	/// Loads the file named at the JSON path under strBasePath. If there is no name or no result,
	/// it falls back to strDefault, unless the default is the same name that just failed.
	/// </summary>
	private Texture2D LoadStoreUIImage(Json json, string strJsonPath, string strBasePath, string strDefault )
	{
		Texture2D t2d = null;
		
		string strFilename = json.Get( strJsonPath, string.Empty );
		
		if(strFilename != null && strFilename != string.Empty)
		{
			t2d = (Texture2D)Surreal.ResourcesLoad( Surreal.ExpandResourcePath( strBasePath, strFilename ) );
		}
		if(t2d == null && strDefault != null && strDefault != string.Empty && strDefault != strFilename )
		{
			t2d = (Texture2D)Surreal.ResourcesLoad( Surreal.ExpandResourcePath( strBasePath, strDefault ) );
		}
		return t2d;
	}
	
	private void LoadStoreUIImages(Json json)
	{	
		t2dStoreDialogBackground=LoadStoreUIImage( json, "uibackground", "ui", "DialogBackgroundDark");
		t2dStoreAtlas=LoadStoreUIImage( json, "uistoreatlas", "ui/store", "StoreAtlas" );
		t2dOverlayAtlas=LoadStoreUIImage( json, "uistoreoverlays", "ui/store", "StoreOverlayAtlas" );
		// The left-corner atlas has no JSON override and drives the OnGUI buttons.
		t2dLeftCornerAtlas=(Texture2D)Surreal.ResourcesLoad( Surreal.ExpandResourcePath( "ui/store", "LeftCornerAtlas" )  );
		
		//Buttons...
		aoPickerButtons		= new Object[7];		
		aoPickerButtons[0]	= Surreal.ResourcesLoad( "bundle0/ui/buttons/arrow_left" );
		aoPickerButtons[1]	= Surreal.ResourcesLoad( "bundle0/ui/buttons/arrow_right" );
		
		aoPickerButtons[2]	= Surreal.ResourcesLoad( "bundle0/ui/thumbnails/thumb_selected" );
		aoPickerButtons[3]	= Surreal.ResourcesLoad( "bundle0/ui/thumbnails/none" );
		aoPickerButtons[4]	= Surreal.ResourcesLoad( "bundle0/ui/thumbnails/white" );
		aoPickerButtons[6]	= Surreal.ResourcesLoad( "bundle0/ui/thumbnails/colorpicker_gradient" );
	}
	
	/// <summary>
	/// Does nothing if a change for the same actor is still running, and only logs an error if
	/// LoadInventory has not created the list.
	/// </summary>
	public void AddDramaticCostumeChange(string strActorName, int iStoreRack, int iRackItem, int iBaseItemColor, int iDetail1ItemColor = -1, int iDetail2ItemColor = -1, bool bPuttingOn = false )
	{
		Debug.LogError("doing dramatic costume change with "+listDramaticCostumeChanges+" and "+iBaseItemColor+" and "+ iDetail1ItemColor+ " at "+System.DateTime.Now);
		
		if(listDramaticCostumeChanges != null)
		{
			foreach( DramaticCostumeChange dcc in listDramaticCostumeChanges )
			{
				if(dcc != null && dcc.ActorName == strActorName)
				{
					return;
				}
			}
			
			DramaticCostumeChange dccNew = new DramaticCostumeChange( strActorName, iStoreRack, iRackItem, iBaseItemColor, iDetail1ItemColor, iDetail2ItemColor, bPuttingOn);
			if(dccNew == null)
			{
				Debug.LogError("Failed to create dccNEW at "+System.DateTime.Now);
			}
			else
			{
				listDramaticCostumeChanges.Add( dccNew );
			}
		}
		else
		{
			Debug.LogError("listDramaticCostumeChanges was NULL at "+System.DateTime.Now);
		}
	}
	
	public void AddADramaticCostumeChangeBroadcast(string strActorName, int iStoreRack, int iRackItem, int iBaseItemColor, int iDetail1ItemColor = -1, int iDetail2ItemColor = -1, bool bPuttingOn = false )
	{
		// Sends the rack, item, three color indices and put-on flag to all Photon clients, sender
		// included; strActorName is not among the sent values.
		Hotspot.Router.RPC("BroadcastDramaticCostumeChange", PhotonTargets.All, new object[]{ iStoreRack, iRackItem, iBaseItemColor, iDetail1ItemColor, iDetail2ItemColor, bPuttingOn });
	}
	
	//Store A request from tapping the GUI
	public void TryPurchaseForOpenRack()
	{
		// Only the first rack that is trying something on gets the purchase.
		foreach( SurrealStoreRack ssr in aRacks )
		{
			if(ssr.bTryingItOn )
			{
				ssr.TryPurchase();
				break;
			}
		}
	}
	
	/// <summary>
	/// Clears every rack's try-on flag and closes open racks. If a store-wide try-on was active, it
	/// broadcasts a change with rack -1, which undresses the star.
	/// </summary>
	public void CloseAnyOpenRacks()
	{
		bool bChanged = false;
		
		foreach( SurrealStoreRack ssr in aRacks )
		{
			if(ssr.bTryingItOn )
			{
				ssr.bTryingItOn = false;
				Debug.LogWarning("turning tring on to FALSE for " +ssr.strRackName +" at "+ System.DateTime.Now);
			}
			
			if(ssr.IsRackOpen)
			{
				ssr.CloseTheRack();
			}
		}

		if(bStoreWideTryingOn)
		{
			bStoreWideTryingOn = false;
			
			AddADramaticCostumeChangeBroadcast( Surreal.Star.go.name, -1, -1, -1, -1, -1 );
		}
		
		Surreal.bInModalDialog = false;
	}
	
	public bool IsAnyRackOpen()
	{
		// Stops at the first open rack.
		bool bIsAnyRackOpen = false;
		foreach( SurrealStoreRack ssr in aRacks )
		{
			if(ssr.IsRackOpen == true )
			{
				return ssr.IsRackOpen;
			}
		}
		return bIsAnyRackOpen;
	}
	
	/// <summary>
	/// The closet SKU sorting runs even if the store text asset is missing; everything else needs
	/// it. Rack setup gets this store and the JSON before the hanger, textile, atlas, stocking and
	/// palette steps that read the lists.
	/// </summary>
	private void LoadInventory()
	{
		//Setup Mesh list
		int	i, iArray, iLength, iNullBecauseUnityIsSpecial = 0;
		TextAsset	textasset;
		Debug.Log( "Populating " + strStoreName );

		textasset = (TextAsset)Surreal.ResourcesLoad( "bundle0/Store"+strStoreName );
		if (strStoreName.ToLower().Contains("closet") )
		{
			InCloset = true;
			//Build filtered invetory lists
			if(Inventory.skuHolder != null && Inventory.skuHolder.skulist != null)
			{
				foreach(Inventory.SKU sku in Inventory.skuHolder.skulist)
				{
					// The category tests are substring matches on raw JSON text, checked in order.
					// An SKU whose text contains both "bottom" and "top" therefore goes to bottoms
					// only.
					if(sku.json.Contains("clothing"))
					{
						if(sku.json.Contains("bottom"))
						{
							stackBottoms.Push(sku);
						}
						else if(sku.json.Contains("top"))
						{
							stackTops.Push(sku);
						}
						else if(sku.json.Contains("shoes"))
						{
							stackShoes.Push(sku);
						}
					}
					else 
					{
						if(sku.json.Contains("swimwear"))
						{
							stackSwimwear.Push(sku);
						}
						else if(sku.json.Contains("underwear"))
						{
							stackUnderwear.Push(sku);
						}
						else if(sku.json.Contains("tattoo"))
						{
							stackTattoos.Push(sku);
						}
					}
				}
			}
		}
		
		if( textasset )
		{
			json = new Json( textasset.text );

			//Generic initiation of stuff ...
			int iStockNode = 0;
			listMeshes				= new List<string>(50);
			listTextures			= new List<string>(50);
			listTextureThumbnails	= new List<string>(50);
			listColors				= new List<string>(50);
			listPatterns			= new List<string>(50);
			
			listHangers				= new List<string>(50);
			listHangerMeshes		= new List<string>(50);
			
			listDramaticCostumeChanges = new List<DramaticCostumeChange>(1);
			
			// A leading '/' makes the search match only a root object named Store.
			GameObject goStoreCollider = GameObject.Find( "/Store" );
			Debug.Log( "Found /Store_Colliders" );		
			
			//We'll use either male or female (may need to re-evaluate this)
			string strJsonPath = Surreal.Star.IsFemale ? "female" : "male";
			
			//only the closet keeps the gender, the store leaves it out
			if(!InCloset) strJsonPath = string.Empty;
			
			string strCategory,
				strLayer,
				strGender;
			
				//Global items
				strCategory=json.Get( strJsonPath+"inventory.category", string.Empty );
				strLayer=json.Get( strJsonPath+"inventory.layer", string.Empty );
				strGender=json.Get( strJsonPath+"inventory.gender", string.Empty );
				
				LoadStoreUIImages( json );
				
				//Extract Displays
				if( json.Get( strJsonPath+"inventory.displays.node()", ref iStockNode ) )
				{
					
					Debug.Log( "Found displays..." );
					iNullBecauseUnityIsSpecial = iStockNode;
					
					iLength = json.GetChildCount( iNullBecauseUnityIsSpecial );
					aRacks = new SurrealStoreRack[iLength];
					
					int i2 = 0;
					// Walks the children of the displays node, keeping the previous index in
					// iNullBecauseUnityIsSpecial. The loop ends once GetNextSibling returns an
					// index not greater than the previous one.
					for( i = json.GetFirstChild(iNullBecauseUnityIsSpecial);
					i > iNullBecauseUnityIsSpecial;
					iNullBecauseUnityIsSpecial = i, i = json.GetNextSibling(iNullBecauseUnityIsSpecial))
					{
						string strShelvesName = json.Get( i, "name", string.Empty );
						
						GameObject goRack = Surreal.FindChild( goStoreCollider, strShelvesName );
						if(goRack == null)
						{
							Debug.LogError("coudnt find shelf "+ strShelvesName);
						}
						// Inactive shelves are skipped, and i2 counts only the racks actually
						// created.
						if(goRack != null && goRack.activeSelf)
						{
							SurrealStoreRack ssr = goRack.AddComponent<SurrealStoreRack>();
							aRacks[i2] = ssr;
							ssr.SetStoreUiImages( t2dStoreDialogBackground, t2dStoreAtlas, t2dOverlayAtlas, t2dLeftCornerAtlas, aoPickerButtons );
							
							ssr.SetUpTheRack( this, i2, strShelvesName, json, i, InCloset );
							i2++;
						}
					}

				}
				
				//Load in additional objects
				//Load hangers!
				string strLastBaseObject = string.Empty;
				GameObject goBaseObject = null;
				
				LoadHangerObjects( listHangers, ref agoHangers, ref goBaseObject, ref strLastBaseObject);
				LoadHangerObjects( listHangerMeshes, ref agoHangerMeshes, ref goBaseObject, ref strLastBaseObject);
				
				LoadTextiles( );
	
				// Create a texure atlas for the palette patterns 
				textileSingleColor = new Textile[3];
				for(iArray=0; iArray < textileSingleColor.Length; iArray++)
				{
                    textileSingleColor[iArray] = new Textile (Color.white);
				}
				
				// Built from aTextilePatterns after LoadTextiles has filled it.
				t2dStorePatternAtlas = Surreal.BuildAtlas( aTextilePatterns, listPatterns.Count, ref iPatternAtlasWidth);
				
				// Stocking comes after hangers, textiles and the atlas exist; null rack slots are
				// skipped.
				foreach( SurrealStoreRack ssr in aRacks )
				{
					if(ssr != null)
					{
						ssr.StockTheDisplay();
					}
				}
				
				//Load colors from json
				acStoreColors = new Color[listColors.Count];
				// Palette colors are parsed in listColors order, which keeps the -1-k encoding
				// valid for BuildColorArray.
				for(i = 0; i < listColors.Count; i++)
				{
					acStoreColors[i] = Surreal.ColorFromString(listColors[i]);
				}
		}
	}
	
	/// <summary>
	/// Returns null when the index is past the array or the template is missing. Clones stop
	/// receiving shadows and are moved to layer 14.
	/// </summary>
	GameObject CreateObjectFromTemplates( GameObject[] ago, int iIndex )
	{
		GameObject go = null;
		if(iIndex < ago.Length && ago[iIndex] != null)
		{
			go = GameObject.Instantiate(ago[iIndex]) as GameObject;
			if(go.GetComponent<Renderer>() != null)
			{
				go.GetComponent<Renderer>().receiveShadows = false;
			}
			
			go.layer = 14;
		}
		
		return go;
	}
	
	public GameObject Hanger( int iIndex )
	{
		return CreateObjectFromTemplates( agoHangers, iIndex );
	}
	
	public GameObject HangerMesh( int iIndex )
	{
		return CreateObjectFromTemplates( agoHangerMeshes, iIndex );
	}
	
	/// <summary>
	/// Buttons are 76 px squares, placed 82 px apart from (6,6). Each is cut from the left-corner
	/// atlas at an x offset of 0, 76, 152 or 228.
	/// </summary>
	public void OnGUI()
	{
		if( t2dLeftCornerAtlas != null )
		{
			GUI.BeginGroup(new Rect(0,0, Screen.width, Screen.height) );
				Rect rAtlas = new Rect(0,0, 0,0);
				Rect rScreen = new Rect(6,6,76,76);
				
				if( InCloset )
				{
					// The closet exit button shows only when a Hotspot navigator exists and
					// Hotspot.bInRoom is set.
					if( Hotspot.hotSunavi != null && Hotspot.bInRoom == true )
					{
						Surreal.ComputeAtlasRect( ref rAtlas, 3*76, 0, 76, 76, t2dLeftCornerAtlas );
						GUI.DrawTextureWithTexCoords( rScreen, t2dLeftCornerAtlas, rAtlas );
						
						if( Surreal.opi.Button( rScreen ) == true )
						{		
							string strPrepareRoomName = Hotspot.hotSunavi.PreClosetRoomName;
							// Falls back to the lowercased room type of the player's room.
							if(strPrepareRoomName == string.Empty || strPrepareRoomName == null)
							{
								strPrepareRoomName = HotelServices.myRoom.RoomType.ToLower();
							}
							// The star is undressed before leaving for the new scene.
							Surreal.Star.TakeItOff();
							Hotspot.hotSunavi.GotoNewScene(strPrepareRoomName, null, 0 );
						}
					}
				}
				else
				{
					if( bStoreWideTryingOn == true )
					{
						Surreal.ComputeAtlasRect( ref rAtlas, 0, 0, 76, 76, t2dLeftCornerAtlas );
						GUI.DrawTextureWithTexCoords( rScreen, t2dLeftCornerAtlas, rAtlas );

						if( Surreal.opi.Button( rScreen ) == true )
						{
							// Broadcasts rack -1, which undoes the try-on for everyone, then hides
							// these buttons.
							AddADramaticCostumeChangeBroadcast( Surreal.Star.go.name, -1, -1, -1, -1, -1 );
							bStoreWideTryingOn = false;
						}
						
						rScreen = new Rect( 6+(76+6), 6, 76, 76 );
						Surreal.ComputeAtlasRect( ref rAtlas, 76, 0, 76, 76, t2dLeftCornerAtlas );
						GUI.DrawTextureWithTexCoords( rScreen, t2dLeftCornerAtlas, rAtlas );
						
						if( Surreal.opi.Button( rScreen ) == true )
						{
							TryPurchaseForOpenRack();
						}
						
						// This third tile is drawn without a Button check.
						rScreen = new Rect( 6+2*(76+6), 6, 76, 76 );
						Surreal.ComputeAtlasRect( ref rAtlas, 152, 0, 76, 76, t2dLeftCornerAtlas );
						GUI.DrawTextureWithTexCoords( rScreen, t2dLeftCornerAtlas, rAtlas );
						
					}
				}
			GUI.EndGroup();
		}
	}
	
}

using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Store dialog for tattoo styles. It animates through six rack states (closed, opening, opening
/// rollback, open, closing rollback, closing), draws with IMGUI on repaint only, and hands purchase
/// work to the delegates assigned from outside.
/// </summary>
public class SurrealTattooDialog : MonoBehaviour
{

	// --------------------------------------------------------------------------------------------
	// Definitions
	// --------------------------------------------------------------------------------------------

	private const int 		ciDialogStateClosed 				= 0; 	// The rack is closed
	/// <summary>
	/// Opening runs from 0 to 110% of the open size over cfRackOpenInterval, then settles back to
	/// 100% in the opening rollback.
	/// </summary>
	private const int 		ciDialogStateOpening				= 1;	// The rack is opening up from a button to the full size
	private const int		ciDialogStateOpeningRollback		= 2;	// The rack is rolling back a little bit after having expanded
	private const int 		ciDialogStateOpen					= 3; 	// The rack is open and ready to use
	/// <summary>
	/// Closing first grows from 100% to 110% over cfRackRollbackInterval, then shrinks to 0 over
	/// cfRackOpenInterval in the closing state.
	/// </summary>
	private const int 		ciDialogStateClosingRollback		= 4; 	// The rack is rolling forward a little bit before fully closing
	private const int		ciDialogStateClosing				= 5;	// The rack is reversing the opening animation before closing

	private const float 	cfFurthestColorDistance 			= 1025.0f;	// Red + Green + Blue + (Alpha * 2) = Max
	/// <summary>
	/// Open size as a fraction of the screen. On a 1000x800 screen the open rack is 600x480 before
	/// the extra half button height is added in OnGUI.
	/// </summary>
	private const float     cfOpenWindowSize                    = 0.6f; 	// (as a percentage of the screen)
	private const float     cfRackOpenInterval               	= 0.3f; 	// in seconds
	private const float     cfRackRollbackInterval              = 0.1f; 	// in seconds
	/// <summary>
	/// The 10% overshoot is written out as 1.1f in OpenTheRack and CloseTheRack; changing this
	/// constant alone does not change the bounce.
	/// </summary>
	private const float 	cfRollbackPct						= 0.1f; 	// Just a small bounce beyond the target size

	private const float		cfStopButtonWidth					= 69.0f;	// STOP Button width
	
	private const float		cfButtonWidth						= 197.0f;	// Button width
	private const float		cfButtonHeight						= 89.0f;	// Button height

	private const float 	cfBalaceLabelX						= 0.0f;		// X Pos in atlas
	private const float 	cfPriceLabelX						= 128.0f;	// X Pos in atlas
	private const float 	cfBalaceLabelWidth					= 113.0f;	// Width in atlas
	private const float 	cfPriceLabelWidth					= 81.0f;	// Width in atlas

	private const float 	cfNumericFieldWidth					= 197.0f;	// Numeric field width in atlas
	private const float 	cfPriceHeight						= 54;		// Height in atlas

	private const bool		cbMayTryTattooOn					= true;

	private const float		fChangingBoothDuration				= 0.5f;		// in seconds
	
	// --------------------------------------------------------------------------------------------
	// METHODS TO DEFINE EXTERNALLY
	// --------------------------------------------------------------------------------------------

	public delegate void TattooCheckPurchaseDelegate(string strSKU, string strName, int iPrice, TattooStyleCheckPurchaseCallbackDelegate AfterPurchaseCheck);
	/// <summary>
	/// Receives the full avatar JSON with the tattoo layer replaced. It can be null when UpdateJson
	/// could not find the body/tattoo layers.
	/// </summary>
	public delegate void TattooPurchaseDelegate(string strNewAvatarJson, string strSKU, string strName, int iPrice);
	public delegate void TattooStyleCheckPurchaseCallbackDelegate();
	public delegate void TattooStyleTryDelegate(string strSKU, string strName);
	public delegate void TattooStyleSelectDelegate(string strSKU, string strName);
	public delegate void TattooStyleNoActionDelegate();
	
	// --------------------------------------------------------------------------------------------
	// The rack
	// --------------------------------------------------------------------------------------------

	public Texture2D		          t2dItemsAtlas;				// Items atlas
	public Texture2D		          t2dOverlayAtlas;				// Overlays atlas

	/// <summary>
	/// Appended to "store" to form the inventory resource name, so it must be set before Start
	/// runs.
	/// </summary>
	public String					  strStoreName = String.Empty;	// use for new backgrounds but old store

	/// <summary>
	/// No assignment of this field is shown here, and the BUY button does nothing while it is null.
	/// Once it is set, it must call the callback it is given for Purchase to run.
	/// </summary>
	public TattooCheckPurchaseDelegate	fnCheckPurchase;		// Checks the current transaction before buying
	public TattooPurchaseDelegate		fnPurchase;				// Writes the selected product into the JSON
	public TattooStyleSelectDelegate	fnSelect;				// Called when a style is selected
	public TattooStyleTryDelegate		fnTry;					// Tries it On on "me" or somewhere
	public TattooStyleNoActionDelegate	fnNoAction;				// Called when the rack is closed without action

	private int[]					  aiItemOverlays;

	// -----------------------------------------------------------------
	// External arrays
	// -----------------------------------------------------------------
	
	private string[]				  astrAvailableTattooStyleSKUs;
	private string[]				  astrAvailableTattooStyleMeshes;
	private string[]				  astrAvailableTattooStyleTextures;
	private string[]				  astrAvailableTattooStyleShaders;			// the shader names
	private string[]				  astrAvailableTattooStyleNames;
	/// <summary>
	/// Slots stay at -1 until a record is accepted. A price found in the SKU holder overrides the
	/// "p" value from the record.
	/// </summary>
	private int[]					  aiTattooStylePrices = null;				// be set starting just after LoadTattooStyles
	private float[]					  afAvailableTattooStyleCutouts;			// If the shader is know to have a cutout

	private string[]				  astrAvailableTattooColors;
	private string[]				  astrAvailableTattooColorNames;
	private Color[]					  acAvailableTattooColors;					// Built for speed
	private int[]					  aiColorIndices;							// Built for sorting both styles and colors

	private int[]					  aiTattooColorPrices = null;				// be set starting just after LoadTattooColors

	private bool					  bStartedDialog;							// has it been 20 secs

	// -----------------------------------------------------------------
	// Items available
	// -----------------------------------------------------------------

	private int					  	  iTattooStyleCount;
	private int					  	  iTattooColorCount;
	/// <summary>
	/// Holds the price shown for the selected style. TryPurchase and Purchase pass it on, so it
	/// must be set by a draw pass before BUY is handled.
	/// </summary>
	private int						  iCurrentConfigurationPrice = -1;			// A state variable that is reset for each window opening

	// -----------------------------------------------------------------
	// Rack states
	// -----------------------------------------------------------------

	private int					  	  iCurrentItem = -1;
	private int					  	  iCurrentColor = -1;

	private int					  	  iRackState = ciDialogStateClosed;

	private float				  	  fWindowEventStartTime;	// time a animation started
	/// <summary>
	/// The height is enlarged in OnGUI every frame, after ComputeWindowRect has reset it.
	/// </summary>
	private Rect					  rWindow = new Rect();		// Current window as computed by ComputeRack

	// Scaling Parameters
	private	float					  fStartPct;				// Starting percentage
	/// <summary>
	/// Also scales the STOP button, BUY button and price field, so they grow and shrink with the
	/// rack.
	/// </summary>
	private float					  fCurrentPct;				// Initialize current pct
	private float				  	  fTargetPct;				// Initialize target pct

	private bool					  bTryingItOn = false;		// Did I press "Try It On"
	private bool					  bCanIWearTheseThings = true;				// can I afford stuff to wear

	private string					  strNewJson = String.Empty;
	
	private bool					  bNeedToChange = true;
	
	// -----------------------------------------------------------------
	// Atlas resources
	// -----------------------------------------------------------------
	
	private Rect 					  rAtlas;							// Cached rectangle

	/// <summary>
	/// True for 2.5 seconds after the price field is clicked. During that time the balance label is
	/// drawn and no number is shown.
	/// </summary>
	private bool					  bDisplayingBalanceNotPrice	= false;
	private float					  fPriceTime;

	private Vector2					  f2RackClick;						// Position on the screen where the rack was clicked

	private int					  	  iItemsAvailable;				// Number of Available Items

	private Picker					  pickerItems;
	private Picker					  pickerColors;
	
	private UnityEngine.Object[]	  aoPickerButtons;

	// UI
	private Texture2D                 t2dStoreDialogBackground; // almost like the metaverse
	private Texture2D                 t2dStoreAtlas;            // We still need an atlas for the UI
	private Rect                      rBackgroundBorders;       // Borders in pixel units

	// Try It On State	
	private float					  fTryItOnTime = 0.0f;
	private GameObject				  goChangingBooth;


	// --------------------------------------------------------------------------------------------
	// Load a store UI image from the path given in the JSON, or fall back to a default image
	// --------------------------------------------------------------------------------------------
	private Texture2D LoadStoreUIImage(Json json, string strJsonPath, string strBasePath, string strDefault)
	{
		Texture2D t2d = null;
		String strUrl = json.Get(strJsonPath,String.Empty);

		if(strUrl != String.Empty && strUrl != null)
		{
			String strPath = Surreal.ExpandResourcePath(strBasePath,strUrl);
			t2d = (Texture2D)Surreal.ResourcesLoad(strPath);
		}

		// This comparison is weird because we only need the last default load if it's different
		// than the alternate load.
		if(t2d == null && strDefault != null && strDefault != String.Empty && strDefault != strUrl)
		{
			t2d = (Texture2D)Surreal.ResourcesLoad(Surreal.ExpandResourcePath(strBasePath,strDefault));
		}

		return t2d;
	}


	/// <summary>
	/// Builds only the inner members of a tattoo layer object, without braces. It returns an empty
	/// string when no valid item is selected.
	/// </summary>
	private string RenderNewJson()
	{
		string strRenderedJson = string.Empty;


		if(iCurrentItem >= 0 && iCurrentItem < iTattooStyleCount)
		{
			strRenderedJson = 
					"\"t\":\"" + astrAvailableTattooStyleTextures[iCurrentItem] + "\"," +
			                "\"c\":\"#000000\"," +
			                "\"s\":\"" + astrAvailableTattooStyleShaders[iCurrentItem] + "\"";
		}

		return strRenderedJson;
	}

	private void LoadUIImages(Json json)
	{
		// Each image falls back to a named default when the JSON path is missing or does not load.
		t2dStoreDialogBackground    = LoadStoreUIImage(json,"uibackground"   , "ui"        , "DialogBackgroundDark");
		t2dStoreAtlas               = LoadStoreUIImage(json,"uistoreatlas"   , "ui/store"  , "StoreAtlas");
		t2dOverlayAtlas             = LoadStoreUIImage(json,"uistoreoverlays", "ui/store"  , "StoreOverlayAtlas");
		
		// ----------------------------------------------------------------------------------
		// This is the atlas whose cells show what the item will look like in the rack
		// ----------------------------------------------------------------------------------
		t2dItemsAtlas = LoadStoreUIImage(json,"inventoryatlas","ui/thumbnails/tattoos" , "StoreOverlayAtlas");


		// The 9-patch border is half the texture size minus one, so only the centre column and row
		// stretch. For a 64x64 background the border is 31 on every side.
		rBackgroundBorders          = new Rect(	t2dStoreDialogBackground.width  / 2 - 1,
		                                      	t2dStoreDialogBackground.height / 2 - 1,
		                                      	t2dStoreDialogBackground.width  / 2 - 1,
		                                      	t2dStoreDialogBackground.height / 2 - 1 );

		
		if (t2dStoreAtlas == null)
		{
			Debug.LogError("t2dStoreAtlas empty");
		}
		if (t2dItemsAtlas == null )
		{
			Debug.LogError("t2dItemsAtlas empty");
		}

		// Index 5 is never filled here, and OnGUI's fallback also leaves index 4 empty; Picker
		// must tolerate null entries.
		aoPickerButtons = new UnityEngine.Object[7];
		aoPickerButtons[0] = Surreal.ResourcesLoad("bundle0/ui/buttons/arrow_left");
		aoPickerButtons[1] = Surreal.ResourcesLoad("bundle0/ui/buttons/arrow_right");
		aoPickerButtons[2] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/thumb_selected");
		aoPickerButtons[3] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/none");
		aoPickerButtons[4] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/white");
		aoPickerButtons[6] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/colorpicker_gradient");

	}

	// -----------------------------------------------------------------
	// Load the store definitions from a text file based in the bundle.
	// -----------------------------------------------------------------
	private bool LoadTattooStyles(Json json,String strFilename)
	{
		// Node 0 is taken as the document root where the "styles" search starts.
		int iNode = 0;
		
		if (json.FindChild(iNode, "styles", ref iNode))
		{
			if (json.GetType(iNode) == (int)Json.NodeType.eArray)
			{
				int iItemNumber = 0;
				iTattooStyleCount = 0;

				int iChildCount = json.GetChildCount(iNode);

				aiTattooStylePrices                        = new int 	 [iChildCount];
				astrAvailableTattooStyleSKUs               = new String [iChildCount];
				astrAvailableTattooStyleMeshes             = new String [iChildCount];
				astrAvailableTattooStyleTextures           = new String [iChildCount];
				astrAvailableTattooStyleShaders            = new String [iChildCount];
				astrAvailableTattooStyleNames              = new String [iChildCount];
				afAvailableTattooStyleCutouts              = new float  [iChildCount];

				for(int iSlot = 0; iSlot < iChildCount; iSlot++)
				{
					aiTattooStylePrices[iSlot] = -1;
					afAvailableTattooStyleCutouts[iSlot] = 0.0f;
					// This indexes with iTattooStyleCount, which is still 0, so only slot 0 is
					// cleared here. The other shader slots are written only when a record is
					// accepted.
					astrAvailableTattooStyleShaders[iTattooStyleCount]  = string.Empty;
				}
				
				// Rejected records do not advance iTattooStyleCount. The next record reuses that
				// slot and overwrites the partial values, which keeps accepted entries packed at
				// the front.
				for (iNode = json.GetFirstChild(iNode); iTattooStyleCount < iChildCount && json.NodeIsValid(iNode); iNode = json.GetNextSibling(iNode))
				{
					String strShader = string.Empty;
					String strPartNode = string.Empty;
					String strCategory = string.Empty;
					String strCutout   = string.Empty;
					String strBadRecord = string.Empty;
					float fCutout = 0.0f;

					// Checks run in a fixed order, and only the first failure per record is
					// logged.
					if(!json.Get(iNode, "sku", ref astrAvailableTattooStyleSKUs[iTattooStyleCount], String.Empty))
					{
						strBadRecord = " - Missing SKU";
					}
					else if(!json.Get(iNode, "n", ref astrAvailableTattooStyleNames[iTattooStyleCount], String.Empty))
					{
						strBadRecord = " - Missing name";
					}
					else if(!json.Get(iNode, "t", ref astrAvailableTattooStyleTextures[iTattooStyleCount], String.Empty))
					{
						strBadRecord = " - Missing texture";
					}
					else if(!json.Get(iNode, "p", ref aiTattooStylePrices[iTattooStyleCount]))
					{
						strBadRecord = " - Missing price";
					}
				
					// Check the SKUs and set the prices for the SKUs that will be found in the SKU Holder.
					
					else if(astrAvailableTattooStyleNames[iTattooStyleCount].Length == 0)
					{
						strBadRecord = " - Missing name";
					}
					else if(astrAvailableTattooStyleTextures[iTattooStyleCount].Length == 0)
					{
						strBadRecord = " - Missing texture";
					}
					else
					{
						foreach (Inventory.SKU sku in Inventory.skuHolder.skulist)
						{
							// This is a substring match, so the first SKU whose name contains this
							// SKU wins. A short SKU can therefore pick up the price of a longer
							// one.
							if (sku.SKUName.Contains(astrAvailableTattooStyleSKUs[iTattooStyleCount]))
							{
								aiTattooStylePrices[iTattooStyleCount] = sku.RealsPrice;
								break;
							}
						}
						
						json.Get(iNode, "s", ref strShader   , string.Empty);
						json.Get(iNode, "cutout"    , ref afAvailableTattooStyleCutouts[iTattooStyleCount] );
						
						// With no shader given, a nonzero cutout selects the cutout shader and
						// zero selects plain transparent.
						if(strShader.Length == 0)
						{
							strShader = (afAvailableTattooStyleCutouts[iTattooStyleCount] == 0.0f) 
								? "Transparent/Diffuse"
									: "Transparent/Cutout/Diffuse";
						}

						astrAvailableTattooStyleShaders[iTattooStyleCount] = strShader;
						
						iTattooStyleCount++;
						
					}
					
					if(strBadRecord.Length > 0)
					{
						// iItemNumber counts every record read, accepted or not, so the logged
						// number is the record's position in the file.
						Debug.LogError("Bad style record #" + iItemNumber + " in " + strFilename + strBadRecord);
					}
					
					iItemNumber++;
				}
				
			}
		}

		// We should be done here
		iItemsAvailable = iTattooStyleCount;

		return iTattooStyleCount > 0;


	}

	// -----------------------------------------------------------------
	// Load the store definitions from a text file based in the bundle.
	// -----------------------------------------------------------------
	private bool LoadTattooColors(Json json,String strFilename)
	{
		int iNode = 0;

		// lets load the inventory from an array definition
		if (json.FindChild(iNode, "colors", ref iNode))
		{
			if (json.GetType(iNode) == (int)Json.NodeType.eArray)
			{
				int iItemNumber = 0;
				iTattooColorCount = 0;
				
				
				int iChildCount = json.GetChildCount(iNode);
				
				aiTattooColorPrices                        = new int 	 [iChildCount];
				astrAvailableTattooColors                  = new String [iChildCount];
				astrAvailableTattooColorNames              = new String [iChildCount];
				acAvailableTattooColors                    = new Color  [iChildCount];
				aiColorIndices							   = new int 	[iChildCount];

				for(int iSlot = 0; iSlot < iChildCount; iSlot++)
				{
					aiTattooColorPrices[iSlot] = -1;
					aiColorIndices[iSlot] = 0;
				}
				
				for (iNode = json.GetFirstChild(iNode); iTattooColorCount < iChildCount && json.NodeIsValid(iNode); iNode = json.GetNextSibling(iNode))
				{
					String strColor = string.Empty;
					String strColorName = string.Empty;
					String strBadRecord = string.Empty;
					
					json.Get(iNode, "n", ref strColorName   , string.Empty);
					json.Get(iNode, "c", ref strColor       , string.Empty);
					
					if(!json.Get(iNode, "p", ref aiTattooColorPrices[iTattooColorCount]))
					{
						strBadRecord = " - Missing price";
					}
					else if(strColorName.Length == 0)
					{
						strBadRecord = " - Missing name";
					}
					else if(!Surreal.IsAColor(strColor))
					{
						strBadRecord = " - Missing color";
					}
					else
					{
						acAvailableTattooColors[iTattooColorCount]             = Surreal.ColorFromString(strColor);
						astrAvailableTattooColors[iTattooColorCount]           = strColor;
						astrAvailableTattooColorNames[iTattooColorCount]       = strColorName;
						// Stores negative indices: color 0 gets -1, color 1 gets -2. The negative
						// range keeps them apart from non-negative values.
						aiColorIndices[iTattooColorCount]					   = -1 - iTattooColorCount;
						iTattooColorCount++;
					}
					
					if(strBadRecord.Length > 0)
					{
						Debug.LogError("Bad color record #" + iItemNumber + " in " + strFilename + strBadRecord);
					}
					
					iItemNumber++;
				}
				
			}
		}
		
		return iTattooColorCount > 0;
		
	}
	// ---------------------------------------------------------------
	// Let the application/star get going
	// ---------------------------------------------------------------

	private void Display()
	{
		OpenTheRack();
	}

	private void Update()
	{

		// if we need to wait for "real" startup activities
		if(!bStartedDialog && Time.time > 20.0f)
		{
			bStartedDialog = true;
		}
	
	}
	
	private void ShowSelection(String strSKU, String strName)
	{
		if (strName != null)
		{
			Debug.Log("User selected " + strName);
		}
	}

public void InitializeTattooOptions(String strTattooInventory, TattooPurchaseDelegate fnPurchase, TattooStyleSelectDelegate fnSelect, TattooStyleTryDelegate fnTry)
{
	this.fnPurchase = fnPurchase;
	this.fnSelect = fnSelect;
	this.fnTry = fnTry;
	
	Json jsonStore = new Json(strTattooInventory);
	this.LoadTattooStyles(jsonStore, "store" + strStoreName + ".txt");
	LoadUIImages(jsonStore);
}

	IEnumerator Start()
	{
		// Waits for the star and for inventory prices, because LoadTattooStyles reads prices from
		// Inventory.skuHolder.
		while (Surreal.Star == null)
		{
			yield return 0;
		}

		while (!Inventory.bPricesLoaded)
		{
			yield return 0;
		}

		string strFile = "bundle0/store" + strStoreName;
		
		TextAsset ta = (TextAsset)Surreal.ResourcesLoad(strFile);
		
		if (!ta)
		{ // Just get out of here
			Debug.LogError("Could not open store inventory: " + strFile);
			yield break;
		}
		
		// Purchase and try callbacks are null here, so a buy only posts the avatar unless
		// fnPurchase is set later.
		InitializeTattooOptions(ta.text, null, ShowSelection, null);
	}

public void SetStoreUiImages(Texture2D t2dStoreDialogBackground, Texture2D t2dStoreAtlas, Texture2D t2dOverlayAtlas, UnityEngine.Object[] aoPickerButtons)
{
	this.t2dStoreDialogBackground = t2dStoreDialogBackground;
	// Same border rule as LoadUIImages. The background passed in must be non-null.
	rBackgroundBorders = new Rect(	t2dStoreDialogBackground.width  / 2 - 1,
	                              	t2dStoreDialogBackground.height / 2 - 1,
	                              	t2dStoreDialogBackground.width  / 2 - 1,
	                              	t2dStoreDialogBackground.height / 2 - 1 );
	
	this.t2dStoreAtlas             = t2dStoreAtlas;
	this.t2dOverlayAtlas           = t2dOverlayAtlas;
	this.aoPickerButtons           = aoPickerButtons;
}

	// ---------------------------------------------------------------
	// just a central state changer function.
	// ---------------------------------------------------------------

	private void ChangeState(int iNewState, float fStartPct, float fTargetPct)
	{
		fWindowEventStartTime  	= Time.time;
		this.fStartPct  		  = fStartPct;
		this.fTargetPct 		  = fTargetPct;		
		iRackState            	= iNewState;
	}
	
	/// <summary>
	/// Compares only the first iMax entries. iIndex is left unchanged when nothing matches.
	/// </summary>
	private bool FindString(String str, String[] astr, int iMax, ref int iIndex)
	{
		for(int iPos = 0; iPos < iMax; iPos++)
		{
			if(str == astr[iPos])
			{
				iIndex = iPos;
				return true;
			}
		}
		
		return false;
	}

	private void TryItOn()
	{
		// ---------------------------------------------------------
		// Render the changing booth and resize it
		// ---------------------------------------------------------
		if(goChangingBooth == null)
		{
			goChangingBooth = GameObject.CreatePrimitive(PrimitiveType.Capsule);
			
			goChangingBooth.transform.localScale = new Vector3(1,1.5f,1);
			// The collider is disabled so the booth capsule does not block or push the avatar it
			// surrounds.
			goChangingBooth.GetComponent<Collider>().enabled = false;

			// Find the Specular shader.
			Shader shader = Shader.Find ("Specular");

			// Create a material.
			Material material = new Material (shader);
			if(material == null)
			{
				Debug.LogWarning("cant find shader Specular");
			}
			material.mainTexture=(Texture2D)Resources.Load("_Textures/Lounge/FX/BlueFire_Diffuse");

			goChangingBooth.GetComponent<Renderer>().material = material;
		}
		
		// Position the booth below the star
		Vector3 v3Position = Surreal.Star.go.transform.position;
		// Lowers the capsule by 1.5 units under the star's position.
		v3Position.y -= 1.5f;
		goChangingBooth.transform.position = v3Position;
		bNeedToChange = true;
		
		// Record the time so we can turn it off.
		fTryItOnTime = Time.time;
	}

	public void OpenTheRack(GameObject goTarget = null)
	{
		fStartPct                               = 0.0f;
		fTargetPct                              = 1.1f;
		iRackState                              = ciDialogStateOpening;	
		// The rack grows out of the last pointer position and lerps toward the centred rectangle
		// while opening.
		f2RackClick								= Surreal.opi.v2Last;
		
		if(iCurrentItem == -1)
		{
			pickerItems = new Picker(0);
			pickerColors = new Picker(0, "Tattoo colors");

			iCurrentItem = 0;
			iCurrentColor = 0;
		}
		// The modal flag is raised at every opening, as CloseTheRack lowers it at every closing.
		Surreal.bInModalDialog = true;
		
		fWindowEventStartTime                   = Time.time;

	}
	
	private void UserChoseAnItem(int iItem)
	{
		if(iItem >= 0 && iItem < iItemsAvailable)
		{
		}
	}

	/// <summary>
	/// iPos must point at an opening quote. On success it ends just past the closing quote; a
	/// backslash skips the next character. Running off the end sets -1 and returns false.
	/// </summary>
	private bool SkipString(string str, ref int iPos)
	{
		while(true)
		{
			iPos++;

			if(iPos >= str.Length)
			{
				iPos = -1;
				break;
			}
			
			if(str[iPos]== '\\')
			{
				iPos++;
				continue;
			}

			if(str[iPos] == '"')
			{
				iPos++;
				break;
			}
		}

		return iPos > 0;
	}

	/// <summary>
	/// iPos must sit just after an already-consumed opening bracket, so depth starts at 1. It
	/// returns the index of the matching close, or -1. Braces inside strings are also counted.
	/// </summary>
	private static int FindMatch(string str, int iPos, char chOpen, char chClose)
	{
		int iDepth = 1;
		
		while(true)
		{
			if(iPos < 0 || iPos == str.Length)
			{
				iPos = -1;
				break;
			}

			if(str[iPos] == chOpen)
			{
				iDepth++;
			}
			else if(str[iPos] == chClose)
			{
				if(--iDepth == 0)
				{
					break;
				}
			}

			iPos++;
		}

		return iPos;
	}

	internal static string UpdateJson(string strLayerGroup, string strLayer, string strNewJson)
	{
		String strLayerGroupQuery = "\"" + strLayerGroup + "\":{";

		string strJson = Surreal.Star.JSON;
		// The test is > 0 rather than >= 0, because a key at index 0 cannot follow the outer '{'.
		int iPos = strJson.IndexOf(strLayerGroupQuery);
		if(iPos > 0)
		{
			int iMatch = FindMatch(strJson,iPos + strLayerGroupQuery.Length, '{', '}');
			
			if(iMatch > 0)
			{
				String strLayerQuery = "\"" + strLayer + "\":{";
				// Looks for the layer only between the group start and the group's closing brace.
				// The count argument is iMatch - iPos, measured from iPos + 1, so the range
				// reaches that brace.
				iMatch = strJson.IndexOf(strLayerQuery,iPos + 1, iMatch - iPos);
				if(iMatch > 0)
				{
					int iLast = FindMatch(strJson,iMatch + strLayerQuery.Length,'{', '}');
					// Keeps the text up to and including the layer's '{', then adds the new
					// members and the text from the layer's '}' on, so only the layer body is
					// replaced. For {"body":{"tattoo":{"x":1}}} and new text N, the result is
					// {"body":{"tattoo":{N}}}.
					return strJson.Substring(0,iMatch + strLayerQuery.Length) + strNewJson + strJson.Substring(iLast);
				}
			}
		}


		return null;
	}

	/// <summary>
	/// This always returns false; only strNewJson is set for later use.
	/// </summary>
	bool GetJsonForNewTattoo()
	{
		bool bRval = false;

		// Render the new JSON
		strNewJson = RenderNewJson();

		// Check it
		Json j = new Json("{\"Tattoo\":{" + strNewJson + "}}");
		if(j != null)
		{
		}

		return bRval;
	}

	private void TryPurchase()
	{
		if(fnCheckPurchase != null)
		{
			// Runs only after the item picker has set iCurrentItem, and Purchase is handed over as
			// the callback.
			fnCheckPurchase( astrAvailableTattooStyleSKUs[iCurrentItem], 
			                 astrAvailableTattooStyleNames[iCurrentItem], 
			                 iCurrentConfigurationPrice,
			                 Purchase);
		}
	}

	private void Purchase()
	{
		// Render the new JSON
		GetJsonForNewTattoo();

		// UpdateJson returns null when the layers are missing, and the null is still passed to
		// fnPurchase and SetAvatar.
		string strNewAvatarJson = UpdateJson("body","tattoo",strNewJson);

		if(fnPurchase != null)
		{
			fnPurchase( strNewAvatarJson, 
			            astrAvailableTattooStyleSKUs[iCurrentItem], 
			            astrAvailableTattooStyleNames[iCurrentItem], 
			            iCurrentConfigurationPrice );
		}

        StartCoroutine(HotelServices.SetAvatar(strNewAvatarJson));

		// The star keeps the new tattoo among its garments, which a redress draws from.
		Surreal.Star.TryItOn(new Garment(new Json("{" + strNewJson + "}"), 0, Actor.FindLayer("tattoo"), Surreal.Star.Gender), true);
	}

	private void CloseTheRack()
	{
		fWindowEventStartTime    = Time.time;
		// Closing always starts from full size, even if it was triggered mid-animation.
		fStartPct                = 1.0f;									// we know it's at 100% 
		fTargetPct               = 1.1f;
		iRackState               = ciDialogStateClosingRollback; 
		// The modal flag drops at once, before the closing animation finishes.
		Surreal.bInModalDialog   = false;

    }

	// Wait until the rack is closed, then upload a screenshot
	//-------------------------------------------------------------------------
	IEnumerator WaitTillRackClosedAndSendPicture ()
	{
		// Polls every rollback interval until ComputeWindowRect sets the closed state.
		while (iRackState != ciDialogStateClosed)					// while the rack is still closing, don't do anything
			{
			yield return new WaitForSeconds(cfRackRollbackInterval);	// check back after a short period of time
		}
		
		// Upload the full image, no user tagging
		StartCoroutine(HotelServices.ScreenshotUploadToAmazonS3(true, false, true));			// upload this to the clientproxy and then on to S3
	}


	//-------------------------------------------------------------------------
	// Update the rack window rectangle based on the status and time
	//-------------------------------------------------------------------------
	private void ComputeWindowRect()
	{
		float fRackInterval = cfRackOpenInterval;

		// Shorter rollbacks after opening and closing
		if(iRackState == ciDialogStateClosingRollback || iRackState == ciDialogStateOpeningRollback)
		{
			fRackInterval = cfRackRollbackInterval;
		}

		// load the timeframe
		float fTimePct   = (Time.time - fWindowEventStartTime) / fRackInterval;	// get the time from the beginning of the rack sequence
		float fRackSize  = cfOpenWindowSize;

		// If we haven't yet finished, we can construct the frame in the normal way.
		// OtherWise, we need to advance the state variable
		if(fTimePct < 1.0f)
		{
			fCurrentPct = fStartPct + (fTargetPct - fStartPct) * fTimePct;	// compute the current percentage
			fRackSize   = cfOpenWindowSize * fCurrentPct;   				// multiply by the standard velocity
		}
		else // if we did finish, we need to update the rack state now
		{
			switch(iRackState)
			{
			case ciDialogStateOpening:				// If we were opening, we just finished opening

				fWindowEventStartTime	= Time.time;
				fStartPct				= fTargetPct;
				fTargetPct				= 1.0f;
				iRackState				= ciDialogStateOpeningRollback;	// Go to Rollback State
				break;

			case ciDialogStateOpeningRollback:		// After rollback, we are open

				fWindowEventStartTime	= Time.time;
				iRackState				= ciDialogStateOpen;	// Go to Open State
				// fCurrentPct keeps its last value from the rollback, close to 1.0, so the button
				// sizes may not hit exactly 100%.
				fStartPct				= fTargetPct				= 1.0f;
				break;

			case ciDialogStateClosingRollback:		// After rollback, we shrink to nothing

				fWindowEventStartTime	= Time.time;
				fStartPct				= fTargetPct;
				fTargetPct				= 0.0f;
				iRackState				= ciDialogStateClosing;
				break;

			case ciDialogStateClosing:

				iRackState				= ciDialogStateClosed;
				fRackSize = 0.0f;
				break;
				
			}

		}

		rWindow.x                = Screen.width  * (1 - fRackSize ) / 2;				// Center regardless of how large it is
		// Dividing by 4 instead of 2 puts three quarters of the spare height below the rack, so it
		// sits above centre.
		rWindow.y                = Screen.height * (1 - fRackSize ) / 4;				// Center from Y/4

		// Compute based on pct while we are rolling up and rolling back
		if(iRackState == ciDialogStateOpening || iRackState == ciDialogStateOpeningRollback)
		{
			// Mixes the click point and the centred position by fCurrentPct. At 0 it starts at the
			// click, at 1 it is fully centred. The overshoot above 1 pushes it slightly past the
			// centre.
			rWindow.x    = rWindow.x * fCurrentPct + f2RackClick.x * (1 - fCurrentPct);
			rWindow.y    = rWindow.y * fCurrentPct + f2RackClick.y * (1 - fCurrentPct);
		}

		rWindow.width      = Screen.width *  fRackSize;								// Make it scale nicly with the screen
		rWindow.height     = Screen.height * fRackSize;								// Make it scale nicly with the screen
	}

    private void DrawDigit(ref Rect r, int iDigit)
    {
		// Start x positions of 12 glyphs along one atlas row, with a closing bound. The width is
		// the next entry minus this one, so glyph 0 is 15 px wide. Index 10 is drawn as the minus
		// and 11 as the thousands separator.
		int[] 		aiDigits  	= { 	0, 15, 21, 34, 48, 61, 74, 90, 103, 116, 131, 144, 147	};
		if(iDigit >= 0 && iDigit <= 11)
		{
			int iXPos  = aiDigits[iDigit];
			int iWidth = aiDigits[iDigit + 1] - iXPos;
			
			// Digits are drawn right to left, each one moving the rect left by its own width.
			r.x -= iWidth;
			r.width = iWidth;

			Surreal.ComputeAtlasRect(ref rAtlas, iXPos, 256.0f + 128.0f, iWidth, cfPriceHeight, t2dStoreAtlas);
			GUI.DrawTextureWithTexCoords(r, t2dStoreAtlas, rAtlas );
		}     	
    	
    }

    private void DrawNumber(Rect r, int iNumber)
    {
    	Rect rCopy = new Rect(r);

    	// The rightmost digit starts 1.2 heights in from the right edge of the field.
    	rCopy.x = r.x + r.width - r.height * 1.2f;

    	if(iNumber == 0)
    	{
    		DrawDigit(ref rCopy,0);
    	}
    	else
    	{
    		bool bNegative = iNumber < 0;
    		
    		if(bNegative)
    		{
    			iNumber = -iNumber;
    		}
    		
    		int iThousands = 0;

    		while(iNumber > 0)
    		{
    			// Every fourth digit first draws a separator, so 1234567 is laid out as 1,234,567.
    			if(++iThousands == 4)
    			{
    				DrawDigit(ref rCopy,11);
    				iThousands = 1;
    			}

    			DrawDigit(ref rCopy,iNumber % 10);
    			iNumber /= 10;
    		}
    		
    		if(bNegative)
    		{
				DrawDigit(ref rCopy,10);
    		}
    	}
    	
    }

	// -----------------------------------------------------------------
	// Draw the rack
	// -----------------------------------------------------------------
	void OnGUI()
	{
		// Only draw on repaint
		if(Event.current.type != EventType.Repaint)
		{
			return;
		}

		// Only draw while the rack isn't closed
		if(iRackState != ciDialogStateClosed)
		{
			ComputeWindowRect();
			
			float fStopSize = fCurrentPct * cfStopButtonWidth;
			float fButtonWidth  = fCurrentPct * cfButtonWidth;
			float fButtonHeight = fCurrentPct * cfButtonHeight;

			// Adds half a button height so the BUY button can hang below the background, which is
			// drawn without that extra.
			rWindow.height += fButtonHeight / 2.0f;

			GUI.BeginGroup(rWindow);

				if(!bTryingItOn)
				{
					Rect rBackground = new Rect(0,0,rWindow.width,rWindow.height - fButtonHeight / 2.0f);
										
					// ----------------------------------------------------------------
					// Draw the rack background with a 9-patch
					// ----------------------------------------------------------------
					if(rBackground.width > rBackgroundBorders.x * 2)
					{
						if(Event.current.type == EventType.Repaint)
						{
							Graphics.DrawTexture(rBackground,
							                     t2dStoreDialogBackground,
							                     (int)rBackgroundBorders.x, (int)rBackgroundBorders.y, (int)rBackgroundBorders.x, (int)rBackgroundBorders.y);
						}
						
					}
					else
					{
                        if (Event.current.type == EventType.Repaint)
						{
							Graphics.DrawTexture(rBackground, t2dStoreDialogBackground);
						}
					}


					// ----------------------------------------------------------------
					// Draw the STOP sign and handle the click action
					// ----------------------------------------------------------------
					Rect rStop = new Rect(rWindow.width - fStopSize, 0, fStopSize, fStopSize);
					Surreal.ComputeAtlasRect(ref rAtlas, 128.0f, 0.0f, cfStopButtonWidth, cfStopButtonWidth, t2dStoreAtlas);
					GUI.DrawTextureWithTexCoords(rStop, t2dStoreAtlas, rAtlas );

					if(Surreal.opi.Button(rStop))
					{
						if(fnNoAction != null)
						{
							fnNoAction();
						}
						
						// Closes only the rack. No purchase delegate is called on STOP.
						CloseTheRack();
					}


                    // --------------------------------------------------------------------
                    // Load the picker buttons if they are missing
                    // --------------------------------------------------------------------

                    if (aoPickerButtons == null)
                    {
                        aoPickerButtons = new UnityEngine.Object[7];
                        aoPickerButtons[0] = Surreal.ResourcesLoad("bundle0/ui/buttons/arrow_left");
                        aoPickerButtons[1] = Surreal.ResourcesLoad("bundle0/ui/buttons/arrow_right");
                        aoPickerButtons[2] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/thumb_selected");
                        aoPickerButtons[3] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/none");
                        aoPickerButtons[6] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/colorpicker_gradient");				
                    }

					int iPrice = -1;

					// Picker 1
					Rect rPicker1 = new Rect(fStopSize, rWindow.height / 10, rWindow.width - 2 * fStopSize, rWindow.height / 3);
					if(pickerItems.RenderPicker(rPicker1, t2dItemsAtlas, cfPriceLabelX,  cfPriceLabelX, 0, iItemsAvailable, aoPickerButtons, ref iCurrentItem, Surreal.opi))
					{
						if(fnSelect != null)
						{
							fnSelect( astrAvailableTattooStyleSKUs[iCurrentItem], astrAvailableTattooStyleNames[iCurrentItem]);
						}
					}


					// Picker 2 and the Pricing 
					if(iCurrentItem >= 0)
					{
						iPrice = aiTattooStylePrices[iCurrentItem];

						Rect rPicker2 = new Rect(rPicker1);
						rPicker2.y += rPicker2.height;
						rPicker2.height /= 2;

						float fLabelX = cfPriceLabelX;
						float fLabelWidth = cfPriceLabelWidth;

						// The price is taken from the style alone; colors do not add to it.
						iCurrentConfigurationPrice = iPrice;

						if(bDisplayingBalanceNotPrice)
						{
							if(Time.time > fPriceTime)
							{
								bDisplayingBalanceNotPrice = false;
							}
							else
							{
								fLabelX      = cfBalaceLabelX;
								fLabelWidth  = cfBalaceLabelWidth;
								// A negative value stops the number from being drawn. The balance
								// label shows without a figure.
								iPrice       = -123456;
							}
						}


						// Draw the price field
						rPicker2.width  = cfButtonWidth * fCurrentPct;
						rPicker2.x      = (rWindow.width - rPicker2.width) / 2;
						rPicker2.y      = rPicker2.y + rPicker2.height;
						rPicker2.height = cfPriceHeight * fCurrentPct;
						
						Surreal.ComputeAtlasRect(ref rAtlas, 256, 256.0f, cfNumericFieldWidth, cfPriceHeight, t2dStoreAtlas);
						GUI.DrawTextureWithTexCoords(rPicker2, t2dStoreAtlas, rAtlas );

						if(Surreal.opi.Button(rPicker2) )
						{
							bDisplayingBalanceNotPrice = true;
							fPriceTime = Time.time + 2.5f;
						}
						else if(iPrice >= 0)
						{
							DrawNumber(rPicker2, iPrice);
						}
						
						// Draw the label left of the price field
						rPicker2.width  = fLabelWidth * fCurrentPct;										// We need to draw a specific atlas sub-image
						// The label sits immediately left of the price field, at the same height.
						rPicker2.x     -= rPicker2.width;
						
						Surreal.ComputeAtlasRect(ref rAtlas, fLabelX, 256.0f, fLabelWidth, cfPriceHeight, t2dStoreAtlas);
						GUI.DrawTextureWithTexCoords(rPicker2, t2dStoreAtlas, rAtlas );
						
					}
				}



				// ----------------------------------------------------------------
				// Draw the BUY button if an item is selected (iItem != -1)
				// ----------------------------------------------------------------
				if(iCurrentItem >= 0)
				{
					// fStepSize splits the leftover width into three gaps around two button slots.
					// BUY takes the right slot, one gap in from the edge.
					float fStepSize = (rWindow.width - 2 * fButtonWidth) / 3;
					Rect rBuy = new Rect(rWindow.width - fButtonWidth - fStepSize, rWindow.height - fButtonHeight, fButtonWidth, fButtonHeight);
					Surreal.ComputeAtlasRect(ref rAtlas, 256, 0, cfNumericFieldWidth, cfButtonHeight, t2dStoreAtlas);
					GUI.DrawTextureWithTexCoords(rBuy, t2dStoreAtlas, rAtlas );

					if(Surreal.opi.Button(rBuy) )
					{
						if(fnCheckPurchase != null)
						{
							// The rack starts closing before the check is made, so the dialog
							// closes whether or not the purchase is later confirmed.
							CloseTheRack();	
							TryPurchase();
						}
					}
				}

			GUI.EndGroup();
		}
    }
}

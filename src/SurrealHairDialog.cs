using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Store dialog for hair styles, the salon counterpart of SurrealTattooDialog. It animates through
/// the same six rack states, draws with IMGUI on repaint only, shows a style tried on the star, and
/// hands purchase work to the delegates assigned from outside (the Hairdresser).
/// </summary>
public class SurrealHairDialog : MonoBehaviour
{

	// --------------------------------------------------------------------------------------------
	// Definitions
	// --------------------------------------------------------------------------------------------

	private const int 		ciDialogStateClosed 				= 0; 	// The rack is closed
	private const int 		ciDialogStateOpening				= 1;	// The rack is opening up from a button to the full size
	private const int		ciDialogStateOpeningRollback		= 2;	// The rack is rolling back a little bit after having expanded
	private const int 		ciDialogStateOpen					= 3; 	// The rack is open and ready to use
	private const int 		ciDialogStateClosingRollback		= 4; 	// The rack is rolling forward a little bit before fully closing
	private const int		ciDialogStateClosing				= 5;	// The rack is reversing the opening animation before closing

	private const float     cfOpenWindowSize                    = 0.6f; 	// (as a percentage of the screen)
	private const float     cfRackOpenInterval               	= 0.3f; 	// in seconds
	private const float     cfRackRollbackInterval              = 0.1f; 	// in seconds

	private const float		cfStopButtonWidth					= 69.0f;	// STOP Button width
	private const float		cfButtonWidth						= 197.0f;	// Button width
	private const float		cfButtonHeight						= 89.0f;	// Button height
	private const float 	cfThumbnailSize						= 128.0f;	// Size of a style cell in the items atlas
	private const float 	cfNumericFieldWidth					= 197.0f;	// Numeric field width in atlas
	private const float 	cfPriceHeight						= 54;		// Height in atlas

	// --------------------------------------------------------------------------------------------
	// METHODS TO DEFINE EXTERNALLY
	// --------------------------------------------------------------------------------------------

	public delegate void HairCheckPurchaseDelegate(string strSKU, string strName, int iPrice, HairStyleCheckPurchaseCallbackDelegate AfterPurchaseCheck);
	/// <summary>
	/// Receives the full avatar JSON with the hair layer replaced, or null when the hair layer was
	/// not found in it.
	/// </summary>
	public delegate void HairPurchaseDelegate(string strNewAvatarJson, string strSKU, string strName, int iPrice);
	public delegate void HairStyleCheckPurchaseCallbackDelegate();
	public delegate void HairStyleTryDelegate(string strSKU, string strName);
	public delegate void HairStyleSelectDelegate(string strSKU, string strName);
	public delegate void HairStyleNoActionDelegate();

	// --------------------------------------------------------------------------------------------
	// The rack
	// --------------------------------------------------------------------------------------------

	public Texture2D		          t2dItemsAtlas;				// Items atlas

	/// <summary>
	/// Appended to "store" to form the inventory resource name, so it must be set before Start
	/// runs.
	/// </summary>
	public String					  strStoreName = String.Empty;

	/// <summary>
	/// The BUY button does nothing while fnCheckPurchase is null. It must call the callback it is
	/// given for Purchase to run.
	/// </summary>
	public HairCheckPurchaseDelegate	fnCheckPurchase;		// Checks the current transaction before buying
	public HairPurchaseDelegate			fnPurchase;				// Writes the selected style into the JSON
	public HairStyleSelectDelegate		fnSelect;				// Called when a style is selected
	public HairStyleTryDelegate			fnTry;					// Tries it On on "me" or somewhere
	public HairStyleNoActionDelegate	fnNoAction;				// Called when the rack is closed without action

	// -----------------------------------------------------------------
	// Styles available
	// -----------------------------------------------------------------

	private string[]				  astrAvailableHairStyleSKUs;
	private string[]				  astrAvailableHairStyleNames;
	private string[]				  astrAvailableHairStyleMeshes;
	private string[]				  astrAvailableHairStyleTextures;
	private string[]				  astrAvailableHairStyleShaders;
	private int[]					  aiHairStylePrices;
	private int					  	  iHairStyleCount;

	// -----------------------------------------------------------------
	// Rack states
	// -----------------------------------------------------------------

	private int					  	  iCurrentItem = -1;
	private int					  	  iRackState = ciDialogStateClosed;
	private bool					  bTryingItOn = false;		// the star wears the style on trial
	private float				  	  fWindowEventStartTime;	// time a animation started
	private Rect					  rWindow = new Rect();		// Current window as computed by ComputeWindowRect
	private	float					  fStartPct;				// Starting percentage
	private float					  fCurrentPct;				// Current percentage, also scales the buttons
	private float				  	  fTargetPct;				// Target percentage
	private Vector2					  f2RackClick;				// Position on the screen where the rack was clicked
	private Picker					  pickerItems;

	// UI
	private Texture2D                 t2dStoreDialogBackground;
	private Texture2D                 t2dStoreAtlas;
	private Rect                      rBackgroundBorders;       // Borders in pixel units
	private Rect 					  rAtlas;					// Cached rectangle
	private UnityEngine.Object[]	  aoPickerButtons;

	// --------------------------------------------------------------------------------------------
	// Load a store UI image from the path given in the JSON, or fall back to a default image
	// --------------------------------------------------------------------------------------------
	private Texture2D LoadStoreUIImage(Json json, string strJsonPath, string strBasePath, string strDefault)
	{
		Texture2D t2d = null;
		String strUrl = json.Get(strJsonPath,String.Empty);

		if(strUrl != String.Empty && strUrl != null)
		{
			t2d = (Texture2D)Surreal.ResourcesLoad(Surreal.ExpandResourcePath(strBasePath,strUrl));
		}
		if(t2d == null && strDefault != null && strDefault != String.Empty && strDefault != strUrl)
		{
			t2d = (Texture2D)Surreal.ResourcesLoad(Surreal.ExpandResourcePath(strBasePath,strDefault));
		}
		return t2d;
	}

	private void LoadUIImages(Json json)
	{
		t2dStoreDialogBackground    = LoadStoreUIImage(json,"uibackground"   , "ui"        , "DialogBackgroundDark");
		t2dStoreAtlas               = LoadStoreUIImage(json,"uistoreatlas"   , "ui/store"  , "StoreAtlas");
		t2dItemsAtlas               = LoadStoreUIImage(json,"inventoryatlas" , "ui/thumbnails/hair" , "StoreOverlayAtlas");

		if (t2dStoreDialogBackground != null)
		{
			// Only the centre column and row of the background stretch.
			rBackgroundBorders      = new Rect(	t2dStoreDialogBackground.width  / 2 - 1,
			                                  	t2dStoreDialogBackground.height / 2 - 1,
			                                  	t2dStoreDialogBackground.width  / 2 - 1,
			                                  	t2dStoreDialogBackground.height / 2 - 1 );
		}

		aoPickerButtons = new UnityEngine.Object[Picker.ciTotalButtons];
		aoPickerButtons[Picker.ciLeftButton] = Surreal.ResourcesLoad("bundle0/ui/buttons/arrow_left");
		aoPickerButtons[Picker.ciRightButton] = Surreal.ResourcesLoad("bundle0/ui/buttons/arrow_right");
		aoPickerButtons[Picker.ciSelectedButton] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/thumb_selected");
		aoPickerButtons[Picker.ciNoneButton] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/none");
	}

	// -----------------------------------------------------------------
	// Load the hair styles of the store: a "styles" array of records
	// {"sku", "n" name, "m" mesh, "t" texture, "s" shader, "p" price}
	// -----------------------------------------------------------------
	private bool LoadHairStyles(Json json, String strFilename)
	{
		int iNode = 0;
		iHairStyleCount = 0;

		if (json.FindChild(iNode, "styles", ref iNode) && json.GetType(iNode) == (int)Json.NodeType.eArray)
		{
			int iItemNumber = 0;
			int iChildCount = json.GetChildCount(iNode);

			astrAvailableHairStyleSKUs     = new String [iChildCount];
			astrAvailableHairStyleNames    = new String [iChildCount];
			astrAvailableHairStyleMeshes   = new String [iChildCount];
			astrAvailableHairStyleTextures = new String [iChildCount];
			astrAvailableHairStyleShaders  = new String [iChildCount];
			aiHairStylePrices              = new int    [iChildCount];

			// A rejected record does not advance iHairStyleCount, so the next record reuses its slot.
			for (iNode = json.GetFirstChild(iNode); iHairStyleCount < iChildCount && json.NodeIsValid(iNode); iNode = json.GetNextSibling(iNode))
			{
				String strBadRecord = string.Empty;

				if(!json.Get(iNode, "sku", ref astrAvailableHairStyleSKUs[iHairStyleCount], String.Empty))
				{
					strBadRecord = " - Missing SKU";
				}
				else if(!json.Get(iNode, "n", ref astrAvailableHairStyleNames[iHairStyleCount], String.Empty) || astrAvailableHairStyleNames[iHairStyleCount].Length == 0)
				{
					strBadRecord = " - Missing name";
				}
				else if(!json.Get(iNode, "m", ref astrAvailableHairStyleMeshes[iHairStyleCount], String.Empty) || astrAvailableHairStyleMeshes[iHairStyleCount].Length == 0)
				{
					strBadRecord = " - Missing mesh";
				}
				else if(!json.Get(iNode, "p", ref aiHairStylePrices[iHairStyleCount]))
				{
					strBadRecord = " - Missing price";
				}
				else
				{
					json.Get(iNode, "t", ref astrAvailableHairStyleTextures[iHairStyleCount], String.Empty);
					json.Get(iNode, "s", ref astrAvailableHairStyleShaders[iHairStyleCount], String.Empty);

					// A price in the SKU holder overrides the record's own.
					foreach (Inventory.SKU sku in Inventory.skuHolder.skulist)
					{
						if (sku.SKUName.Contains(astrAvailableHairStyleSKUs[iHairStyleCount]))
						{
							aiHairStylePrices[iHairStyleCount] = sku.RealsPrice;
							break;
						}
					}
					iHairStyleCount++;
				}

				if(strBadRecord.Length > 0)
				{
					Debug.LogError("Bad style record #" + iItemNumber + " in " + strFilename + strBadRecord);
				}
				iItemNumber++;
			}
		}

		return iHairStyleCount > 0;
	}

	IEnumerator Start()
	{
		// Prices come from Inventory.skuHolder, so wait for the star and the prices.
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
		{
			Debug.LogError("Could not open store inventory: " + strFile);
			yield break;
		}

		Json jsonStore = new Json(ta.text);
		LoadHairStyles(jsonStore, "store" + strStoreName + ".txt");
		LoadUIImages(jsonStore);
	}

	public void OpenTheRack()
	{
		fStartPct                               = 0.0f;
		fTargetPct                              = 1.1f;
		iRackState                              = ciDialogStateOpening;
		// The rack grows out of the last pointer position.
		f2RackClick								= Surreal.opi.v2Last;

		if(iCurrentItem == -1)
		{
			pickerItems = new Picker(0);
			iCurrentItem = 0;
		}
		Surreal.bInModalDialog = true;
		fWindowEventStartTime                   = Time.time;
	}

	public void CloseTheRack()
	{
		// Closing always starts from full size, rolls forward a little, then shrinks to nothing.
		fWindowEventStartTime    = Time.time;
		fStartPct                = 1.0f;
		fTargetPct               = 1.1f;
		iRackState               = ciDialogStateClosingRollback;
		Surreal.bInModalDialog   = false;
		// The style tried on comes off again; one bought is put on by Purchase.
		if(bTryingItOn)
		{
			Surreal.Star.TakeItOff();
			bTryingItOn = false;
		}
	}

	/// <summary>
	/// Only the members of a hair layer object, without braces; empty when no style is selected.
	/// </summary>
	private string RenderNewJson()
	{
		string strRenderedJson = string.Empty;

		if(iCurrentItem >= 0 && iCurrentItem < iHairStyleCount)
		{
			strRenderedJson = "\"m\":\"" + astrAvailableHairStyleMeshes[iCurrentItem] + "\"";
			if(astrAvailableHairStyleTextures[iCurrentItem].Length > 0)
				strRenderedJson += ",\"t\":\"" + astrAvailableHairStyleTextures[iCurrentItem] + "\"";
			if(astrAvailableHairStyleShaders[iCurrentItem].Length > 0)
				strRenderedJson += ",\"s\":\"" + astrAvailableHairStyleShaders[iCurrentItem] + "\"";
		}
		return strRenderedJson;
	}

	/// <summary>The selected style as a garment of the star's hair layer.</summary>
	private Garment HairStyleGarment()
	{
		return new Garment(new Json("{" + RenderNewJson() + "}"), 0, Actor.FindLayer("hair"), Surreal.Star.Gender);
	}

	/// <summary>Shows the selected style on the star, in place of the one tried before.</summary>
	private void TryItOn()
	{
		if(bTryingItOn)
		{
			Surreal.Star.TakeItOff();
		}
		Surreal.Star.TryItOn(HairStyleGarment());
		bTryingItOn = true;
		if(fnTry != null)
		{
			fnTry( astrAvailableHairStyleSKUs[iCurrentItem], astrAvailableHairStyleNames[iCurrentItem]);
		}
	}

	private void TryPurchase()
	{
		if(fnCheckPurchase != null)
		{
			fnCheckPurchase( astrAvailableHairStyleSKUs[iCurrentItem],
			                 astrAvailableHairStyleNames[iCurrentItem],
			                 aiHairStylePrices[iCurrentItem],
			                 Purchase);
		}
	}

	private void Purchase()
	{
		string strNewAvatarJson = SurrealTattooDialog.UpdateJson("hair","hair",RenderNewJson());

		if(fnPurchase != null)
		{
			fnPurchase( strNewAvatarJson,
			            astrAvailableHairStyleSKUs[iCurrentItem],
			            astrAvailableHairStyleNames[iCurrentItem],
			            aiHairStylePrices[iCurrentItem] );
		}

		StartCoroutine(HotelServices.SetAvatar(strNewAvatarJson));

		// The star keeps the new style.
		if(bTryingItOn)
		{
			Surreal.Star.TakeItOff();
			bTryingItOn = false;
		}
		Surreal.Star.TryItOn(HairStyleGarment(), true);
	}

	//-------------------------------------------------------------------------
	// Update the rack window rectangle based on the status and time
	//-------------------------------------------------------------------------
	private void ComputeWindowRect()
	{
		float fRackInterval = cfRackOpenInterval;

		if(iRackState == ciDialogStateClosingRollback || iRackState == ciDialogStateOpeningRollback)
		{
			fRackInterval = cfRackRollbackInterval;
		}

		float fTimePct   = (Time.time - fWindowEventStartTime) / fRackInterval;
		float fRackSize  = cfOpenWindowSize;

		if(fTimePct < 1.0f)
		{
			fCurrentPct = fStartPct + (fTargetPct - fStartPct) * fTimePct;
			fRackSize   = cfOpenWindowSize * fCurrentPct;
		}
		else
		{
			switch(iRackState)
			{
			case ciDialogStateOpening:
				fWindowEventStartTime	= Time.time;
				fStartPct				= fTargetPct;
				fTargetPct				= 1.0f;
				iRackState				= ciDialogStateOpeningRollback;
				break;

			case ciDialogStateOpeningRollback:
				fWindowEventStartTime	= Time.time;
				iRackState				= ciDialogStateOpen;
				fStartPct				= fTargetPct				= 1.0f;
				break;

			case ciDialogStateClosingRollback:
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

		rWindow.x                = Screen.width  * (1 - fRackSize ) / 2;
		rWindow.y                = Screen.height * (1 - fRackSize ) / 4;

		// While opening, the rack moves from the click point to its centred place.
		if(iRackState == ciDialogStateOpening || iRackState == ciDialogStateOpeningRollback)
		{
			rWindow.x    = rWindow.x * fCurrentPct + f2RackClick.x * (1 - fCurrentPct);
			rWindow.y    = rWindow.y * fCurrentPct + f2RackClick.y * (1 - fCurrentPct);
		}

		rWindow.width      = Screen.width *  fRackSize;
		rWindow.height     = Screen.height * fRackSize;
	}

	// -----------------------------------------------------------------
	// Draw the rack
	// -----------------------------------------------------------------
	void OnGUI()
	{
		if(Event.current.type != EventType.Repaint)
		{
			return;
		}

		if(iRackState != ciDialogStateClosed)
		{
			ComputeWindowRect();

			float fStopSize = fCurrentPct * cfStopButtonWidth;
			float fButtonWidth  = fCurrentPct * cfButtonWidth;
			float fButtonHeight = fCurrentPct * cfButtonHeight;

			// Half a button height is added so the BUY button hangs below the background.
			rWindow.height += fButtonHeight / 2.0f;

			GUI.BeginGroup(rWindow);

				Rect rBackground = new Rect(0,0,rWindow.width,rWindow.height - fButtonHeight / 2.0f);
				if(rBackground.width > rBackgroundBorders.x * 2)
				{
					Graphics.DrawTexture(rBackground, t2dStoreDialogBackground,
					                     (int)rBackgroundBorders.x, (int)rBackgroundBorders.y, (int)rBackgroundBorders.x, (int)rBackgroundBorders.y);
				}
				else
				{
					Graphics.DrawTexture(rBackground, t2dStoreDialogBackground);
				}

				// ----------------------------------------------------------------
				// The STOP sign closes the rack without a purchase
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
					CloseTheRack();
				}

				// ----------------------------------------------------------------
				// The style picker and the price of the selected style
				// ----------------------------------------------------------------
				Rect rPicker = new Rect(fStopSize, rWindow.height / 10, rWindow.width - 2 * fStopSize, rWindow.height / 3);
				if(pickerItems.RenderPicker(rPicker, t2dItemsAtlas, cfThumbnailSize, cfThumbnailSize, 0, iHairStyleCount, aoPickerButtons, ref iCurrentItem, Surreal.opi))
				{
					if(fnSelect != null && iCurrentItem >= 0 && iCurrentItem < iHairStyleCount)
					{
						fnSelect( astrAvailableHairStyleSKUs[iCurrentItem], astrAvailableHairStyleNames[iCurrentItem]);
					}
				}

				if(iCurrentItem >= 0 && iCurrentItem < iHairStyleCount)
				{
					Rect rPrice = new Rect(0, rPicker.y + rPicker.height * 1.5f, cfNumericFieldWidth * fCurrentPct, cfPriceHeight * fCurrentPct);
					rPrice.x = (rWindow.width - rPrice.width) / 2;
					Surreal.ComputeAtlasRect(ref rAtlas, 256, 256.0f, cfNumericFieldWidth, cfPriceHeight, t2dStoreAtlas);
					GUI.DrawTextureWithTexCoords(rPrice, t2dStoreAtlas, rAtlas );
					GUI.Label(rPrice, aiHairStylePrices[iCurrentItem].ToString("N0"));

					// ----------------------------------------------------------------
					// BUY: the rack closes before the purchase is checked
					// ----------------------------------------------------------------
					float fStepSize = (rWindow.width - 2 * fButtonWidth) / 3;
					Rect rBuy = new Rect(rWindow.width - fButtonWidth - fStepSize, rWindow.height - fButtonHeight, fButtonWidth, fButtonHeight);
					Surreal.ComputeAtlasRect(ref rAtlas, 256, 0, cfNumericFieldWidth, cfButtonHeight, t2dStoreAtlas);
					GUI.DrawTextureWithTexCoords(rBuy, t2dStoreAtlas, rAtlas );

					if(Surreal.opi.Button(rBuy) && fnCheckPurchase != null)
					{
						CloseTheRack();
						TryPurchase();
					}

					// ----------------------------------------------------------------
					// TRY, left of BUY: the star wears the style while the rack stays open
					// ----------------------------------------------------------------
					Rect rTry = new Rect(rBuy.x - fButtonWidth - fStepSize, rBuy.y, fButtonWidth, fButtonHeight);
					Surreal.ComputeAtlasRect(ref rAtlas, 0, 128, cfNumericFieldWidth, cfButtonHeight, t2dStoreAtlas);
					GUI.DrawTextureWithTexCoords(rTry, t2dStoreAtlas, rAtlas );

					if(Surreal.opi.Button(rTry))
					{
						TryItOn();
					}
				}

			GUI.EndGroup();
		}
	}
}

/*
 * Stocks a store or closet rack with hanger meshes and runs its pop-up picker window, where the
 * user picks an item and a colour for each material, sees a price, and buys, wears or tries it on.
 * SetUpTheRack fills aItems and the thumbnail atlas, either from JSON items or from SKUs popped
 * off the parent store's stacks. StockTheDisplay then lays meshes along Bar children or across a
 * flat surface. Start routes Interactor clicks to OpenTheRack, and OnGUI advances the open/close
 * state machine through ComputeWindowRect on each repaint. The static strLastRackName decides
 * which rack may draw. Buying runs TryPurchase, ChargeUser, Billing.DebitUserBySKU and then
 * ChargeResults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SurrealStoreRack : MonoBehaviour
{
	/// <summary>
	/// Fetched or added in Start; its click callback opens this rack, and it is detached after five
	/// seconds if the rack never received items.
	/// </summary>
	Interactor 												scriptInteractor;
	/// <summary>
	/// Set by SetUpTheRack and read everywhere after it: hangers, hanger meshes, SKU stacks, colour
	/// lists, textiles and costume-change broadcasts all come from here, so SetUpTheRack must run
	/// before stocking or opening.
	/// </summary>
	SurrealStore 											ssParent;
    /// <summary>
    /// Shared by every rack instance and holds the name of the rack whose window is showing.
    /// OpenTheRack writes it. ComputeWindowRect empties it when this rack's close animation
    /// finishes. OnGUI snaps shut any rack whose name no longer matches it.
    /// </summary>
    public static string									strLastRackName = string.Empty;
    /// <summary>
    /// Set true by OpenTheRack and false by CloseTheRack, so it turns false at the start of the
    /// close animation, not when the window has vanished.
    /// </summary>
    public bool												IsRackOpen = false;
    /// <summary>
    /// Built by Surreal.BuildAtlas from the item thumbnails in SetUpTheRack. It is replaced by a
    /// one-entry "thumbcamera" atlas whenever UpdateThumbnailWithCameraIfNecessary rebuilds, and
    /// the item picker draws from it.
    /// </summary>
    public Texture2D 										t2dItemsAtlas;
    /// <summary>
    /// Guards that rebuild so it happens once per change: cleared when a new mesh or material is
    /// loaded into the thumbnail generator and by CloseTheRack, set when the atlas is rebuilt.
    /// </summary>
    private bool											bItemAtlasRecalculated = false;
    public Texture2D 										t2dOverlayAtlas;
    /// <summary>
    /// Handed with t2dOverlayAtlas to the item picker when OpenTheRack creates it.
    /// </summary>
    int[]													aiItemOverlays;

	/// <summary>
	/// Receives the SKU and a callback to run once the charge succeeds; Start points
	/// fnCheckPurchase at ClothesCheckPurchaseCallback.
	/// </summary>
	public delegate void 				ClothesCheckPurchaseDelegate(string strSKU, ClothesPurchaseDelegate AfterPurchaseCheck);
    public ClothesCheckPurchaseDelegate	fnCheckPurchase;

	public delegate void 				ClothesPurchaseDelegate();
    /// <summary>
    /// Stored by ClothesCheckPurchaseCallback and invoked by ChargeResults on CHARGE_SUCCEEDED;
    /// TryPurchase supplies Purchase here.
    /// </summary>
    public ClothesPurchaseDelegate		fnPurchase;
	
	/// <summary>
	/// Sent with iCurrentItem in costume-change broadcasts so the receiver can locate the rack and
	/// item.
	/// </summary>
	int									iRackIndex;
    /// <summary>
    /// Filled by SetUpTheRack. On the closet path the array is sized before SKUs are converted, so
    /// slots past iItemsAvailable stay null when a conversion fails or returns null.
    /// </summary>
    SurrealStoreRackItem[]				aItems;
	
    /// <summary>
    /// Fraction of the screen width and height the fully open window covers; 0.6 on a 1000 x 800
    /// screen gives a 600 x 480 window before the half-button extension added in OnGUI.
    /// </summary>
    public 	float 						cfOpenWindowSize = 0.6f;

	const	int							ciItemsPerClosetRack = 5;
    const	float 						cfFurthestColorDistance = 1025;
	/// <summary>
	/// Seconds for the long phases, opening from 0 to 1.1 and closing from 1.1 to 0; the rollback
	/// phases between 1.0 and 1.1 take cfRackRollbackInterval.
	/// </summary>
	const	float 						cfRackOpenInterval = 0.3f;
	const	float 						cfRackRollbackInterval = 0.1f;
	const	float 						cfRollbackPct = 0.1f;
	const	float						fChangingBoothDuration = 0.5f;
	
	/// <summary>
	/// Opening runs Closed, Opening (0 to 1.1), OpeningRollback (1.1 to 1.0), Open. Closing runs
	/// ClosingRollback (1.0 to 1.1), Closing (1.1 to 0), Closed. The overshoot gives a bounce at
	/// both ends.
	/// </summary>
	const	int 						ciRackStateClosed = 0;
	const	int 						ciRackStateOpening = 1;
	const	int 						ciRackStateOpeningRollback = 2;
	const	int 						ciRackStateOpen = 3;
	const	int 						ciRackStateClosingRollback = 4;
	const	int 						ciRackStateClosing = 5;
	
	int 								iRackState		= ciRackStateClosed;
    /// <summary>
    /// Time the current animation phase began; ComputeWindowRect divides the elapsed time by the
    /// phase's interval to get progress.
    /// </summary>
    float 								fWindowEventStartTime;

	/// <summary>
	/// Layout sizes in store-atlas pixels. OnGUI multiplies the button sizes by fCurrentPct so the
	/// buttons grow and shrink with the window.
	/// </summary>
	const	float 						cfStopButtonWidth = 69f;
	const	float 						cfButtonWidth = 197f;
	const	float 						cfButtonHeight= 89f;
	const	float 						cfBalaceLabelX = 00f;
	const	float 						cfPriceLabelX = 128f;
	const	float 						cfBalaceLabelWidth = 113f;
	const	float 						cfPriceLabelWidth = 81f;
	const	float						cfNumericFieldWidth = 197f;
	const	float						cfPriceHeight = 54f;
	
	/// <summary>
	/// rWindow is recomputed on every repaint. rAtlas is a scratch rectangle reused for each atlas
	/// sub-region drawn.
	/// </summary>
	Rect 								rWindow = new Rect(0,0,0,0);
	Rect 								rAtlas  = new Rect(0,0,0,0);
	
	/// <summary>
	/// All three are fractions of cfOpenWindowSize. The current value is interpolated from start to
	/// target across each phase and can exceed 1 during the overshoot phases.
	/// </summary>
	float 								fStartPct   = 0.0f;
    float 								fCurrentPct = 0.0f;
    float 								fTargetPct  = 0.0f;
	
#region GUI_params
	/// <summary>
	/// Set by the try-it-on button and cleared by the stop button. While true, OnGUI skips the
	/// whole picker panel, and Update's midpoint swap calls ChangeInto instead of ChangeOutOf.
	/// </summary>
	public bool 						bTryingItOn 	= false;
	/// <summary>
	/// Tapping the price box sets this and puts fPriceTime 2.5 seconds ahead; until then the
	/// balance label replaces the price digits.
	/// </summary>
	bool 								bDisplayingBalanceNotPrice;
	float 								fPriceTime = 0.0f;
	
	/// <summary>
	/// Pointer position captured when the rack opens; during the opening phases the window's corner
	/// slides from here to its centred position.
	/// </summary>
	Vector2 							f2RackClick = new Vector2(0,0);
	/// <summary>
	/// Swatch indices chosen in the base, detail1 and detail2 colour pickers. Each stays -1 until a
	/// swatch is tapped, and the wear broadcasts then substitute lCurrentColor[0] for the base.
	/// </summary>
	int 								iBaseColorToUse = -1;
	int 								iDetail1ColorToUse = -1;
	int 								iDetail2ColorToUse = -1;
	
	/// <summary>
	/// Stays -1 until the first open. OpenTheRack builds the pickers and selects item 0 only in
	/// that case, so later openings keep the previous selection.
	/// </summary>
	int 								iCurrentItem = -1;
	/// <summary>
	/// Number of filled aItems slots: the JSON item count, or the number of SKUs converted
	/// successfully on the closet path. The item picker and UserChoseAnItem are bounded by it.
	/// </summary>
	int									iItemsAvailable = 0;
#endregion GUI_params

#region PICKERS
	/// <summary>
	/// Supplied by SetStoreUiImages, or loaded lazily in OnGUI when still null; the lazy path fills
	/// slots 0-3 and 6 only.
	/// </summary>
	UnityEngine.Object[] 				aoPickerButtons;
	
    /// <summary>
    /// Created in OpenTheRack on the first open: one item picker and one colour picker per material
    /// slot of the item with the most materials.
    /// </summary>
    Picker								pickerItems;
    List <Picker>						pickerColors = new List <Picker>();
#endregion PICKERS
	
    /// <summary>
    /// Colour choice per material index for the selected item. Start adds slot 0 so OpenTheRack can
    /// index it, and UserChoseAnItem grows the list with -1 entries as higher material indices
    /// appear.
    /// </summary>
    List <int> 							lCurrentColor = new List <int>();
	
	/// <summary>
	/// Makes the midpoint body swap in Update happen once per TryItOn; TryItOn sets it and Update
	/// clears it when swapping.
	/// </summary>
	bool								bNeedToChange = true;
	
	Texture2D							t2dStoreDialogBackground = null;
	Texture2D							t2dStoreAtlas;
	Texture2D							t2dLeftCornerAtlas;
	
	/// <summary>
	/// Nine-slice border sizes, each half the background texture minus one pixel; a 64 x 64 texture
	/// gives 31-pixel borders, leaving a 2-pixel centre to stretch.
	/// </summary>
	Rect 								rBackgroundBorders = new Rect(0,0,0,0);
	/// <summary>
	/// Copied from the selected item's CanStarWearThis on open and on each item change; it gates
	/// the wear and try-it-on buttons and the wear prompt after buying.
	/// </summary>
	bool								bCanIWearTheseThings = false;

	/// <summary>
	/// When set, ChangeOutOf puts it back as the body's main texture and then clears it.
	/// </summary>
	public static Texture2D t2dOriginalSkin = null;
	/// <summary>
	/// Time.time when TryItOn armed the booth; Update measures the animation from it and zeroes it
	/// once the animation ends.
	/// </summary>
	float								fTryItOnTime = 0.0f;
	GameObject							goChangingBooth = null;
	
	/// <summary>
	/// Bitmask of body material slots ChangeInto made transparent; bit n marks slot n, so slot 0
	/// never appears.
	/// </summary>
	int									iHiddenBodyLayers = 0;
	/// <summary>
	/// ChangeInto reads its Layer and first material, so it must be non-null before the swap runs;
	/// ChangeOutOf sets it back to null.
	/// </summary>
	Garment								garmentTryingOn = null;
	/// <summary>
	/// Names of the clothing renderers ChangeInto disabled, each followed by ";" after a leading
	/// ";". ChangeOutOf then searches for ";name;", so a child named "top" does not match a
	/// recorded "tops".
	/// </summary>
	string 								strHiddenLayers = string.Empty;
	
	/// <summary>
	/// Identity of this rack, compared against the static strLastRackName; it is also used in
	/// colour picker names and in the log text.
	/// </summary>
	public string 						strRackName = string.Empty;
	/// <summary>
	/// "MeshPath/Mesh" of the garment last loaded into the thumbnail generator. Empty means nothing
	/// is loaded for this opening, and CloseTheRack empties it.
	/// </summary>
	string 								strCurrentItemMeshPath = string.Empty;
	
	/// <summary>
	/// Snapshot of the body's materials taken by ChangeInto before a cloned array is edited and
	/// assigned.
	/// </summary>
	Material[]							aMaterials = null;
	
    public SurrealStore store
    {
        get
        {
            return(ssParent);
        }
    }
	
	/// <summary>
	/// Sets ssri to null first, so the out-parameter is null and the result false for a null array,
	/// an out-of-range index or an empty slot.
	/// </summary>
	public bool GetItem(int iIndex, ref SurrealStoreRackItem ssri) {
		ssri = null;
		
		if (aItems!=null && iIndex>=0 && iIndex<aItems.Length) {
			ssri = aItems[iIndex];
		}
		
		return(ssri != null);
	}
	
	/// <summary>
	/// Hides every currently enabled clothing renderer, records the names, and then rebuilds the
	/// body material array. Obscured slots become transparent and the garment's material goes into
	/// its layer slot.
	/// </summary>
	void ChangeInto() {
		// Resetting to a single ";" lets each hidden name be appended as "name;", giving the
		// delimited form ChangeOutOf searches.
		strHiddenLayers = ";";
		Transform tr = Surreal.Star.go.transform.FindChild("clothing");
		foreach (Transform ctmp in tr) {
			if (ctmp.gameObject.GetComponent<Renderer>().enabled) {
				strHiddenLayers += ctmp.gameObject.name + ";";
				ctmp.gameObject.GetComponent<Renderer>().enabled = false;
			}
		}
		
		int iLayer = garmentTryingOn.Layer;
		aMaterials = Surreal.Star.go.transform.FindChild("body").gameObject.GetComponent<Renderer>().materials;
		
		// Edits go into a cloned array so the slot replacement below does not alter the aMaterials
		// array.
		Material[] makeChanges = (Material[])aMaterials.Clone();
		
		// Bitmask of body slots the garment's layer obscures; bit n stands for material slot n.
		int iMaterialLayersToDelete = ActorLayer.aiBodyLayersThatObscure[iLayer];
		
		// The loop starts at slot 1 with bit 1<<1 and shifts once per slot, keeping slot ii paired
		// with bit ii. For a mask of 6 (binary 110), slots 1 and 2 are hidden and slot 0 never is.
		int iLayerBit = 1<<1;
		
		for (int ii=1;ii<makeChanges.Length;ii++,iLayerBit<<=1) {
			if ((iMaterialLayersToDelete & iLayerBit)>0) {
				Color c = makeChanges[ii].color;
				// Only slots still visible are faded and recorded, so a slot that was already
				// transparent does not enter iHiddenBodyLayers.
				if (c.a > 0f) {
					c.a = 0f;
					makeChanges[ii].color = c;
					iHiddenBodyLayers |= iLayerBit;
				}
			}
		}
		
		// Placed after the hiding loop, so the garment's own slot ends up with the garment
		// material even when the mask covers that slot.
		makeChanges[iLayer] = garmentTryingOn.GetFirstMaterial();
		// Renderer.materials hands back a copy of the array, so the edited array must be assigned
		// back for the body to change.
		Surreal.Star.go.transform.FindChild("body").gameObject.GetComponent<Renderer>().materials = makeChanges;
	}
	
	/// <summary>
	/// Re-enables the clothing children ChangeInto recorded, restores a saved skin texture, and
	/// clears the try-on state so the next ChangeInto starts fresh.
	/// </summary>
	void ChangeOutOf() {
		Transform tr = Surreal.Star.go.transform.FindChild("clothing");
		foreach (Transform ctmp in tr) {
			if (strHiddenLayers.IndexOf(";"+ctmp.name+";") >= 0) {
				ctmp.gameObject.GetComponent<Renderer>().enabled = true;
			}
		}
		
		if (t2dOriginalSkin != null) {
			Surreal.Star.go.transform.FindChild("body").gameObject.GetComponent<Renderer>().material.mainTexture = t2dOriginalSkin;
		}
		
		t2dOriginalSkin = null;
		strHiddenLayers = string.Empty;
		garmentTryingOn = null;
	}
	
	/// <summary>
	/// Animates the changing booth for half a second after TryItOn. It rises and fades in until
	/// 0.25 s, performs the body swap on the first frame past that point, and then mirrors back
	/// down and out until 0.5 s.
	/// </summary>
	void Update() {
		if (goChangingBooth != null) {
			float timeSince = Time.time - fTryItOnTime;
			// Past the end the start time is zeroed, so timeSince becomes Time.time and keeps
			// landing here; the booth then stays where the last frame left it until TryItOn
			// re-arms it.
			if (timeSince > 0.5f) {
				fTryItOnTime = 0f;
			} else if (timeSince > 0f) {
				float normalize = 0.25f;
				// Computed before the mirror below, so the texture offset keeps scrolling one way
				// for the whole half second: 0 to -2.
				float u = -timeSince / normalize;
				// Mirroring turns the second half into a reverse of the first. At 0.4 s timeSince
				// becomes 0.1, so t = 0.4, the same as at 0.1 s.
				if (timeSince > normalize) {
					timeSince = 0.5f - timeSince;
					if (bNeedToChange) {
						bNeedToChange = false;
						if (bTryingItOn) {
							ChangeInto();
						} else {
							ChangeOutOf();
						}
					}
				}
				
				float t = timeSince / normalize;
				
				Vector3 v3 = goChangingBooth.transform.position;
				// Absolute world height, not relative to the avatar. t = 0 puts it at -1.58 and t
				// = 1 at 0.78; at t = 0.4 it is about -0.64.
				v3.y = -1.58f + (t * 2.36f);
				goChangingBooth.transform.position = v3;
				goChangingBooth.transform.Rotate( 0f, 0.003f, 0f );
				goChangingBooth.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(u, 0f);
				Color c = goChangingBooth.GetComponent<Renderer>().material.color;
				// Alpha follows t, so the booth is most opaque exactly when the swap happens at
				// the midpoint.
				c.a = t;
				goChangingBooth.GetComponent<Renderer>().material.color = c;
			}
		}
	}

	/// <summary>
	/// Point in front of the rack, its local z scale along its forward axis; a z scale of 2 puts it
	/// 2 units out.
	/// </summary>
	private Vector3 IdealInteractionPoint()
	{
		Vector3 chosen = Vector3.zero;
		
		chosen = this.transform.position + ( this.transform.forward * this.transform.localScale.z );
		
		return chosen;
	}

	/// <summary>
	/// Runs as a coroutine. It wires the Interactor and purchase check immediately, then waits five
	/// seconds. If SetUpTheRack has not filled aItems by then, the click handler is removed and the
	/// rack cannot be opened.
	/// </summary>
	IEnumerator Start()
	{	
		// Gives colour slot 0 to material 0, which OpenTheRack writes to on the first open.
		lCurrentColor.Add( -1 );

		scriptInteractor	= gameObject.GetComponent< Interactor >();
		if( scriptInteractor==null )
		{
			scriptInteractor	= gameObject.AddComponent< Interactor >();
		}
		if( scriptInteractor != null )
		{
			scriptInteractor.ClickHandlerCallback	= OpenTheRack;
			scriptInteractor.IdealInteractionLocator =  IdealInteractionPoint;
			
		}

		fnCheckPurchase	= ClothesCheckPurchaseCallback;

        yield return new WaitForSeconds(5);
		
		if (aItems == null) {
            scriptInteractor.ClickHandlerCallback = null;
		}
	}	
	
	/// <summary>
	/// Takes the store's shared UI textures; each rack calls this before it can draw the
	/// nine-sliced background.
	/// </summary>
	public void SetStoreUiImages(Texture2D t2dStoreDialogBackground, Texture2D t2dStoreAtlas, Texture2D t2dOverlayAtlas, Texture2D t2dLeftIconAtlas, UnityEngine.Object[] aoPickerButtons) {
		this.t2dStoreDialogBackground = t2dStoreDialogBackground;
		// Borders are half the texture less a pixel on each side, so only the centre pixels
		// stretch when the window is large.
		rBackgroundBorders = new Rect(t2dStoreDialogBackground.width/2-1, t2dStoreDialogBackground.height/2-1, t2dStoreDialogBackground.width/2-1, t2dStoreDialogBackground.height/2-1);
		this.t2dStoreAtlas = t2dStoreAtlas;
		this.t2dOverlayAtlas = t2dOverlayAtlas;
		this.aoPickerButtons = aoPickerButtons;
		
		t2dLeftCornerAtlas = t2dLeftIconAtlas;
	}
	
	/// <summary>
	/// Chooses the layout from the rack's shape: an object with children is treated as a bar rack,
	/// one without as a flat display surface. Nothing is placed when there are no items.
	/// </summary>
	public void StockTheDisplay() {
		bool bRackDataExists = false;
		if (aItems!=null && aItems.Length>0) {
			bRackDataExists = true;
		}
		
		if (gameObject.transform.childCount > 0) {
			if (bRackDataExists) {
				// if the rack exists, need to add items
				StockTheRack();
			}
		} else {
			if (bRackDataExists) {
				// if not, need to add them to the surface itself
                StockTheSurface();
			}
		}
	}
	
	/// <summary>
	/// Hangs items along every child whose name starts with "Bar". Hangers are placed one hanger
	/// width apart, from the bar's forward end backwards, until each bar is full.
	/// </summary>
	void StockTheRack() {
		float								fGarmentUnit = 0f;
		float								fGarmentProgress = 0f;
		int 								iHanger = 0;
		int 								iMaxItems = aItems.Length;
		SurrealStoreRackItem 				ssri = aItems[iHanger];
		
// determine rack length		
		float 		fLength = 0;
        // First pass sums the scaled length of all bars, using the longer of the x and z extents,
        // so items can share the whole rack evenly.
        foreach (Transform trBar in transform)
		{
			if (trBar.gameObject.name.StartsWith("Bar"))
			{
				Bounds	boundsBarCollider	= trBar.gameObject.GetComponent<BoxCollider>().bounds;
				fLength += Mathf.Max(boundsBarCollider.size.x * trBar.localScale.x, boundsBarCollider.size.z * trBar.localScale.z);
			}
		}
		
		// Each item's share of the total length: 6 units of bar for 3 items gives an interval of
		// 2.
		float fInterval = fLength / iMaxItems;
		
		if (strRackName.StartsWith("Corner"))
		{
			Debug.Log("Found "+strRackName);
		}
		int hCount = 0;
		foreach (Transform trBar in transform)
		{
			if (trBar.gameObject.name.StartsWith("Bar")) {

				Bounds	boundsBarCollider = trBar.gameObject.GetComponent<BoxCollider>().bounds;
				
				// convention says these should all be setup "forward" from their node
				float fBarLength = Mathf.Max(boundsBarCollider.size.x, boundsBarCollider.size.z);
				// The second pass measures each bar unscaled and fills it in hanger-width steps.
				float fBarRemaining = fBarLength;
				
				// fGarmentUnit starts at 0, so the first pass of the loop always runs and sets the
				// unit from the first hanger mesh.
				while (fBarRemaining >= fGarmentUnit) {
                    // In a store, one item repeats until its share of length is used. With
                    // interval 2 and hangers 0.5 wide, hangers are placed at progress 0, 0.5, 1,
                    // 1.5 and 2; progress then reaches 2.5, which exceeds 2, so the next item
                    // starts.
                    if (!ssParent.InCloset)
                    {
					    if (fGarmentProgress > fInterval) {
						    // When iHanger runs past the array the exception is caught and logged;
						    // the previous item keeps being hung with its progress reset.
						    try {
							    fGarmentProgress = 0f;
										
							    ssri = aItems[iHanger++];
						    }
						    catch
						    {
							    Debug.Log( "Problem with "+ strRackName + " bar " + trBar.gameObject.name);
						    }
					    }
                    }
                    else
                    {
                        // In a closet, every step takes the next item until all are used; after
                        // that the last item is repeated, and those extra meshes are hidden
                        // further down.
                        if (iHanger < aItems.Length)
                        {
                            try
                            {
                                fGarmentProgress = 0f;

                                ssri = aItems[iHanger++];
                            }
                            catch
                            {
                                Debug.Log("Problem with " + strRackName + " bar " + trBar.gameObject.name);
                            }
                        }
                    }

                    // An empty slot ends this bar; since ssri stays null, every later bar ends at
                    // once too.
                    if (ssri == null) break;
					
					GameObject goHanger = ssParent.Hanger(  ssri.HangerIndex );
					GameObject goHangerMesh = ssParent.HangerMesh( ssri.HangerMeshIndex );

					// A missing hanger or mesh also ends the bar, before anything is counted or
					// moved.
					if (goHanger == null || goHangerMesh == null) break;					

					hCount++;
					
					// Progress is 0 only on the first hanger of an item's run, so the spacing is
					// re-measured per item from the smaller horizontal extent of its hanger mesh.
					if (fGarmentProgress == 0f) {
                        Bounds boundsHangerMesh = goHangerMesh.GetComponent<MeshFilter>().mesh.bounds;
						fGarmentUnit = Mathf.Min(boundsHangerMesh.size.x, boundsHangerMesh.size.z);
					}
					
	                // The mesh takes the bar's direction and is parented to the hanger, and the
	                // hanger to the bar; the hanger then starts at the bar's origin before the
	                // offset below.
	                goHanger.transform.forward = trBar.forward;
					goHangerMesh.transform.position = goHanger.transform.position;
	                goHangerMesh.transform.forward = trBar.forward;
					goHangerMesh.transform.parent = goHanger.transform;
					goHanger.transform.position = trBar.position;
					goHanger.transform.parent = trBar;
					// Colour choice follows the position within the item's run: progress 1 of an
					// interval of 2 passes 0.5.
					ssri.SelectAColor(fGarmentProgress / fInterval);
					fBarRemaining -= fGarmentUnit;
                	fGarmentProgress += fGarmentUnit;
                	
					// The offset is taken after the unit is subtracted. On a bar of length 3 with
					// hangers 0.5 wide, the first hanger sits at +1.0 along forward and the sixth
					// at -1.5.
					goHanger.transform.position += (fBarRemaining - fBarLength*0.5f) * trBar.forward;
					// WeaveTheGarment is called after SelectAColor, so the materials reflect the
					// colour just chosen.
					goHangerMesh.transform.GetComponent<Renderer>().materials = ssri.garment.WeaveTheGarment();
				
					// Closet hangers past the item count are still positioned but not rendered.
					if (hCount > aItems.Length && ssParent.InCloset) {
						goHangerMesh.GetComponent<Renderer>().enabled = false;
					}
				}
			}
		}		
	}

	/// <summary>
	/// Grid layout identical to StockTheSurface, except every cell uses the first item and the
	/// column count is logged.
	/// </summary>
	void OldStockTheSurface() {
		int 								iHanger = 0;
		Transform 							tr = gameObject.transform;
		
		if (aItems == null)
			return;
		
		SurrealStoreRackItem 				ssri = aItems[iHanger];
		
		if (ssri == null)
			return;
	
		GameObject 							goHangerMesh = ssParent.HangerMesh( ssri.HangerMeshIndex );
	
        if (tr != null && goHangerMesh != null) {
			MeshFilter	mfHangerMesh = goHangerMesh.GetComponent<MeshFilter>();
			if (mfHangerMesh == null)
				mfHangerMesh = goHangerMesh.AddComponent<MeshFilter>();

			Bounds 		boundsHangerMesh	= mfHangerMesh.mesh.bounds;
			Bounds		boundsSurface 	= gameObject.GetComponent<MeshFilter>().mesh.bounds;
			Bounds		boundsBoxCollider 	= gameObject.GetComponent<BoxCollider>().bounds;
			
			float 		fHmX 	= boundsHangerMesh.size.x;
			float 		fHmY 	= boundsHangerMesh.size.y;
			float 		fHmZ 	= boundsHangerMesh.size.z;
			float 		fBxX 	= boundsBoxCollider.size.x;
			float 		fBxY 	= boundsBoxCollider.size.y;
			float 		fBxZ 	= boundsBoxCollider.size.z;
		
			Debug.Log("Working on "+gameObject.name);
			
			int 		iCols = (int)(fBxX/(fHmX*1.2f));
			Debug.Log("Items across: "+iCols);
			if (iCols < 1) iCols = 1;
			int 		iRows = (int)(fBxZ/(fHmZ*1.2f));
			if (iRows < 1) iRows = 1;
			int			iStackHeight = ssri.StackHeight;
			
			float 		fSpaceForEachChild 		= fBxX / iCols;
			float 		fSpaceRemainderForEach 	= (fBxX - (iCols*fHmX))/(iCols+1);
		
			float 		fXstart = fSpaceRemainderForEach + fHmX/2.0f - boundsBoxCollider.extents.x;
	
			float 		fRowSpace = fBxZ/iRows;
			float 		fRowRemainder = (fBxZ - (iRows*fHmZ))/(iRows+1);
			
			float 		fZstart = fRowRemainder + fHmZ/2.0f - boundsBoxCollider.extents.z;
			
			float 		fStackSpace = fHmY * 0.95f;
			float 		fYstart = boundsSurface.center.y - boundsBoxCollider.extents.y - fHmY/20.0f;
			
			float 		fGarmentIndex = 0;
			
			float 		garmentCount = iCols * iRows * iStackHeight;
			
			float 		fX = fXstart;
			float 		fY = fYstart;
			float 		fZ = fZstart;
			
			for (int ii=0; ii<iCols; ii++) {
				for (int jj=0; jj<iRows; jj++) {
				  	for (int kk=0; kk<iStackHeight; kk++) {
						if (goHangerMesh == null) 
							goHangerMesh = ssParent.HangerMesh( ssri.HangerMeshIndex );
						goHangerMesh.transform.forward = tr.forward;
						goHangerMesh.transform.parent = tr;
						goHangerMesh.transform.localPosition = new Vector3(fX, fY, fZ);
						
						ssri.SelectAColor(fGarmentIndex / garmentCount);
						goHangerMesh.transform.GetComponent<Renderer>().materials = ssri.garment.WeaveTheGarment();

						if (fGarmentIndex >= aItems.Length && ssParent.InCloset) {
							goHangerMesh.GetComponent<Renderer>().enabled = false;
						}
						
						fGarmentIndex++;
						fY += fStackSpace;
				
						goHangerMesh = null;
				  	}
					fZ += fRowSpace;
					fY = fYstart;
				}			
				fX += fSpaceForEachChild;
				fZ = fZstart;
			}
		}
	}

	/// <summary>
	/// Lays hanger meshes in a grid of columns (x), rows (z) and stacks (y) over the surface's box
	/// collider. Cell size comes from the first item's hanger mesh, and each cell gets its own mesh
	/// from ssParent.HangerMesh.
	/// </summary>
	void StockTheSurface() {
		int 								iHanger = 0;
		Transform 							tr = gameObject.transform;
		
		if (aItems == null)
			return;
		
		SurrealStoreRackItem 				ssri = aItems[iHanger];
		
		if (ssri == null)
			return;
	
		GameObject 							goHangerMesh = ssParent.HangerMesh( ssri.HangerMeshIndex );
	
        if (tr != null && goHangerMesh != null) {
			MeshFilter	mfHangerMesh = goHangerMesh.GetComponent<MeshFilter>();
			if (mfHangerMesh == null)
				mfHangerMesh = goHangerMesh.AddComponent<MeshFilter>();

			Bounds 		boundsHangerMesh	= mfHangerMesh.mesh.bounds;
			Bounds		boundsSurface 	= gameObject.GetComponent<MeshFilter>().mesh.bounds;
			Bounds		boundsBoxCollider 	= gameObject.GetComponent<BoxCollider>().bounds;
			
			float 		fHmX 	= boundsHangerMesh.size.x;
			float 		fHmY 	= boundsHangerMesh.size.y;
			float 		fHmZ 	= boundsHangerMesh.size.z;
			float 		fBxX 	= boundsBoxCollider.size.x;
			float 		fBxY 	= boundsBoxCollider.size.y;
			float 		fBxZ 	= boundsBoxCollider.size.z;
			
			// Each cell reserves 1.2 times the mesh size, with at least one column and row. A
			// 2.0-wide box and a 0.5-wide mesh give 2 / 0.6 = 3.33, so 3 columns.
			int 		iCols = (int)(fBxX/(fHmX*1.2f));
			if (iCols < 1) iCols = 1;
			int 		iRows = (int)(fBxZ/(fHmZ*1.2f));
			if (iRows < 1) iRows = 1;
			int			iStackHeight = ssri.StackHeight;
			
			// Columns step by box width over column count, while the first column starts one even
			// gap in. For the example the gap is (2 - 1.5) / 4 = 0.125, and the starts are -0.625,
			// 0.042 and 0.708.
			float 		fSpaceForEachChild 		= fBxX / iCols;
			float 		fSpaceRemainderForEach 	= (fBxX - (iCols*fHmX))/(iCols+1);
		
			// Subtracting the half extent converts from a box-corner origin to a centred
			// coordinate.
			float 		fXstart = fSpaceRemainderForEach + fHmX/2.0f - boundsBoxCollider.extents.x;
	
			float 		fRowSpace = fBxZ/iRows;
			float 		fRowRemainder = (fBxZ - (iRows*fHmZ))/(iRows+1);
			
			float 		fZstart = fRowRemainder + fHmZ/2.0f - boundsBoxCollider.extents.z;
			
			float 		fStackSpace = fHmY * 0.95f;
			// The bottom layer sits a twentieth of a mesh height below the collider's lower face,
			// measured from the surface mesh's centre. Stacked copies rise by 95% of the mesh
			// height, so they overlap slightly.
			float 		fYstart = boundsSurface.center.y - boundsBoxCollider.extents.y - fHmY/20.0f;
			
			float 		fGarmentIndex = 0;
			
			// Total cell count used to spread colours: 3 columns, 2 rows and a stack of 2 give 12.
			float 		garmentCount = iCols * iRows * iStackHeight;
			
			float 		fX = fXstart;
			float 		fY = fYstart;
			float 		fZ = fZstart;
			
            int iClothingIndex = 0;
			for (int ii=0; ii<iCols; ii++)
            {
				for (int jj=0; jj<iRows; jj++)
                {
				  	for (int kk=0; kk<iStackHeight; kk++)
                    {
                        // In a closet, each cell takes the next item while any remain, and the
                        // last item then repeats; in a store, every cell shows the first item.
                        if(iClothingIndex < aItems.Length && ssParent.InCloset)
                        {
                            ssri = aItems[iClothingIndex++];
                        }
						// The mesh fetched for measuring is used for the first cell; clearing it
						// at the end of each cell makes every later cell fetch a fresh one.
						if (goHangerMesh == null) 
							goHangerMesh = ssParent.HangerMesh( ssri.HangerMeshIndex );
						goHangerMesh.transform.forward = tr.forward;
						goHangerMesh.transform.parent = tr;
						goHangerMesh.transform.localPosition = new Vector3(fX, fY, fZ);
						
						// Colours spread across the grid: cell 6 of 12 passes 0.5.
						ssri.SelectAColor(fGarmentIndex / garmentCount);
						goHangerMesh.transform.GetComponent<Renderer>().materials = ssri.garment.WeaveTheGarment();

						// Closet cells past the item count are placed but hidden: with 4 items and
						// 12 cells, cells 4 to 11 are not rendered.
						if (fGarmentIndex >= aItems.Length && ssParent.InCloset) {
							goHangerMesh.GetComponent<Renderer>().enabled = false;
						}
						
						fGarmentIndex++;
						fY += fStackSpace;
				
						goHangerMesh = null;
				  	}
					fZ += fRowSpace;
					fY = fYstart;
				}			
				fX += fSpaceForEachChild;
				fZ = fZstart;
			}
		}
	}

	/// <summary>
	/// Restarts the phase clock and sets the new state together with its interpolation range.
	/// </summary>
	void ChangeState(int iNewState, float fStartPct, float fTargetPct) {
        fWindowEventStartTime = Time.time;
		this.fStartPct = fStartPct;
		this.fTargetPct = fTargetPct;
		iRackState = iNewState;
	}
	
    //Bubble Sort    
    void SortStrings(string [] astr, int iCount) {
		SortStrings(astr, iCount, true);
	}
	
    /// <summary>
    /// Compares every pair ii &lt; jj within the first iCount entries and swaps when CompareTo
    /// disagrees with the requested direction. Descending mode also swaps equal strings, since
    /// CompareTo returning 0 counts as out of order.
    /// </summary>
    void SortStrings(string [] astr, int iCount, bool bAscending) {
		for(int ii=0; ii < iCount-1; ii++) {
            for(int jj=ii+1; jj < iCount; jj++) {
				if ((astr[ii].CompareTo(astr[jj])>0) == bAscending) {
                    string temp = astr[ii];
                    astr[ii] = astr[jj];
                    astr[jj] = temp;
                }
            }
        }
    }
 
    /// <summary>
    /// Linear scan of the first iMax entries; iIndex gets the first match and is left untouched
    /// when there is none.
    /// </summary>
    bool FindString(string str, string [] astr, int iMax, ref int iIndex) {
        for(int ii=0; ii < iMax; ii++) {
			if (str == astr[ii]) {
				iIndex = ii;
				return(true);
			}
		}
		
		return(false);
	}
	
	/// <summary>
	/// Turns an inventory SKU's JSON into a rack item. Full item JSON, recognised by the word
	/// "hanger", is parsed directly with the rack's hanger forced in. Older bottom, top, shoe,
	/// swimwear or tattoo JSON is mapped field by field. A failed full parse returns null.
	/// </summary>
	public Inventory.ClothesInventoryItem PopulateClothesItemFromInventoryJson(Inventory.SKU sku, string strLayerType, string strRackHanger, string strRackGender, string strPrefabLayer, string strDisplayMeshType)
	{
		Inventory.ClothesInventoryItem 			invclothescurrent = null;
		bool 									bProblem = false;
		
		// The test is a substring search over the whole JSON text, so a value containing "hanger"
		// also selects this path.
		if (sku.json.Contains("hanger"))
		{
			try
			{
				invclothescurrent = JsonFx.Json.JsonReader.Deserialize<Inventory.ClothesInventoryItem>(sku.json);
				// i'm not going to change the json in the inventory item so that it won't be saved
				// to latest with a different hanger
				invclothescurrent.hanger = strRackHanger;
				// A display mesh type picks a variant prefab by suffix: prefab_layer "p" with type
				// "x" becomes "p_x".
				if (strDisplayMeshType != string.Empty && strDisplayMeshType != null) 
					invclothescurrent.prefab_layer += ("_" + strDisplayMeshType);
			}
			catch
			{
				Debug.LogWarning("problematic SKU:" + sku.json);
				bProblem = true;
			}
		}
		// Reached when the JSON had no "hanger", but not when that parse threw, which returns
		// null.
		if (invclothescurrent == null && !bProblem)
		{
			invclothescurrent = new Inventory.ClothesInventoryItem();
			
			string[] cpaths = null;
			if (sku.json != null && sku.json != string.Empty)
			{
				// Strips surrounding quotes from JSON stored as a quoted string, dropping the
				// first and last characters.
				if (sku.json.ToCharArray()[0]=='"') {
					sku.json = sku.json.Substring(1,sku.json.Length-2);
				}
								
				// Branch order matters: "bottom" is tested before "top", so JSON containing both
				// words is read as a bottom.
				if (sku.json.Contains("bottom"))
				{
					AvatarDetails.Bottom invbot = JsonFx.Json.JsonReader.Deserialize<AvatarDetails.Bottom>(sku.json);
					invclothescurrent.m = invbot.m;
					invclothescurrent.t = invbot.t;
					invclothescurrent.category = "clothing";
					invclothescurrent.layer = "bottom";
					
					invclothescurrent.hanger = strRackHanger;
					invclothescurrent.gender = strRackGender;
					
					// The prefab name below uses the second path segment, so m needs at least one
					// '/': "a/b" yields "b".
					cpaths = invclothescurrent.m.Split('/');
					
					// fill up the color
					invclothescurrent.colors = new List<Inventory.ShelfColor>();
					Inventory.ShelfColor	isc = new Inventory.ShelfColor();
					isc.c = invbot.c;
					invclothescurrent.colors.Add(isc);
				}
				else if (sku.json.Contains("top"))
				{
                    // A failed top parse is swallowed, and the mostly empty item is still
                    // returned.
                    try
                    {
					    AvatarDetails.Top invtop = new AvatarDetails.Top();
                        invtop = JsonFx.Json.JsonReader.Deserialize<AvatarDetails.Top>(sku.json);
                        invclothescurrent.m = invtop.m;
					    invclothescurrent.t = invtop.t;
					    invclothescurrent.category = "clothing";
					    invclothescurrent.layer = "top";
					    
    					invclothescurrent.hanger = strRackHanger;
    					invclothescurrent.gender = strRackGender;
					    
					    cpaths = invclothescurrent.m.Split('/');
					    
    					// fill up the color
    					invclothescurrent.colors = new List<Inventory.ShelfColor>();
    					Inventory.ShelfColor	isc = new Inventory.ShelfColor();
    					isc.c = invtop.c;
    					invclothescurrent.colors.Add(isc);
                    }
					catch
                    {
					}
				}
				else if (sku.json.Contains("shoe"))
				{
					AvatarDetails.Shoes invshoe = new AvatarDetails.Shoes();
                    invshoe = JsonFx.Json.JsonReader.Deserialize<AvatarDetails.Shoes>(sku.json);					
					invclothescurrent.m = invshoe.m;
					invclothescurrent.mats = invshoe.mats;
					invclothescurrent.category = "clothing";
					invclothescurrent.layer = "shoes";
					invclothescurrent.hanger = strRackHanger;
					invclothescurrent.gender = strRackGender;
					
					cpaths = invclothescurrent.m.Split('/');
					
					// The ".thumbcamera" suffix marks the item for the live thumbnail camera,
					// which the UpdateThumbnail methods detect with EndsWith; mats needs at least
					// one entry.
					invclothescurrent.t = invshoe.mats[0].t + ".thumbcamera";
					
					// fill up the colors
					invclothescurrent.colors = new List<Inventory.ShelfColor>();
					Inventory.ShelfColor	isc = new Inventory.ShelfColor();
					isc.c = invclothescurrent.mats[0].c;
					isc.mat = invclothescurrent.mats[0].n;
					invclothescurrent.colors.Add(isc);
					
					invclothescurrent.prefab_layer = strPrefabLayer;
				}
                else if( sku.json.Contains("swimwear" ))
                {
					AvatarDetails.Swimwear invswim = new AvatarDetails.Swimwear();
                    invswim = JsonFx.Json.JsonReader.Deserialize<AvatarDetails.Swimwear>(sku.json);
                    
					invclothescurrent.hanger = strRackHanger;
					invclothescurrent.gender = strRackGender;

                    invclothescurrent.name = strRackName;
                    invclothescurrent.prefab_layer = strPrefabLayer;
					invclothescurrent.layer = "swimwear";
					invclothescurrent.t = invswim.t;
					invclothescurrent.category = "body";
					
					// fill up the color
					invclothescurrent.colors = new List<Inventory.ShelfColor>();
					Inventory.ShelfColor	isc = new Inventory.ShelfColor();
					isc.c = invswim.c;
					isc.mat = "base";
					invclothescurrent.colors.Add(isc);					
                }
                else if( sku.json.Contains("tattoo" ))
                {
					AvatarDetails.Tattoo invtats = new AvatarDetails.Tattoo();
                    invtats = JsonFx.Json.JsonReader.Deserialize<AvatarDetails.Tattoo>(sku.json);
                    
					invclothescurrent.hanger = strRackHanger;
					invclothescurrent.gender = strRackGender;

                    invclothescurrent.name = strRackName;
                    invclothescurrent.prefab_layer = strPrefabLayer;
					invclothescurrent.layer = "tattoo";
					invclothescurrent.t = invtats.t;
					invclothescurrent.category = invtats.c;
					
                }
				
				// Every item built on this path ends up named after the rack's layer type,
				// replacing any name set in a branch.
				invclothescurrent.name = strLayerType;
				
				// Folder-style prefixes are joined directly and others with "_": "shelf/" + "b"
				// gives "shelf/b", and "shelf" + "b" gives "shelf_b".
				if (!strPrefabLayer.EndsWith("/")) 
					strPrefabLayer += "_";

				// Swimwear and tattoo leave cpaths null, so they keep the prefab_layer set in
				// their branch; only the mesh-type suffix is still added.
				if (cpaths!=null && cpaths.Length > 0)
					invclothescurrent.prefab_layer = strPrefabLayer + cpaths[1];

				if (strDisplayMeshType != string.Empty && strDisplayMeshType != null)
					invclothescurrent.prefab_layer += ("_" + strDisplayMeshType);
					
			}
		}
		
		return invclothescurrent;
	}

	/// <summary>
	/// Reads the rack's JSON node and fills aItems and the thumbnail atlas. An "items" array wins;
	/// otherwise a closet rack pulls SKUs for its layer type from the parent store's stacks. Racks
	/// set up later draw from what earlier racks left.
	/// </summary>
	public void SetUpTheRack(SurrealStore ssParent, int iIndex, string strName, Json json, int iNode, bool bCloset = false) {
		int	iItems 			= 0;
		this.ssParent = ssParent;
		iRackIndex = iIndex;
		
		string strDisplayMeshType = json.Get(iNode, "displaymeshtype", string.Empty);
	
		string strLayerType = json.Get(iNode, "layer", string.Empty);
		string strRackGender = json.Get(iNode, "gender", string.Empty);
		string strRackHanger = json.Get(iNode, "hanger", string.Empty);
		string strPrefabLayer = json.Get(iNode, "prefabprefix", string.Empty);
	
		int iStack = -1;
		
		bool bFound = json.Get(iNode, "stack", ref iStack);
		// A missing "stack" key means one item deep.
		if (!bFound) iStack = 1;
		
		strRackName = strName;
		
		// Items listed in the rack JSON: every child becomes an item, and iItemsAvailable is the
		// full child count.
		if (json.FindChild(iNode, "items", ref iItems))
		{
	        if (json.GetType(iItems) == (int)Json.NodeType.eArray)
	        {
	            int iTmp;
				int iv = 0;
	            int numvalues = json.GetChildCount(iItems);
				
				iItemsAvailable = numvalues;
	            
	            aItems = new SurrealStoreRackItem[numvalues];
	            string[] values = new string[numvalues];
	            
	            // Stops at the child count or at the first invalid node, whichever comes first.
	            for (iTmp = json.GetFirstChild(iItems); iv<numvalues && json.NodeIsValid(iTmp); iTmp = json.GetNextSibling(iTmp)) {
					aItems[iv] = new SurrealStoreRackItem(this, json, iTmp, strDisplayMeshType, null);
	                values[iv] = aItems[iv].thumbnail;
					iv++;
	            }
	            int iBufferSize = 0;
	            t2dItemsAtlas = Surreal.BuildAtlas(values, ref iBufferSize, ssParent.DynamicThumbnailCamera);
	        }
		}
		else if (bCloset)
		{
			int numvalues = ciItemsPerClosetRack;
            // Stack sizes 1-9 are doubled (5 gives 10 items); any other value is used as is (12
            // gives 12), and most layer types then cap it at the stack's size.
            if (iStack > 0 && iStack < 10)
            {
                numvalues = iStack * 2;      // so shelves are balanced -- 10 across should be 20 deep!   
            }
            else
            {
                numvalues = iStack;
            }
			
			Stack<Inventory.SKU>	stackItems = null;
			
			if (strLayerType=="bottom") {
                numvalues = Mathf.Min(numvalues, ssParent.stackBottoms.Count);
                stackItems = ssParent.stackBottoms;

			} else if (strLayerType =="top") {
                numvalues = Mathf.Min(numvalues, ssParent.stackTops.Count);
                stackItems = ssParent.stackTops;

			} else if (strLayerType == "shoes") {
				// Shoes take one item whatever the stack size; with an empty stack the pop loop
				// simply ends.
				numvalues = 1;
				stackItems = ssParent.stackShoes;
			}
            else if (strLayerType == "swimwear")
            {
                numvalues = Mathf.Min(numvalues, ssParent.stackSwimwear.Count);
                stackItems = ssParent.stackSwimwear;
            }
            else if (strLayerType == "underwear")
            {
                numvalues = Mathf.Min(numvalues, ssParent.stackUnderwear.Count);
                stackItems = ssParent.stackUnderwear;
            }
			else if (strLayerType == "tattoo")
			{
				// Tattoos are capped at nine or the stack size, ignoring "stack".
				numvalues = Mathf.Min( 9, ssParent.stackTattoos.Count );
				stackItems = ssParent.stackTattoos;
			}

            // An unmatched layer type leaves stackItems null: an error is logged, an empty array
            // is allocated and no atlas is built.
            if (numvalues > 0)
            {
                aItems = new SurrealStoreRackItem[numvalues];
                string[] values = new string[numvalues];

				if (stackItems==null) {
					Debug.LogError("stack is null!!!");
				}

                // Popping removes SKUs from the parent's shared stack. A SKU whose conversion
                // fails or throws is still consumed, and the exception is swallowed.
                while (stackItems != null && stackItems.Count>0 && iItemsAvailable<numvalues) {
                    try
                    {
                        Inventory.ClothesInventoryItem clothescurrent = null;

                        Inventory.SKU sku = stackItems.Pop();
                        clothescurrent = PopulateClothesItemFromInventoryJson(sku, 
						                                                      strLayerType, 
						                                                      strRackHanger, 
						                                                      strRackGender, 
						                                                      strPrefabLayer, 
						                                                      strDisplayMeshType );
                        
                        // The item is serialised and reparsed as a Json root node, so
                        // SurrealStoreRackItem reads it the same way as rack-defined items; the
                        // SKU goes along too.
                        if (clothescurrent != null)
                        {
                            // write to string 
                            string strClothescurrent = JsonFx.Json.JsonWriter.Serialize(clothescurrent);
                            
                            // pass string into rack item
                            aItems[iItemsAvailable] = new SurrealStoreRackItem(this, new Json(strClothescurrent), 0, strDisplayMeshType, sku);
                            
                            // attach into store rack
                            values[iItemsAvailable] = aItems[iItemsAvailable].thumbnail;
                            iItemsAvailable++;
                        }
                    }
                    catch
                    {
                    }
				}
				
				// The atlas is rebuilt only when at least one item was converted.
				if (iItemsAvailable > 0) {
				    int iBufferSize = 0;
				    t2dItemsAtlas = Surreal.BuildAtlas(values, ref iBufferSize, ssParent.DynamicThumbnailCamera);
			    }
			}
		}
	}
	
	/// <summary>
	/// Creates the booth cylinder once and re-arms the animation on every call. Update performs the
	/// actual body change halfway through.
	/// </summary>
	void TryItOn() {
		if (goChangingBooth==null) {
			goChangingBooth = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
			goChangingBooth.transform.localScale = new Vector3(1f, 1.5f, 1f);
			// The collider is disabled so the booth does not intercept clicks or raycasts aimed at
			// the avatar.
			goChangingBooth.GetComponent<Collider>().enabled = false;

			Shader shader = Shader.Find( "Specular" );
			Material material = new Material( shader );

			if ( material == null )
				Debug.LogWarning( "cant find shader Specular" );

			material.mainTexture = Resources.Load("_Textures/Lounge/FX/BlueFire_Diffuse") as Texture2D;

            goChangingBooth.GetComponent<Renderer>().material = material;
		}
		
		// Only x and z of this position survive, because Update overwrites y each frame.
		Vector3 v3 = Surreal.Star.go.transform.position;
		v3.y -= 1.5f;
		goChangingBooth.transform.position = v3;
		// Re-arms the single midpoint swap and restarts the half-second timeline.
		bNeedToChange = true;
		fTryItOnTime = Time.time;
	}

    // With our texture atlases, there are times when we want to build a brand new atlas with a rendered
    // image (in this case, a mesh and set of materials) into it.  This method is responsible for making that call
    // to the thumbnail builder atlas, so that the referenced thumbnail is built from the proper information before we
    // try to create the atlas.
    void UpdateThumbnailMeshIfNecessary()
    {
        // Item 0 stands in when nothing is selected yet, since iCurrentItem is -1 before the first
        // open.
        int i = 0;
		
		if (iCurrentItem > 0)
		{
			i = iCurrentItem;
		}
		
		// Acts only for camera-rendered thumbnails, and only while no mesh is loaded for this
		// opening; the path stays empty from CloseTheRack until the first load.
		if (aItems[i].thumbnail.EndsWith("thumbcamera") && strCurrentItemMeshPath == string.Empty && strCurrentItemMeshPath != aItems[i].garment.MeshPath + "/" + aItems[i].garment.Mesh)
        {
            strCurrentItemMeshPath = aItems[i].garment.MeshPath + "/" + aItems[i].garment.Mesh;

            // The thumbnail camera renders a "shoeshelf" child of the generator, whose mesh and
            // materials are swapped to show the item.
            MeshFilter goMeshFilter = ssParent.trDynamicThumbnailGenerator.FindChild("shoeshelf").GetComponent<MeshFilter>();

            // change mesh only if necessary
            foreach (GameObject go in ssParent.agoHangerMeshes)
            {
                if (go != null && go.name == aItems[i].garment.Mesh)
                {
                    MeshFilter mfCurrentItem = go.GetComponent<MeshFilter>();

                    goMeshFilter.mesh = mfCurrentItem.mesh;
                    goMeshFilter.GetComponent<Renderer>().materials = aItems[i].garment.GetMaterials();
                }
            }
            // Forces UpdateThumbnailWithCameraIfNecessary to rebuild the atlas from the newly
            // loaded mesh.
            bItemAtlasRecalculated = false;
        }
    }

    /// <summary>
    /// Recolours one material slot of the thumbnail generator's mesh for camera-rendered
    /// thumbnails. A non-negative slot index always proceeds; -1 proceeds only when the mesh path
    /// is empty or differs.
    /// </summary>
    void UpdateThumbnailMaterialIfNecessary(int iMaterialToChange)
    {
		int i = 0;
		
		if (iCurrentItem > 0)
		{
			i = iCurrentItem;
		}
		
		if (aItems[i].thumbnail.EndsWith("thumbcamera"))
        {
            if (strCurrentItemMeshPath == string.Empty || iMaterialToChange >= 0)
            {
                if (strCurrentItemMeshPath != aItems[i].garment.MeshPath + "/" + aItems[i].garment.Mesh || iMaterialToChange >= 0)
                {
                    strCurrentItemMeshPath = aItems[i].garment.MeshPath + "/" + aItems[i].garment.Mesh;

                    MeshFilter goMeshFilter = ssParent.trDynamicThumbnailGenerator.FindChild("shoeshelf").GetComponent<MeshFilter>();

					if (goMeshFilter!=null) {
                    
	                    for (int ii = 0; ii < goMeshFilter.GetComponent<Renderer>().materials.Length; ++ii)
	                    {
	                        if (ii == iMaterialToChange)
	                        {
	                            SurrealStoreRackItem ssriMaterial = aItems[iCurrentItem];
	                            int iColor = ssriMaterial.CurrentColor;
	                            if (iColor < 0)
	                                iColor = 0;
                                
	                            // Colour indices carry two kinds of value. Negative n is a plain
	                            // colour at listColors[-n - 1], so -3 reads listColors[2]; zero or
	                            // more indexes aTextilePatterns, whose texture and tiling go on
	                            // "_BlendTex".
	                            int iIndex = ssriMaterial.aiColorIndices[iMaterialToChange][iColor];
	                            if (iIndex < 0)
	                            {
	                                iIndex = -iIndex - 1;
	                                
	                                Color c = Surreal.ColorFromString(ssParent.listColors[iIndex]);
                                    goMeshFilter.GetComponent<Renderer>().materials[ii].color = c;
	                            }
	                            else
	                            {
	                                goMeshFilter.GetComponent<Renderer>().materials[ii].SetTextureScale("_BlendTex", ssParent.aTextilePatterns[iIndex].v2Tiling);
	                                goMeshFilter.GetComponent<Renderer>().materials[ii].SetTexture("_BlendTex", ssParent.aTextilePatterns[iIndex].t2d);
	                            }
	                        }
	                    }
					}
                    // Marks the atlas stale so the caller rebuilds it with the recoloured render.
                    bItemAtlasRecalculated = false;
                }
            }
        }
    }

    /// <summary>
    /// The default of -1 loads the item's mesh; 0-2 recolour that material slot. The atlas is then
    /// rebuilt from one "thumbcamera" render at most once per change.
    /// </summary>
    void UpdateThumbnailWithCameraIfNecessary(int iMaterialIndexChanged = -1)
    {
		int iFakeArray = 0;
		
		if (iCurrentItem < 0)
		{
			iFakeArray = 0; // the array is not guaranteed to be 1:1 with the original rack item array!
		}
		else
		{
			iFakeArray = iCurrentItem; // the array is not guaranteed to be 1:1 with the original rack item array!
		}
		
		// With nothing selected the update runs regardless of the thumbnail type.
		if (iCurrentItem == -1 || aItems[iFakeArray].thumbnail.EndsWith("thumbcamera"))
		{
			if (iMaterialIndexChanged == -1)
			{
               UpdateThumbnailMeshIfNecessary();
			}
			else if (iMaterialIndexChanged >= 0)
			{
				UpdateThumbnailMaterialIfNecessary(iMaterialIndexChanged);
			}
		}
		
		if (aItems[iFakeArray].thumbnail.EndsWith("thumbcamera") && !bItemAtlasRecalculated)
        {
            bItemAtlasRecalculated = true;

            string[] astr = new string[1];
			astr[0] = "thumbcamera";
			// Buffer size passed by ref to BuildAtlas for the single rendered thumbnail.
			int iBufferSize = 128;
            t2dItemsAtlas = Surreal.BuildAtlas(astr, ref iBufferSize, ssParent.DynamicThumbnailCamera);
        }
    }

    /// <summary>
    /// Opens this rack's window unless its name is already recorded as the open rack. The name
    /// stays recorded until the close animation ends, so clicks during closing are ignored. The
    /// guards skip racks with no items or a first item without materials.
    /// </summary>
    public void OpenTheRack(GameObject goTarget = null) {
        // this condition shouldn't ever happen
		if (aItems == null) {
            return;
        }
        else if (aItems[0] == null)
        {
            return; // causing a problem with the trash, can't solve yet.
        }
        else if (aItems[0].iMaterialCount == 0)
        {
            return;
        }

        // Any other open rack is closed through the parent before this one claims the shared name.
        if (strLastRackName != strRackName) {
			ssParent.CloseAnyOpenRacks();
			
			if (strLastRackName != string.Empty) {
                Debug.Log("Closing the "+strLastRackName+" rack..."+Time.time);
            }
			
			Debug.Log ("Opening the "+strRackName+" rack..."+Time.time);

            strLastRackName = strRackName;
			
			fStartPct = 0f;
			// Aims past full size for the bounce; ComputeWindowRect then settles from 1.1 to 1.0.
			fTargetPct = 1.1f;
            iRackState = ciRackStateOpening;
			// The window grows out of the point that was clicked.
			f2RackClick = Surreal.opi.v2Last;

            // Pickers and selection are built only on the first open; later openings reuse them
            // along with the last chosen item.
            if (iCurrentItem == -1)
            {
                pickerItems = new Picker(0);
                pickerItems.AddOverlays(aiItemOverlays, t2dOverlayAtlas);
				
				pickerColors.Clear();
				// One colour picker per material of the widest item, so pickerColors[0..2] exist
				// only if some item has that many materials.
				for (int ii = 0; ii < MaxMaterialCount(); ii++)
                {
                	Picker picker = new Picker(0, (strRackName + ii + " colors"));
		                if (picker != null)
		                {
		                   pickerColors.Add(picker);
		                }
				}
                Surreal.bInModalDialog = true;
                iCurrentItem = 0; // currently support nothing worn
				
                // Needs lCurrentColor to already have a slot for that material; only slot 0 exists
                // before UserChoseAnItem grows the list.
                lCurrentColor[aItems[iCurrentItem].iCurrentMaterial] = 0;
            }
			
			bCanIWearTheseThings = aItems[iCurrentItem].CanStarWearThis;

			fWindowEventStartTime = Time.time;
			IsRackOpen = true;
			// Loads the item's mesh into the thumbnail camera and rebuilds the atlas when its
			// thumbnail is camera-rendered.
			UpdateThumbnailWithCameraIfNecessary();
        }
    }

    /// <summary>
    /// Syncs state after the item picker moves. Indices outside the converted items are ignored.
    /// </summary>
    void UserChoseAnItem(int iItem) {
        if (iItem >= 0 && iItem < iItemsAvailable) {
            SurrealStoreRackItem ssri = aItems[iItem];
			
            // A colour outside the current material's range is reset to the first swatch.
            if (ssri.CurrentColor < 0 || ssri.CurrentColor >= ssri.ColorCount(ssri.iCurrentMaterial))
            {
                ssri.SetCurrentColor(0);
            }
			
			bCanIWearTheseThings = ssri.CanStarWearThis;

			// lCurrentColor grows so it has a slot for the current material index.
			while (lCurrentColor.Count <= ssri.iCurrentMaterial) lCurrentColor.Add(-1);
			lCurrentColor[ssri.iCurrentMaterial] = ssri.CurrentColor;
        }
    }
	
	/// <summary>
	/// Largest material count across the items, skipping empty slots; 0 when all are empty.
	/// </summary>
	private int MaxMaterialCount() {
		int iMax = 0;
		foreach (SurrealStoreRackItem ssri in aItems) {
			if (ssri != null && ssri.iMaterialCount > iMax) iMax = ssri.iMaterialCount;
		}
		return iMax;
	}
	
	/// <summary>
	/// Message-box callback: choice 0 starts a currency purchase whose result returns through
	/// ChargeResults; any other choice only closes the box.
	/// </summary>
	void ProceedToBuy(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText=null) {
		Surreal.CloseMessageBox(ProceedToBuy,mbLevel);

		if (iChoice==0) {
			StartCoroutine(Billing.BuyReals(this, FBRouter.FBReals100, strKey, ChargeResults));
		}
	}
	
	/// <summary>
	/// Handles results from both the item debit and the currency purchase. A shortfall or unknown
	/// error prompts to buy currency, success runs fnPurchase, and an updated balance retries the
	/// charge with sArgs as the SKU.
	/// </summary>
	void ChargeResults(string sReturn, string sArgs) {
		if (sReturn == Billing.INSUFFICIENT_BALANCE) {
            Debug.LogWarning("DebitUserBySKU failed!  Trying to get more Reals");
			
			Surreal.ShowMessageBox(
								   this.ProceedToBuy,
								   Billing.INSUFFICIENT_FUNDS_TITLE,
								   Billing.INSUFFICIENT_FUNDS_MESSAGE,
								   sArgs,
								   null,															// silver icon button label
								   MessageBox.MessageBoxType.Freeform,
								   MessageBox.MessageBoxLevel.Confirm,
								   MessageBox.MessageBoxIcon.Attention,
								   Billing.INSUFFICIENT_FUNDS_BUTTON_TEXT,
								   "#736c40",
								   null
								   );
		}
		else if (sReturn == Billing.UNKNOWN_BILLING_ERROR)
		{
			Debug.LogWarning("DebitUserBySKU failed for unknown reason");
			
			Surreal.ShowMessageBox(
								   this.ProceedToBuy,
								   Billing.INSUFFICIENT_FUNDS_CANT_GET_BALANCE,
								   Billing.INSUFFICIENT_FUNDS_MESSAGE,
								   sArgs,
								   null,															// silver icon button label
								   MessageBox.MessageBoxType.Freeform,
								   MessageBox.MessageBoxLevel.Confirm,
								   MessageBox.MessageBoxIcon.Attention,
								   Billing.INSUFFICIENT_FUNDS_BUTTON_TEXT,
								   "#736c40",
								   null
								   );
		}
		else if (sReturn == Billing.CHARGE_SUCCEEDED) {
			// fnPurchase is the Purchase method when the charge came through TryPurchase.
			Debug.LogWarning("got a zero");
            if (fnPurchase != null)
            {
                fnPurchase();
            }
		}
		else if (sReturn == Billing.BALANCE_UPDATED)
		{
			// Would like to charge them now ...
			
			ChargeUser(sArgs);
		}
	}
	
	/// <summary>
	/// Rebuilds the selected item's JSON with the chosen colours and debits the user for the SKU.
	/// One colour entry is added per material, with "base", "detail1" and "detail2" names for the
	/// first three.
	/// </summary>
	public void ChargeUser(string clothesSKU)
	{
		// might need to append those colors
		SurrealStoreRackItem 			svrci = aItems[iCurrentItem];
		Inventory.ClothesInventoryItem 	invClothesCurrent =JsonFx.Json.JsonReader.Deserialize<Inventory.ClothesInventoryItem>(svrci.strItemJson);
		
		// this is just so we can buy a rack's content all at once or one at a time
		// the SKU is already registered so we don't need to do anything other than charge the user
		// OnSku hasn't been reset, we'll get the color index from there
		// again, must also refresh the clothes
		List<Inventory.ShelfColor> lcolors = new List<Inventory.ShelfColor>();
		if (svrci.iMaterialCount > 0)
		{
			for (int ii = 0; ii < svrci.iMaterialCount; ii++)
			{
				string 			strColor = string.Empty;
				string 			strPattern = string.Empty;
				
				// The item's own list holds the picked swatch per material; -1 falls back to that
				// material's first colour index.
				int iUserColor = svrci.lCurrentColor[ii];
				int iColorIndex = -1;
				if(iUserColor >= 0)
				{
					iColorIndex = svrci.ColorIndices(ii)[iUserColor];
				}
				else
				{
					iColorIndex = svrci.aiColorIndices[ii][0];
				}
				
				// Same index rule as the thumbnail path: index -1 is a plain colour read from
				// listColors[0], while a pattern stores its textile instructions in the colour
				// entry.
				Textile textile = store.GetTextile(iColorIndex, 0);
				if (!textile.IsJustAColor)
					strPattern = textile.strPattern;
				else
					strColor = store.listColors[iColorIndex * -1 - 1];

				Inventory.ShelfColor	isc = new Inventory.ShelfColor();
				isc.c = strColor==string.Empty?textile.strInstructions:strColor;
				
				if (ii == 0)
					isc.mat = "base";
				else if (ii == 1)
					isc.mat = "detail1";
				else if (ii == 2)
					isc.mat = "detail2";
				
				lcolors.Add(isc);
				
				// When the item carries mats, each one needs a slot per material, overwritten with
				// the colour or the pattern.
				if (invClothesCurrent.mats != null)
				{
					if (textile.IsJustAColor)
						invClothesCurrent.mats[ii].c = strColor;
					else	// no value except strings and ints for this field, so we're using color field for tiling
						invClothesCurrent.mats[ii].c = strPattern;
				}
			}
		}
		
		// fill up the color
		invClothesCurrent.colors = lcolors;
		
		string clothesjson=JsonFx.Json.JsonWriter.Serialize(invClothesCurrent);
		// The debit's outcome arrives in ChargeResults together with the serialised item.
		StartCoroutine(Billing.DebitUserBySKU(clothesSKU,string.Empty,string.Empty,string.Empty,ChargeResults,clothesjson));
	}

	// this callback works for a single item, not a rack
	public void ClothesCheckPurchaseCallback(string strSKU, ClothesPurchaseDelegate AfterPurchaseCheck)
	{
		// The success callback must be stored before charging, since ChargeResults reads
		// fnPurchase once billing answers.
		fnPurchase = AfterPurchaseCheck;
		ChargeUser(strSKU);
	}
	
	/// <summary>
	/// Only logs the new avatar JSON.
	/// </summary>
	public void ClothesPurchaseCallback(string strNewAvatarJson, string strSKU, string strName, int iPrice)
	{
		Debug.LogWarning("bought new clothes, new json is: " + strNewAvatarJson);
	}

	public void TryPurchase() {
		if( fnCheckPurchase != null )
		{
			// The SKU is the detailed name with any ".thumbcamera" suffix removed:
			// "coat.thumbcamera" becomes "coat".
			string strDetailedItemName = aItems[iCurrentItem].garment.strDetailedName.Replace(".thumbcamera", string.Empty);
			
			Debug.Log("Buying item "+aItems[iCurrentItem].thumbnail + " for " + Surreal.Star.JSON);
			// Purchase runs only after a successful charge.
			fnCheckPurchase(strDetailedItemName, Purchase);
		}
	}
	
	/// <summary>
	/// Answers the wear-it-now prompt. "Yes" broadcasts a permanent change with the chosen colours
	/// unless a store-wide try-on is active, then clears that flag; any other answer broadcasts a
	/// revert with -1 values.
	/// </summary>
	void WearItNowChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText=null) {
		Surreal.CloseMessageBox(WearItNowChoice,mbLevel);

		if (iChoice==0) {
			if (!ssParent.bStoreWideTryingOn) {
                // An untapped base picker falls back to the colour recorded for material 0.
                store.AddADramaticCostumeChangeBroadcast(Surreal.Star.go.name, iRackIndex, iCurrentItem, iBaseColorToUse < 0 ? lCurrentColor[0] : iBaseColorToUse, iDetail1ColorToUse, iDetail2ColorToUse, true);
            }
			
			ssParent.bStoreWideTryingOn = false;
		} else {
            store.AddADramaticCostumeChangeBroadcast(Surreal.Star.go.name, -1, -1, -1, -1, -1, false);
        }
	}
	
    /// <summary>
    /// Runs after a successful charge: the window starts closing first, so the wear prompt appears
    /// without it.
    /// </summary>
    void Purchase() {
        CloseTheRack();

        if (bCanIWearTheseThings)
        {
            Surreal.ShowMessageBox(
                                   WearItNowChoice,
                                   "Put It On?",
                                   "Do you want to put this " + aItems[iCurrentItem].ItemName + " on now?",
                                   aItems[iCurrentItem].ItemName,
                                   null,
                               	   MessageBox.MessageBoxType.YesNo,
								   MessageBox.MessageBoxLevel.Normal,
                                   MessageBox.MessageBoxIcon.Question,
                                   null,
                                   null,
                                   null
                                   );
        }
	}
	
	/// <summary>
	/// Starts the close bounce from 1.0 up to 1.1 and then down to 0. The modal flag and open flag
	/// drop at once, and the thumbnail state is reset so the next opening reloads the mesh.
	/// </summary>
	public void CloseTheRack() {
        Debug.Log("Closing " + strRackName);
		fWindowEventStartTime = Time.time;		
		fStartPct = 1f;
		fTargetPct = 1.1f;
        iRackState = ciRackStateClosingRollback;
		
        Surreal.bInModalDialog = false;
		IsRackOpen = false;
		
		strCurrentItemMeshPath = string.Empty;
		bItemAtlasRecalculated = false;
    }

    /// <summary>
    /// Advances the open/close state machine and sizes the window. Each phase interpolates
    /// fCurrentPct from start to target over its interval; once a phase completes, the next one is
    /// set up.
    /// </summary>
    void ComputeWindowRect() {
        float fMaxInterval = cfRackOpenInterval;
        if (iRackState == ciRackStateClosingRollback || iRackState == ciRackStateOpeningRollback) {
            fMaxInterval = cfRackRollbackInterval;
        }
            
        // Opening at 0.15 s of 0.3 gives pct 0.5, so fCurrentPct is 0.55 and the window covers
        // 0.33 of the screen.
        float fPct = (Time.time - fWindowEventStartTime) / fMaxInterval;
        float fSize = cfOpenWindowSize;
        // A finished phase uses the full open size for that frame; Open has no case, so it stays
        // at full size.
        if (fPct < 1f) {
            fCurrentPct = fStartPct + (fTargetPct - fStartPct) * fPct;
            fSize = cfOpenWindowSize * fCurrentPct;
        } else {
            switch (iRackState) {
                case ciRackStateOpening:
                    fWindowEventStartTime = Time.time;               
                    fStartPct = fTargetPct;
                    fTargetPct = 1.0f;
                    iRackState = ciRackStateOpeningRollback;
                    break;
                case ciRackStateOpeningRollback:
                    fWindowEventStartTime = Time.time;               
                    iRackState = ciRackStateOpen;
                    fStartPct = fTargetPct = 1.0f;
                    break;
                case ciRackStateClosingRollback:
                    fWindowEventStartTime = Time.time;               
                    fStartPct = fTargetPct;
                    fTargetPct = 0.0f;
                    iRackState = ciRackStateClosing;
                    break;
                // Only a completed closing phase hides the window and releases the shared name,
                // provided no other rack has claimed it.
                case ciRackStateClosing:
                    iRackState = ciRackStateClosed;
                    fSize = 0f;
					if (strRackName == strLastRackName) {
						strLastRackName = string.Empty;
					}
                    break;
            }
        }

        // Centred horizontally and placed a quarter of the free height from the top: a 1000-high
        // screen at size 0.6 gives y = 100.
        rWindow.x = Screen.width * (1-fSize)/2;
        rWindow.y = Screen.height * (1-fSize)/4;
		// While opening, the corner blends from the click point by fCurrentPct. At 0.5 it is
		// halfway, and at 1.1 it overshoots the centred spot away from the click.
		if (iRackState == ciRackStateOpening || iRackState == ciRackStateOpeningRollback) {
			rWindow.x = (rWindow.x * fCurrentPct) + (f2RackClick.x * (1-fCurrentPct));
			rWindow.y = (rWindow.y * fCurrentPct) + (f2RackClick.y * (1-fCurrentPct));
		}

        rWindow.width = Screen.width * fSize;
        rWindow.height = Screen.height * fSize;
    }

	/// <summary>
	/// Draws glyph iDigit from the store atlas row at y 384, moving r left by the glyph width
	/// first, so numbers are laid out right to left.
	/// </summary>
	void DrawDigit(ref Rect r, int iDigit) {
		// Consecutive entries bound each glyph: glyph 3 starts at 34 with width 48 - 34 = 14, and
		// glyph 11 ends at the last entry.
		int[]	aCumulativeDigits 	= {0,15,21,34,48,61,74,90,103,116,131,144,147};

		if (iDigit >= 0 && iDigit <= 11) {
			int iLeft 			= aCumulativeDigits[iDigit];
			int iWidth 			= aCumulativeDigits[iDigit+1] - iLeft;
			r.x -= iWidth;
			r.width = iWidth;

			// Glyphs sit at their cumulative offsets along one row of cfPriceHeight.
			Surreal.ComputeAtlasRect(ref rAtlas, iLeft, 384, iWidth, (int)cfPriceHeight, t2dStoreAtlas);
			GUI.DrawTextureWithTexCoords(r, t2dStoreAtlas, rAtlas);
		}
	}

	/// <summary>
	/// Draws iNumber right-aligned within r. The least significant digit goes first, starting 1.2
	/// heights in from the right edge, with a separator every three digits and a sign glyph at the
	/// far left.
	/// </summary>
	void DrawNumber(Rect r, int iNumber) {
		Rect	rDigit 				= new Rect(r);
		rDigit.x = r.x + r.width - r.height * 1.2f;

		if (iNumber == 0) {
			DrawDigit(ref rDigit, 0);
		} else {
			bool	bNeg			= iNumber < 0;
			if (bNeg) {iNumber = -iNumber;}

			int	count = 0;
			while (iNumber > 0) {
				// For 12345 the glyphs go down as 5, 4, 3, separator, 2, 1; the counter restarts
				// at 1 because the digit drawn right after the separator begins the next group.
				if (++count == 4) {
					DrawDigit(ref rDigit, 11);		// comma counts as a digit so that it doesn't break the layout
					count = 1;
				}
				DrawDigit(ref rDigit, iNumber % 10);
				iNumber /= 10;
			}
	
			// Glyph 10 is drawn last, left of every digit.
			if (bNeg) {DrawDigit(ref rDigit, 10);}
		}
	}

    /// <summary>
    /// Draws the rack window while it is animating or open, then handles the stop button, item
    /// picker, colour rows, price box and action buttons in that order.
    /// </summary>
    void OnGUI()
    {
        // Drawing and button checks run only on Repaint events.
        if(UnityEngine.Event.current.type != EventType.Repaint)
            return;
    	
		if (iRackState != ciRackStateClosed) {
			// Another rack has claimed the shared name, so this window shuts at once with no
			// animation.
			if (strRackName != strLastRackName) {
				iRackState = ciRackStateClosed;
				return;
			}
			
			ComputeWindowRect();

			// Buttons scale with the window's open fraction, so they grow and shrink along with
			// it.
			float fButtonHeight = fCurrentPct * cfButtonHeight;
			float fStopButtonWidth = fCurrentPct * cfStopButtonWidth;
			float fButtonWidth = fCurrentPct * cfButtonWidth;
            
            // The group is extended by half a button, but the background is drawn at the original
            // height, so the bottom buttons straddle its edge.
            rWindow.height += fButtonHeight / 2;
			GUI.BeginGroup(rWindow);
				// During a try-on the whole panel is skipped, from the background to the price;
				// the bottom buttons below still draw.
				if (!bTryingItOn) {
					Rect rWindowBackground = new Rect(0, 0, rWindow.width, rWindow.height - fButtonHeight / 2);
					
					// The nine-slice is used only when the window is wider than both borders;
					// smaller windows during the animation stretch the texture whole.
					if (rWindowBackground.width > rBackgroundBorders.x*2) {
                        if(UnityEngine.Event.current.type == EventType.Repaint)
							Graphics.DrawTexture(rWindowBackground, t2dStoreDialogBackground, (int)rBackgroundBorders.x, (int)rBackgroundBorders.y, (int)rBackgroundBorders.x, (int)rBackgroundBorders.y);
					} else {
                        if(UnityEngine.Event.current.type == EventType.Repaint)
                            Graphics.DrawTexture(rWindowBackground, t2dStoreDialogBackground);
					}

					Rect rStopButton = new Rect(rWindow.width - fStopButtonWidth, 0, fStopButtonWidth, fStopButtonWidth);
					Surreal.ComputeAtlasRect(ref rAtlas, cfPriceLabelX, 0f, cfStopButtonWidth, (int)cfStopButtonWidth, t2dStoreAtlas);
					GUI.DrawTextureWithTexCoords(rStopButton, t2dStoreAtlas, rAtlas);
					// Stop ends any try-on, locally and store-wide, and closes the rack.
					if (Surreal.opi.Button(rStopButton)) {
						bTryingItOn = false;
						Debug.LogWarning("setting trying on to FALSE for rack "+strRackName+" at "+DateTime.Now);
						ssParent.bStoreWideTryingOn = false;
						
						CloseTheRack();
					}

					// Fallback when SetStoreUiImages did not supply picker art.
					if (aoPickerButtons == null) {
						aoPickerButtons = new UnityEngine.Object[7];
						aoPickerButtons[0] = Surreal.ResourcesLoad("bundle0/ui/buttons/arrow_left");
						aoPickerButtons[1] = Surreal.ResourcesLoad("bundle0/ui/buttons/arrow_right");
						aoPickerButtons[2] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/thumb_selected");
						aoPickerButtons[3] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/none");
						aoPickerButtons[6] = Surreal.ResourcesLoad("bundle0/ui/thumbnails/colorpicker_gradient");
					}
                    
					// Begin:ITEM_PICKER
					Rect rPickerItems = new Rect(fStopButtonWidth, rWindow.height/10f, rWindow.width - 2*fStopButtonWidth, rWindow.height/3f);

					float fAtlasWidth = cfPriceLabelX;
					
					// Moves up 20 for items with two materials and 25 for three, making room for
					// the extra colour rows.
					if( aItems[iCurrentItem].iMaterialCount > 1 )
					{
						rPickerItems.y -= 20; // ITEM_PICKER is bigger since it has more rows with single-row colors
					}
					if( aItems[iCurrentItem].iMaterialCount > 2 )
					{
						rPickerItems.y -= 5; // ITEM_PICKER is bigger since it has more rows with single-row colors
					}
					
					// Returns true when the selection moved, writing the new index into
					// iCurrentItem; it lists only the converted items.
					bool bPickerMovement = pickerItems.RenderPicker(
																    rPickerItems, 
																    t2dItemsAtlas, 
																    fAtlasWidth, 
																    fAtlasWidth, 
																    0, 
																    iItemsAvailable, 
																    aoPickerButtons,
                                                    				ref iCurrentItem,
                                                    				Surreal.opi);
					// On an item change, the colour list is synced and the colour picker for the
					// item's current material is moved to its stored swatch, with -1 treated as 0.
					if (bPickerMovement) {
                        UserChoseAnItem(iCurrentItem);

                        SurrealStoreRackItem ssri = aItems[iCurrentItem];
                        
                        int iColorData = ssri.iCurrentMaterial;

                        int iColor = lCurrentColor[iColorData];
                        if (iColor < 0)
                        {
                            iColor = 0;
                        }
                        pickerColors[iColorData].SetCurrentItem(iColor);
                        UpdateThumbnailMeshIfNecessary();
					}
					// End:ITEM_PICKER
					
					// Begin:COLOR_PICKER
					if (iCurrentItem >= 0) {
						// Several materials mean half-height colour rows with 64-wide swatches. A
						// 600-high window puts the first row at y 250, 50 high; with a single
						// material the row is at y 260, 100 high.
						if (aItems[iCurrentItem].iMaterialCount > 1)
						{
							rPickerItems.height/=2; 
							rPickerItems.y += 10;
							fAtlasWidth = 64;
							rPickerItems.y += (rPickerItems.height);
						}
						
						rPickerItems.y += (rPickerItems.height);
						rPickerItems.height/=2;
						
						int cItemCount = 0;
						
						// Base colours are offered when there is a choice, or in a closet on any
						// rack whose lowercased name lacks "tattoo", so closet items can be
						// redyed.
						if (aItems[iCurrentItem].aiColorIndices[0].Count>1 || 
							(ssParent.InCloset && !strRackName.ToLower().Contains("tattoo"))) { // don't offer to redye tattoos
							cItemCount++;
							
							bool bColorMovement = pickerColors[0].RenderPicker(
																			   rPickerItems, 
																			   aItems[iCurrentItem].ColorIndices(0), 
											                                   store.Palette,
											                                   store.aTextilePatterns,
											                                   fAtlasWidth, 
											                                   fAtlasWidth, 
											                                   aoPickerButtons, 
                                                				               ref iBaseColorToUse,
                                                				               Surreal.opi
																			   );
							// A tapped swatch becomes the item's colour for material 0 and
							// recolours that slot of the camera thumbnail.
							if (bColorMovement) 
							{
								aItems[iCurrentItem].iCurrentMaterial = 0;
								aItems[iCurrentItem].SetCurrentColor(iBaseColorToUse);
								Debug.LogWarning("current base color set to "+iBaseColorToUse+" for "+lCurrentColor[aItems[iCurrentItem].iCurrentMaterial]);
                                UpdateThumbnailWithCameraIfNecessary(0);
							}
						}
						
						if (aItems[iCurrentItem].iMaterialCount > 1)
						{
							// When the base row was drawn, the detail row goes below it; otherwise
							// it takes the base row's place.
							if (cItemCount == 1)
                        	{
								if (aItems[iCurrentItem].iMaterialCount > 2) {
									rPickerItems.y += 8; // ITEM_PICKER is bigger since it has more rows with single-row colors
								} else {
									rPickerItems.y += 10; // ITEM_PICKER is bigger since it has more rows with single-row colors
								}
			                    rPickerItems.y += (rPickerItems.height);
                        	}
							
							// Detail colours are offered when there is a choice or in any closet,
							// tattoo racks included.
							if (aItems[iCurrentItem].aiColorIndices[1].Count>1 || ssParent.InCloset) {
								cItemCount++;
								
								bool bColorMovement = pickerColors[1].RenderPicker(
																				   rPickerItems, 
																				   aItems[iCurrentItem].ColorIndices(1), 
												                                   store.Palette,
												                                   store.aTextilePatterns,
												                                   fAtlasWidth, 
												                                   fAtlasWidth, 
												                                   aoPickerButtons, 
                                                					               ref iDetail1ColorToUse,
                                                					               Surreal.opi
																				   );
								if (bColorMovement) 
								{
									aItems[iCurrentItem].iCurrentMaterial = 1;
									aItems[iCurrentItem].SetCurrentColor(iDetail1ColorToUse);
									UpdateThumbnailWithCameraIfNecessary(1);
								}
							}
						}
						
						// The second detail row always appears for three-material items, 8 lower
						// below the previous row.
						if (aItems[iCurrentItem].iMaterialCount > 2)
						{
							rPickerItems.y += 8; // ITEM_PICKER is bigger since it has more rows with single-row colors
                        	rPickerItems.y += (rPickerItems.height);
							
							bool bColorMovement = pickerColors[2].RenderPicker(
																			   rPickerItems, 
																			   aItems[iCurrentItem].ColorIndices(2), 
															                   store.Palette,
															                   store.aTextilePatterns,
															                   fAtlasWidth, 
															                   fAtlasWidth, 
															                   aoPickerButtons, 
                                                				               ref iDetail2ColorToUse,
                                                				               Surreal.opi
																			   );
							if (bColorMovement) {
								aItems[iCurrentItem].iCurrentMaterial = 2;
								aItems[iCurrentItem].SetCurrentColor(iDetail2ColorToUse);
								UpdateThumbnailWithCameraIfNecessary(2);
							}
						}

						// Default atlas region for the price label; the balance mode below swaps
						// it for the balance label.
						float fAtlasTop = cfPriceLabelX;
						float fAtlasHeight = cfPriceLabelWidth;
						// end:COLOR_PICKER
						
						// Begin:PRICE_DISPLAY
						if (!ssParent.InCloset) {

							// Base price comes from the first recorded colour, unless material 0
							// is current and the item's own colour for it is above 0.
							int iPrice = aItems[iCurrentItem].GetPrice(lCurrentColor[0]);
							if (aItems[iCurrentItem].iCurrentMaterial == 0 && lCurrentColor[aItems[iCurrentItem].iCurrentMaterial] >= 0) {
								if (aItems[iCurrentItem].lCurrentColor[0] > 0) {
									iPrice = aItems[iCurrentItem].GetPrice(aItems[iCurrentItem].lCurrentColor[0]);
								}
							}
							
						
							// Detail prices are added on top. An untapped detail picker counts as
							// swatch 0, so its price is included as well.
							for (int ii = 1; ii < aItems[iCurrentItem].iMaterialCount; ii++)		// don't count the first
							{
								SurrealStoreRackItem surstor = aItems[iCurrentItem];
								
								int textileIndex = surstor.aiColorIndices[ii][0];
								int selectedColor = 0;
								if(ii == 1)
								{
									if( iDetail1ColorToUse >= 0 )
									{
										selectedColor = iDetail1ColorToUse;
									}
								}
								else if(ii == 2)
								{
									if( iDetail2ColorToUse >= 0 )
									{
										selectedColor = iDetail2ColorToUse;
									}
								}
								
								if(selectedColor >= 0)
								{
									iPrice += surstor.GetPrice(selectedColor);
								}
							}
							
							
							// In balance mode the label switches, and the negative price keeps
							// DrawNumber from running until 2.5 s have passed.
							if (bDisplayingBalanceNotPrice) {
								if (Time.time > fPriceTime)
									bDisplayingBalanceNotPrice = false;
								else {
									fAtlasTop = 0f;
									fAtlasHeight = cfBalaceLabelWidth;
									iPrice = -123456;
								}
							}
							
							// Price box centred under the last colour row, with an extra half row
							// when the item has several materials.
							Rect rPriceBackground = new Rect();
							rPriceBackground.width = cfButtonWidth * fCurrentPct;
							rPriceBackground.x = (rWindow.width - rPriceBackground.width) / 2;
		                    rPriceBackground.y = rPickerItems.y + rPickerItems.height;
							if (aItems[iCurrentItem].iMaterialCount > 1)
								rPriceBackground.y += rPickerItems.height/2; 
							rPriceBackground.height = cfPriceHeight * fCurrentPct;
							
							Surreal.ComputeAtlasRect(ref rAtlas, 256, 256, (int)cfButtonWidth, (int)cfPriceHeight, t2dStoreAtlas);
							GUI.DrawTextureWithTexCoords(rPriceBackground, t2dStoreAtlas, rAtlas);
							
							// A tap starts the balance display, and no digits are drawn on that
							// frame.
							if (Surreal.opi.Button(rPriceBackground)) {
								bDisplayingBalanceNotPrice = true;
								fPriceTime = Time.time + 2.5f;
							} else if (iPrice >= 0) {
								DrawNumber(rPriceBackground, iPrice);
							}
							
							// Currency or balance label drawn immediately left of the price box,
							// scaled with the window.
							Rect rPriceLogo = new Rect(rPriceBackground);
							rPriceLogo.width = fAtlasHeight * fCurrentPct;
							rPriceLogo.x -= rPriceLogo.width;
							
							Surreal.ComputeAtlasRect(ref rAtlas, fAtlasTop, 256, (int)fAtlasHeight, (int)cfPriceHeight, t2dStoreAtlas);
							GUI.DrawTextureWithTexCoords(rPriceLogo, t2dStoreAtlas, rAtlas);
						}
						//end:PRICE_DISPLAY
			}
		}
			
			
			// Bottom action buttons draw whenever an item is selected, even while trying on.
			if (iCurrentItem >= 0)
				{
					// Two buttons with three equal gaps: an 800-wide window with 197-wide buttons
					// gives gaps of 135.3, with the right button at x 467.7 and the left at 135.3.
					float fItemWidth = (rWindow.width - 2 * fButtonWidth ) / 3;
					
					// computing the positions for 3 little action buttons on the bottom of the paper doll dialog
					// BEGIN:TRY_BUY_WEAR
					Rect rButton = new Rect(rWindow.width - fButtonWidth - fItemWidth, rWindow.height - fButtonHeight, fButtonWidth, fButtonHeight);
					
					// In a store the right-hand button buys the item through TryPurchase.
					if (!ssParent.InCloset) {
						Surreal.ComputeAtlasRect(ref rAtlas, 256, 0, (int)cfButtonWidth, (int)cfButtonHeight, t2dStoreAtlas);
						GUI.DrawTextureWithTexCoords(rButton, t2dStoreAtlas, rAtlas);
						if (Surreal.opi.Button(rButton)) {
							TryPurchase();
						}
					} else if (bCanIWearTheseThings) {
						// In a closet it wears the item, when wearable.
						Surreal.ComputeAtlasRect(ref rAtlas, 256, 416, (int)cfButtonWidth, (int)cfButtonHeight, t2dStoreAtlas);
						GUI.DrawTextureWithTexCoords(rButton, t2dStoreAtlas, rAtlas);
						if (Surreal.opi.Button(rButton)) {
							// Until a swatch is tapped the item is worn in its own colour, the one bought.
							ssParent.AddADramaticCostumeChangeBroadcast(Surreal.Star.go.name, iRackIndex, iCurrentItem, iBaseColorToUse < 0 ? lCurrentColor[0] : iBaseColorToUse, iDetail1ColorToUse, iDetail2ColorToUse, true);
							CloseTheRack();
						}
					}
					
					// Try-it-on appears only in a store, for wearable items and when no try-on is
					// already running.
					if (bCanIWearTheseThings && !ssParent.InCloset && !bTryingItOn) {
						rButton.x -= fButtonWidth + fItemWidth;
						Surreal.ComputeAtlasRect(ref rAtlas, 0f, cfPriceLabelX, (int)cfButtonWidth, (int)cfButtonHeight, t2dStoreAtlas);
						GUI.DrawTextureWithTexCoords(rButton, t2dStoreAtlas, rAtlas);
						if (Surreal.opi.Button(rButton)) {
							// rack-wide param control
							bTryingItOn = true;
							if (bTryingItOn) {
								// The false flag marks a try-on rather than a permanent change,
								// and the base colour is sent as is, -1 when untapped. The
								// store-wide flag set next is what WearItNowChoice checks after a
								// purchase.
								ssParent.AddADramaticCostumeChangeBroadcast(Surreal.Star.go.name, iRackIndex, iCurrentItem, iBaseColorToUse, iDetail1ColorToUse, iDetail2ColorToUse, false);

								Debug.LogWarning("setting trying on to true for rack "+strRackName+" at  "+DateTime.Now);
								ssParent.bStoreWideTryingOn = true;
							}
							CloseTheRack();
						}
					}
					// END:TRY_BUY_WEAR
				}
				
				// Closes the group opened above; both sit inside the state check, so they always
				// pair.
				GUI.EndGroup();
		}
    }
}

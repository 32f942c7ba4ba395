/*
 * Loads store catalog data from a remote inventory service into static fields when the component
 * starts, picking the requests by the loaded scene's name. Clothes-store scenes fetch color,
 * pattern and shader tables and then the clothing SKUs, each coroutine waiting for the one before;
 * other scenes fetch scene-specific SKUs. The scene name also selects the gender and the
 * Containing and Excluding filters sent with the clothing request. Each fetch raises
 * Hotspot.bServerTalkInProgress while it runs and logs failures. On a non-empty response it
 * replaces the matching static dictionary or skuHolder, and bPricesLoaded tells other code the
 * chain has finished.
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;
using System.Collections.Generic;

public class Inventory : MonoBehaviour {
	/// <summary>
	/// Incremented by each assignment to SKU.SKUID, so it counts SKUs whose SKUID was set across
	/// all deserializations; starting at -1, it reads 0 after the first. GetClothes logs it when
	/// deserialization throws.
	/// </summary>
	public static int iCountTheSerialize = -1;
	public static string ServiceDomainURL = "https://store-service.example/Inventory";
	public static string ServiceName = "Inventory.asmx";

	/// <summary>
	/// Set true by Start once its request chain for the scene completes, whether or not the
	/// requests returned data, since failures are only logged.
	/// </summary>
	public static bool bPricesLoaded = false;
	public static bool bCollectingReals = false;
	
	public string Category;
	
	/// <summary>
	/// Replaced wholesale by GetSceneSpecificSKUs or GetClothes; until a response arrives its
	/// skulist is null.
	/// </summary>
	public static SKUHolder skuHolder = new SKUHolder();

	/// <summary>
	/// Entries of PatternDictionary, parsed from the GetPatternData response; Multiplier stays 1.0
	/// when the response omits it.
	/// </summary>
	public class Pattern
	{
		public int		PatternID;
		public string	PatternName = string.Empty;
		public float	Multiplier = 1.0f;
		public int		RealsPrice;
	}
	public static Dictionary<string, Pattern> PatternDictionary = new Dictionary<string, Pattern>();

	public class OurShader
	{
		public int		ShaderID;
		public string	ShaderName = string.Empty;
		public float	Multiplier = 1.0f;
	}
	public static Dictionary<string, OurShader> OurShaderDictionary = new Dictionary<string, OurShader>();

	/// <summary>
	/// Filled by GetColorData from a JSON object mapping string keys to numbers.
	/// </summary>
	public static Dictionary<string, float> ColorDictionary = new Dictionary<string, float>();
	
	public class SKU
	{
		/// <summary>
		/// Reading SKUID always yields 0; the setter discards the value and only bumps
		/// iCountTheSerialize.
		/// </summary>
		public int SKUID {get{return(0);} set{iCountTheSerialize++;}}
		public string SKUName {get;set;}
		public System.Char Gender {get; set;}
		public string Color {get; set;}
		public int PatternID {get; set;}
		public int ShaderID {get; set;}
		public int RealsPrice {get;set;}
		public int RewardPointsPrice {get; set;}
		public int RemainingCount {get; set;}
		public int UseCount {get; set;}
		public int CurrentMonthSales {get; set;}
		public string Category {get; set;}
		public string ApplicableGame {get; set;}
		public string ApplicableScene {get;set;}
		public string AcquiredDate {get; set;}
		public string ExpirationDate {get; set;}
		public string json {get;set;}
	}

	/// <summary>
	/// Matches the response of both SKU requests, an object whose skulist property holds the SKUs.
	/// </summary>
	public class SKUHolder
	{
		public List<SKU> skulist;
	}
	
	public class ShelfColor
	{
		public string c {get; set;}
		public string mat {get; set;}
	}
	
	public class ClothesInventoryItem
	{
		public string name {get; set;}
		public string m {get; set;}
		public List<AvatarDetails.Mat> mats {get; set;}
		public string t {get; set;}
		public string category {get; set;}
		public string gender {get; set;}
		public string layer {get; set;}
		public string hanger {get; set;}
		public string prefab_layer {get; set;}
		public int tiling {get; set;}
		public List<ShelfColor> colors {get; set;}
	}

	// Use this for initialization
	IEnumerator Start () {
		
		// Clothes stores make four requests in a fixed order, each started only after the previous
		// one finishes; every other scene makes the single scene-specific request.
		if (bClothesStore())
		{
			yield return StartCoroutine(GetColorData());
			yield return StartCoroutine(GetPatternData());
			yield return StartCoroutine(GetOurShaderData());
			yield return StartCoroutine(GetClothes());
			bPricesLoaded = true;
		}
		else
		{
			yield return StartCoroutine(GetSceneSpecificSKUs());
			
			bPricesLoaded = true;
		}		
	
		yield return new WaitForSeconds(5.0f);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Matches the exact, case-sensitive scene name: the eight listed scenes count as clothes
	/// stores, and storecutaways, storerapunzel and any other name do not.
	/// </summary>
	bool bClothesStore()
	{
		bool bReturn = false;
		
		switch (Application.loadedLevelName)
		{
			case "storebristolfashion":
			case "storedavyjoneslocker":
			case "storedorsay":
			case "storemermaidschest":
			case "storesaveoursoles":
			case "storehighhills":
			case "closet":
			case "storebeekeenee":
				bReturn = true;
				break;
				
			case "storecutaways":
			case "storerapunzel":
				bReturn = false;
				break;
			default:
				bReturn = false;
				break;
		}
		
		return bReturn;
	}
	
	bool bHairStore()
	{
		
		return (Application.loadedLevelName == "storeRapunzel" || Application.loadedLevelName == "storeCutaways");
	}
	
	/// <summary>
	/// Maps the scene to the gender code sent with SKU requests: "m" or "f" for the fixed stores,
	/// empty for unlisted scenes. The closet uses the first letter, lowercased, of the first
	/// available source: the FBRouter identity gender, then Surreal.Star.Gender, then
	/// Hotspot.hotSunavi, else "m". Example: identity gender "Female" gives "f".
	/// </summary>
	public static string LoadedStoreGender()
	{
		string	sReturn = string.Empty;
		
		switch (Application.loadedLevelName)
		{
			case "storebristolfashion":
			case "storedavyjoneslocker":
			case "storecutaways":
			case "storesaveoursoles":
				sReturn = "m";
				break;
			case "storedorsay":
			case "storemermaidschest":
			case "storerapunzel":
			case "storehighhills":
				sReturn = "f";
				break;
			case "closet":
			{
				// Substring(0,1) runs only on a non-empty gender.
				if (!string.IsNullOrEmpty(FBRouter.FacebokIdentity.gender))
				{
					sReturn = FBRouter.FacebokIdentity.gender.Substring(0,1).ToLower();
				}
				else if (Surreal.Star.Gender != null && Surreal.Star.Gender != string.Empty)
				{
					sReturn = Surreal.Star.Gender.Substring(0,1).ToLower();
				}
				else if (Hotspot.hotSunavi != null)
				{
					sReturn = Hotspot.hotSunavi.bIsFemale ? "f" : "m";
				}
				else
				sReturn = "m";
				break;
			}
			default:
				sReturn = string.Empty;
				break;
		}
		
		return sReturn;
	}
	
	/// <summary>
	/// Value sent as Excluding by GetClothes: the four listed stores send "%swimwear%" and all
	/// others an empty value.
	/// </summary>
	string LoadedStoreExcluding()
	{
		string	sReturn = string.Empty;
		
		switch (Application.loadedLevelName)
		{
			case "storebristolfashion":
			case "storedavyjoneslocker":
			case "storemermaidschest":
			case "storedorsay":
				sReturn = "%swimwear%";
				break;
			default:
				sReturn = string.Empty;
				break;
		}
		
		return sReturn;
	}

	/// <summary>
	/// Value sent as Containing: only storebeekeenee sends "%swimwear%", so it and the four stores
	/// in LoadedStoreExcluding get opposite filters on the same value.
	/// </summary>
	string LoadedStoreContaining()
	{
		string	sReturn = string.Empty;
		
		switch (Application.loadedLevelName)
		{
			case "storebeekeenee":
				sReturn = "%swimwear%";
				break;
			default:
				sReturn = string.Empty;
				break;
		}
		
		return sReturn;
	}

	public IEnumerator GetShaderData()
	{
		yield return 0;
	}

	/// <summary>
	/// Requests SKUs for the current scene and gender with an empty Category; a non-empty response
	/// replaces skuHolder, while an empty one leaves it as it was.
	/// </summary>
	IEnumerator GetSceneSpecificSKUs()
	{
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;

		string sURL = ServiceDomainURL + "/" + ServiceName + "/GetSceneSpecificSKUs?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&AvatarName=" + FBRouter.fbAuth.authResponse.userID;
		string gender = LoadedStoreGender();
		sURL += "&gender=" + gender;
		sURL += "&ApplicableScene=" + Application.loadedLevelName;
		sURL += "&Category=";
		Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
		WWW w = new WWW(sURL);
		
		yield return w;
		
		if (w.error != null)
		{
			Debug.LogWarning("Error on GetSceneSpecificSKUs " + w.error);
		}
		
		if (w.text != string.Empty)
		{
			// SKUList
			sReturn = w.text;
			skuHolder = JsonReader.Deserialize<SKUHolder>(sReturn);
		}
		Hotspot.bServerTalkInProgress = false;
	}
	
	/// <summary>
	/// In scenes whose lowercased name starts with "store", AvatarName is sent empty; elsewhere,
	/// such as the closet, it carries the user ID. Example: "storedorsay" sends gender "f", an
	/// empty Containing and "%swimwear%" as Excluding.
	/// </summary>
	IEnumerator GetClothes()
	{
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;
		
		string sAvatarNameForGetClothes = FBRouter.fbAuth.authResponse.userID;
		if (Application.loadedLevelName.ToLower().StartsWith("store"))
		{
			sAvatarNameForGetClothes = string.Empty;
		}
		string sURL = ServiceDomainURL + "/" + ServiceName + "/GetClothes?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&AvatarName=" + sAvatarNameForGetClothes;
		string gender = LoadedStoreGender();
		sURL += "&gender=" + gender;
		
		string sContaining = LoadedStoreContaining();
		sURL += "&Containing=" + sContaining;
		
		string sExcluding = LoadedStoreExcluding();
		sURL += "&Excluding=" + sExcluding;
		Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
		WWW w = new WWW(sURL);
		
		yield return w;
		
		if (w.error != null)
		{
			Debug.LogWarning("Error on GetClothes " + w.error);
		}
		
		if (w.text != string.Empty)
		{
			// SKUList
			sReturn = w.text;
			// Only InvalidCastException is caught; skuHolder then keeps its previous value, and
			// the logged counter shows the cumulative SKUID assignments.
			try
			{
				skuHolder = JsonReader.Deserialize<SKUHolder>(sReturn);
			}
			catch (System.InvalidCastException e)
			{
				Debug.LogError("serialize counter was " + iCountTheSerialize + " at " + System.DateTime.Now);
				Debug.LogException(e);
			}
			
			Debug.LogWarning("got stuff in SKUListTest");
		}
		Hotspot.bServerTalkInProgress = false;
	}
	
	/// <summary>
	/// Replaces PatternDictionary with the parsed response; only the access token is sent, with no
	/// user or scene.
	/// </summary>
	IEnumerator GetPatternData()
	{
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;
		
		string sURL = ServiceDomainURL + "/" + ServiceName + "/GetPatternData?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken;

		Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
		WWW w = new WWW(sURL);
		
		yield return w;
		
		if (w.error != null)
		{
			Debug.LogWarning("Error on GetClothes " + w.error);
		}

		if (w.text != string.Empty)
		{
			// Get it
			sReturn = w.text;
			PatternDictionary = 	JsonReader.Deserialize<Dictionary<string, Inventory.Pattern>>(sReturn);
		}
		Hotspot.bServerTalkInProgress = false;
	}
	
	/// <summary>
	/// Works like GetPatternData but fills OurShaderDictionary.
	/// </summary>
	IEnumerator GetOurShaderData()
	{
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;
		
		string sURL = ServiceDomainURL + "/" + ServiceName + "/GetShaderData?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken;
		
		Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
		WWW w = new WWW(sURL);
		
		yield return w;
		
		if (w.error != null)
		{
			Debug.LogWarning("Error on GetOurShaderData " + w.error);
		}

		if (w.text != string.Empty)
		{
			// Get it
			sReturn = w.text;
			OurShaderDictionary = JsonReader.Deserialize<Dictionary<string, Inventory.OurShader>>(sReturn);
		}
		Hotspot.bServerTalkInProgress = false;
	}
	
	/// <summary>
	/// Works like GetPatternData but fills ColorDictionary; as with the others, an empty response
	/// keeps the previous dictionary.
	/// </summary>
	IEnumerator GetColorData()
	{
		// Need ColorDictionary
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;
		
		string sURL = ServiceDomainURL + "/" + ServiceName + "/GetColorData?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken;
		
		Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
		WWW w = new WWW(sURL);
		
		yield return w;
		
		if (w.error != null)
		{
			Debug.LogWarning("Error on GetColorData " + w.error);
		}

		if (w.text != string.Empty)
		{
			// Get it
			sReturn = w.text;
			ColorDictionary = JsonReader.Deserialize<Dictionary<string, float>>(sReturn);
		}
		Hotspot.bServerTalkInProgress = false;
	}

	public static bool IsSKUOwned(string SKUName, string Color, string PatternName, string ShaderName)
	{
		bool bReturn = false;
		
		return bReturn;
	}

}

/*
 * Copies inspector settings for the test user, starting scene, audio chat and avatar type into
 * static fields, so other code can read them without a reference to this component.
 * DemoCharResults parses a JSON list of demo characters, picks one that matches a randomly chosen
 * gender, and fills the remaining static options. When no starting scene is set, it falls back to
 * a stored preference.
 */
using UnityEngine;
using System.Collections;
using System;
using JsonFx.Json;
using System.Collections.Generic;
using UnityEngine.UI;

public class AssetLoaderOptions : MonoBehaviour
{
	public bool CreateNewAvatarForThisUser = false;
	public string TestUser;
	public string TestUserGender;
	public bool FuseAvatar = false; //true for Fuse VR Avatar 
	public bool EnableAudioChat = false;
	/// <summary>
	/// Member names are used verbatim as the starting scene name through Enum.GetName, so renaming
	/// a member changes the scene name produced.
	/// </summary>
	public enum OurSceneNames {
		NONE,
		Creation,
		aqua,
		breakers,
		casino,
		elitedeck,
		elitepool,
		engineroom,
		gallery,
		greathall,
		gym,
		lidodeck,
		persephone,
		pindrop,
		promenadecorridoraft,
		promenadecorridorfore,
		promenadedeck,
		stateroomdoubleinteriorelite,
		stateroomdoubleinteriorpromenade,
		stateroomdoublebalconyelite,
		stateroomsingleinteriorpromenade,
		storebeekeenee,
		storeblush,
		storebristolfashion,
		storecurrents,
		storecutaways,
		storedavyjoneslocker,
		storedorsay,
		storehighhills,
		storemermaidschest,
		storerapunzel,
		storesaveoursoles,
		storesweetdecor,
		storetohu,
		theater,
		whitecaps,
		cardemo,
		dinodemo,
		storenoahsark,
		closet,
		ticketlostisland,
		TicketDeadLand,
		TicketKingsoftheShield,
		elitepool_surreal2_vr,
		elitepool_snow_vr,
		newyork2,
		club_surreal_vr,
	}
	public OurSceneNames ourSceneName;
	public string FirstLevelName;
	public bool ForceTutorialImage = false;
	public bool ForceFirstScene = false;

	public static bool bCreateNPC = false;
	public static string TestUserStatic;
	public static string TestUserGenderStatic;
	public static string FirstLevelNameStatic = string.Empty;
	public static bool ForceTutorialImageStatic = false;
	public static bool ForceFirstSceneStatic = false;

	public static bool bVariablesLoaded = true; //needed for sequencing the right values

	public static bool AudioChatEnabled = false; 	
	public static bool FuseAvatarSelected = false;

	private void Awake()
	{
		AudioChatEnabled = this.EnableAudioChat; //sending to our class bool variable that gets passed along elsewhere
		FuseAvatarSelected = this.FuseAvatar; //sending to our class bool variable that gets passed along elsewhere
		// For example, ourSceneName = gallery gives "gallery"; NONE is cleared to empty just
		// below.
		FirstLevelName = Enum.GetName(typeof(OurSceneNames), ourSceneName);
		Debug.LogWarning("Force Audio Chat is " + AudioChatEnabled);
		if(FirstLevelName == "NONE")
		{
			FirstLevelName = string.Empty;
		}
		AssetLoaderOptions.bCreateNPC = CreateNewAvatarForThisUser;
		AssetLoaderOptions.TestUserStatic = TestUser;
		AssetLoaderOptions.FirstLevelNameStatic = FirstLevelName;
	}

	IEnumerator Start()
	{
		// Repeats the lookup from Awake so FirstLevelName follows any enum change made before
		// Start; the static copy is not refreshed here.
		FirstLevelName = Enum.GetName(typeof(OurSceneNames), ourSceneName);
		if(FirstLevelName == "NONE")
		{
			FirstLevelName = string.Empty;
		}

		yield return 0;
	}

	public class DemoRoomChar
	{
		public DemoRoomChar()
		{

		}
		public string FuseChar
		{
			get; set;
		}

		public string InUse
		{
			get; set;
		}
	}

	public class DemoRoomChars
	{
		public List<DemoRoomChar> avis; 
	}

	public DemoRoomChars ouravis;

	private void DemoCharResults(string sReturn, string sArgs)
	{
		// An empty reply skips every update, leaving the statics as Awake set them.
		if (sReturn != string.Empty)
		{
			JsonFx.Json.JsonReader jwriter = new JsonReader(sReturn);
			ouravis = jwriter.Deserialize<DemoRoomChars>();
			// An even tick count gives male, an odd one gives female.
			String GenderPick = DateTime.Now.Ticks % 2 == 0 ? "male" : "female";
			int toint = 0;
			toint = GenderPick == "male" ? 5 : 4;

			foreach(DemoRoomChar ouravi in ouravis.avis)
			{
				// Takes the first name containing "_male" or "_female"; "_male" is not a substring
				// of "_female", so the two never overlap.
				if(ouravi.FuseChar.Contains("_" + GenderPick))
				{
					Actor.PreselectedVRAvi = ouravi.FuseChar;
					AssetLoaderOptions.TestUserGenderStatic = GenderPick;
					break;
				}
			}

			AssetLoaderOptions.TestUserStatic = TestUser;

			// An empty static gender is always replaced by the inspector value; a null one is
			// replaced only when that value is non-empty.
			if(AssetLoaderOptions.TestUserGenderStatic == string.Empty || (AssetLoaderOptions.TestUserGenderStatic == null && TestUserGender != string.Empty && TestUserGender != null))
			{
				AssetLoaderOptions.TestUserGenderStatic = TestUserGender;
			}

			AssetLoaderOptions.FirstLevelNameStatic = FirstLevelName;
			// PlayerPrefs.GetString returns empty for a missing "FirstLevel" key, so the scene can
			// still end up empty.
			if(AssetLoaderOptions.FirstLevelNameStatic == string.Empty || FirstLevelName == string.Empty)
			{
				FirstLevelName = PlayerPrefs.GetString("FirstLevel");
				AssetLoaderOptions.FirstLevelNameStatic = FirstLevelName;
			}

			AssetLoaderOptions.ForceTutorialImageStatic = ForceTutorialImage;
			AssetLoaderOptions.ForceFirstSceneStatic = ForceFirstScene;
			AssetLoaderOptions.bVariablesLoaded = true; //now values are correct after reading text output
		}
	}		
}

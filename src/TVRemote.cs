/*
 * Drives an in-room television. A click turns it on or off, stores its channel, URL and placement
 * in the current room's TV list, and, when it turns on through a click with a target, opens a
 * listbox to pick a channel. Two endless coroutines started in Start refresh the screen every five
 * seconds. One shows a random Facebook photo while the channel is Facebook. The other shows a
 * random loading-screen image while the TV is on and the channel is Ship. Because both read
 * Channel, picking a channel decides which loop updates the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using System.Linq;

public class TVRemote : MonoBehaviour
{
  public bool On = false;
  /// <summary>
  /// Material of the TelevisionScreen child; the coroutines and the click handler write its texture
  /// and tint.
  /// </summary>
  private Material matty;
  /// <summary>
  /// Listbox choices; SelectedChannel looks up the picked index in this list, so the order matters.
  /// </summary>
  public List<string> Channels;
  public string Channel;
  public string URL;
  public bool IsVideo = false;
  private Interactor ic;
  private HotelServices.Lodging thisRoom;
  /// <summary>
  /// Tint used while the TV is on; black is used when it is off.
  /// </summary>
  readonly Color NiceGrey = new Color (0.6f, 0.6f, 0.6f, 1.0f);
  /// <summary>
  /// Channels are filled here so the list exists before Start or any click.
  /// </summary>
  void Awake ()
  {
    Channels = new List<string> ();
    Channels.Add ("Ship");
    Channels.Add ("Facebook");
    Channels.Add ("ElitePool VR Experience");
  }

  // Use this for initialization
  private void Start ()
  {
    ic = GetComponent<Interactor> ();
    if (ic != null) {
      ic.ClickHandlerCallback = OnSurrealClick;

    }
    // Renderer.material gives this renderer its own material instance, so other objects that share
    // the material keep their texture.
    matty = transform.FindChild ("TelevisionScreen").GetComponent<Renderer> ().material;

    StartCoroutine (SetFBTVImage ());
    StartCoroutine (SetShipTVImage ());
  }

  /// <summary>
  /// Fetches the image at the address the Graph API returned and puts it on the screen when the
  /// download ends, if the material is still there.
  /// </summary>
  private IEnumerator ActualySetRedirectedPicture (string URL)
  {
    WWW wwwurl = new WWW (URL);
    Debug.LogWarning ("got command to set redirected FB picture on TV at " + System.DateTime.Now);
    yield return wwwurl;
    if (matty != null) {
      matty.mainTexture = wwwurl.textureNonReadable;
      Debug.LogWarning ("assigned actual picture at URL, status was " + wwwurl.text + " and URL WAS " + URL + " to TV material at " + System.DateTime.Now);
    }
  }

  /// <summary>
  /// Callback for FB.API. With redirect=false the reply is JSON whose data.url holds the real image
  /// address, which is then downloaded.
  /// </summary>
  private void SetPictureWhenYouGetit (FBResult fbData)
  {
    JsonReader reader = new JsonReader (fbData.Text);
    var data = reader.Deserialize<Dictionary<string, object>> ();
    Dictionary<string, object> pictureData = data ["data"] as Dictionary<string, object>;
    string sURL = (string)pictureData ["url"];
    Debug.LogWarning ("Attempt to set picture on TV after you got it at " + System.DateTime.Now);
    StartCoroutine (ActualySetRedirectedPicture (sURL));
  }


  private IEnumerator SetFBTVImage ()
  {
    // Reseeds Unity's random generator from the clock ticks; SetShipTVImage reseeds it as well.
    Random.seed = (int)System.DateTime.Now.Ticks;
    bool bFirst = true;
    // The first pass waits only to the end of the frame; every later pass waits five seconds.
    while (true) {
      if (bFirst) {
        bFirst = false;
        yield return new WaitForEndOfFrame ();
      } else {
        yield return new WaitForSeconds (5);
      }
      try {
        if ((Channel == "Facebook") && FBRouter.FBTVPhotos.Count > 0) {
          int iKitty = Random.Range (0, FBRouter.FBTVPhotos.Count - 1);

          if (iKitty < 0) {
            continue;
          }

          string sIDURL = FBRouter.FBTVPhotos[iKitty];
          Dictionary<string, string> tstDic = new Dictionary<string, string> ();
                    
          // Asks for a 64 by 64 picture address with redirect=false, so the answer comes back as
          // JSON for SetPictureWhenYouGetit.
          FB.API (FBImageSetter.GetPictureURL (sIDURL, 64, 64) + "&redirect=false", Facebook.HttpMethod.GET, SetPictureWhenYouGetit, tstDic);
                    
        }
      } catch {
        Debug.LogWarning ("Crashed, switching channel to Ship at " + System.DateTime.Now);
        Channel = "Ship";
        continue;
      }

    }
  }

  /// <summary>
  /// Ship-channel loop. On each five-second tick while the TV is on, it picks a random
  /// loading-image key and shows the matching screenshot or loading image. An empty channel is
  /// treated as Ship.
  /// </summary>
  private IEnumerator SetShipTVImage ()
  {
    // cycle TV channels
    System.DateTime dateTime = System.DateTime.Now;
    Random.seed = (int)dateTime.Ticks;
    int iPictureCount = 0;
    while (true) {
      if (On) {
        if (Channel == string.Empty) {
          Channel = "Ship";
        }
        if (Channel == "Ship") {
          bool bMoviePlaying = false;
          // iPictureCount counts ticks. At 0 to 4 a picture loads; at 5 the counter only resets,
          // so a new image appears on five of every six ticks.
          if (iPictureCount++ < 5 && !bMoviePlaying) // arbitrary number
          {
            int iMarker = Random.Range (0, AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages.Keys.Count - 1);
            string URLKey = string.Empty;
            string URLSubKey = string.Empty;
            int iKitty = 0;
            // Walks the keys up to position iMarker, because dictionary keys cannot be indexed
            // directly.
            foreach (string sKey in AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages.Keys) {
              if (iKitty++ == iMarker) {
                URLKey = sKey;
                break;
              }
            }
            // finding the stateroom instead of the exterior of the ship? no joy!
            if (!URLKey.Contains ("stateroom")) {
              if (URLKey != string.Empty) {
                // Keys start with "load_". The rest, such as "greathall" from "load_greathall", is
                // the screenshot name asked for.
                URLSubKey = URLKey.Substring ("load_".Length);
              }
              if (URLSubKey != string.Empty) {
                yield return StartCoroutine (HotelServices.GetS3ScreenshotURL (URLSubKey));
              }
              string ImageURL = string.Empty;
              if (URLKey != string.Empty) {
                // A non-empty S3URL left by GetS3ScreenshotURL is used; otherwise the
                // loading-image URL stored under the key is used.
                ImageURL = HotelServices.S3URL != string.Empty ? HotelServices.S3URL : AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages [URLKey];
              }
              if (ImageURL != string.Empty) {
                if (matty != null) {
                  WWW wwwTexture = new WWW (ImageURL);
                  yield return wwwTexture;
                  matty.mainTexture = wwwTexture.textureNonReadable;
                  // URL keeps the image shown so a later click can save it in the TV record.
                  URL = ImageURL;
                }
              }
            }
          } else {
            iPictureCount = 0;
          }
        }
      }

      yield return new WaitForSeconds (5);
    }
  }
  // Update is called once per frame
  private void Update ()
  {
  }

  public string GetPath (Transform current)
  {
    if (current.parent == null)
      return "/" + current.name;
    return GetPath (current.parent) + "/" + current.name;
  }
    
  /// <summary>
  /// Listbox callback that uses only the first chosen index. Choosing ElitePool also clears the
  /// locations-loaded flag and starts loading that level. The listbox closes in every case, even
  /// when nothing was chosen.
  /// </summary>
  private void SelectedChannel (string strKey, int iItemCount, int[] aiChoices)
  {
    if (aiChoices != null) {
      Debug.LogWarning ("got " + iItemCount + " and " + aiChoices.Length);
      string sChoice = Channels [aiChoices [0]];
      // Facebook is assigned only with fewer than 2 players in the room, so Facebook is allowed
      // only when alone. Other choices are always assigned.
      if (sChoice != "Facebook" || PhotonNetwork.room.playerCount < 2) {
        // don't set if prohibited channel

        Channel = (sChoice == "Facebook" || PhotonNetwork.room.playerCount<2)? sChoice : "Ship";
      }

      if (sChoice.Contains ("ElitePool")) {
        Hotspot.hotSunavi.monoLocationManager.bLocationsLoaded = false;


        StartCoroutine (AssetBundleLoader.LoadLevel ("elitepool_surreal2_vr"));
                
      }
    }

    Surreal.CloseListbox (SelectedChannel);
  }

  private void CheckOffers ()
  {
  }

  /// <summary>
  /// Puts the downloaded texture on the given material only when the request reports no error, so
  /// on failure the old picture stays.
  /// </summary>
  private IEnumerator SetTVImage (Material ourMat, string sURL)
  {
    WWW wwwTexture = new WWW (URL);
    yield return wwwTexture;
    // meaning no errors
    if (wwwTexture.error == null) {
      ourMat.mainTexture = wwwTexture.textureNonReadable;

    }
  }

  /// <summary>
  /// Click handler. It flips On, then finds or creates this TV's record, keyed by name and parent
  /// path. Turning on restores the saved channel and URL, with Ship and the great hall loading
  /// image as fallbacks. Turning off clears both and blacks the screen. The record then receives
  /// the resulting values.
  /// </summary>
  public void OnSurrealClick (GameObject goSelected = null)
  {
    if (matty == null) {
      matty = transform.FindChild ("TelevisionScreen").GetComponent<Renderer> ().material;
    }
    bool bFoundLightData = false;
    if (HotelServices.myVisitingRoom != null) {
      thisRoom = HotelServices.myVisitingRoom;
    } else {
      thisRoom = HotelServices.myRoom;
    }

    HotelServices.Television myTV = null;
    if (On == true) {
      CheckOffers ();
    }
    On = !On;

    if (thisRoom != null) {
      if (thisRoom.RoomDetail.tvs == null) {
        thisRoom.RoomDetail.tvs = new List<HotelServices.Television> ();
      }

      foreach (HotelServices.Television l in thisRoom.RoomDetail.tvs) {
        if (l != null) {
          string sName1 = l.tv.name;
          string sName2 = transform.name;
          string sParentPath1 = l.tv.parentpath == null ? string.Empty : l.tv.parentpath;
          string sParentPath2 = transform.parent == null ? string.Empty : GetPath (transform.parent);
          if (sName1 == sName2 && sParentPath1 == sParentPath2) {
            l.On = On;
            l.tv.posX = transform.position.x;
            l.tv.posY = transform.position.y;
            l.tv.posZ = transform.position.z;
            l.tv.angleX = transform.rotation.eulerAngles.x;
            l.tv.angleY = transform.rotation.eulerAngles.y;
            l.tv.angleZ = transform.rotation.eulerAngles.z;

            if (l.On) {
              // An empty or null stored channel comes back as Ship; for example, a record saved
              // while off holds an empty channel.
              Channel = l.Channel != string.Empty && l.Channel != null ? l.Channel : "Ship";
              URL = l.URL != string.Empty && l.URL != null ? l.URL : string.Empty;
              if (URL == string.Empty) {
                URL = AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages ["load_greathall"];
              }

              StartCoroutine (SetTVImage (matty, URL));
              matty.color = NiceGrey;

            } else {
              Channel = string.Empty;
              URL = string.Empty;
              matty.mainTexture = null;
              matty.color = Color.black;
              l.Channel = Channel;
              l.URL = URL;
            }
            l.Channel = Channel;
            l.IsVideo = IsVideo;
            l.URL = URL;
            myTV = l;
            bFoundLightData = true;
          }
        }
      }

      if (!bFoundLightData) {
        HotelServices.Television blah = new HotelServices.Television ();
        blah.tv = new HotelServices.Furniture ();
        // A new record is created in the on state.
        blah.On = true;
        blah.tv.name = transform.name;
        blah.tv.parentpath = transform.parent == null ? string.Empty : GetPath (transform.parent);
        blah.tv.posX = transform.position.x;
        blah.tv.posY = transform.position.y;
        blah.tv.posZ = transform.position.z;
        blah.tv.angleX = transform.rotation.eulerAngles.x;
        blah.tv.angleY = transform.rotation.eulerAngles.y;
        blah.tv.angleZ = transform.rotation.eulerAngles.z;

        if (blah.On) {
          Channel = blah.Channel != string.Empty && blah.Channel != null ? blah.Channel : string.Empty;
          URL = blah.URL != string.Empty && blah.URL != null ? blah.URL : string.Empty;
          if (URL == string.Empty) {
            URL = AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages ["load_greathall"];
          }


          StartCoroutine (SetTVImage (matty, URL));
          matty.color = NiceGrey;

        } else {
          Channel = string.Empty;
          URL = string.Empty;
          matty.mainTexture = null;
          matty.color = Color.black;

          blah.Channel = Channel;
          blah.URL = URL;
        }

        blah.Channel = Channel;
        blah.IsVideo = IsVideo;
        blah.URL = URL;
        myTV = blah;


        thisRoom.RoomDetail.tvs.Add (myTV);
      }



      // start selection process
      if (myTV.On) {
        if (goSelected != null) {

          Surreal.ShowListbox (SelectedChannel, "Select Channel", "Select Channel to Watch", Hotspot.SurrealPlayerName, null, Channels.ToArray (), false, SurrealListbox.ListBoxInit.First);
        }
      }

      // whether we figure it as a remote (goTarget!=null) or just for the background load (we're updating interior by all rooms and households)
      if (goSelected != null) {
        StartCoroutine (HotelServices.UpdateRoomDetails (thisRoom));
      }
    }
  }


}

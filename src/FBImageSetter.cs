/*
 * Loads a profile picture for FBImageID onto the second material of a sibling object whose name
 * contains "photo". Start finds that material, and Update starts the load once FBImageID and the
 * photo object are both set. UpdateFBPicture reuses a texture from the shared
 * UserDoorSigns.FriendDoorImages cache when one exists. Otherwise it asks FB.API for the picture's
 * URL as JSON, and the callback downloads that URL and caches the texture under the ID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Facebook;
using Leap;

public class FBImageSetter : MonoBehaviour {

	public bool bOccupied;

	public GameObject goPhoto;
	public Material mPhotoMaterial;
	private void Start () {

		// Walks the parent's children, including this object, and stops at the first whose name
		// contains "photo"; mPhotoMaterial stays unset when that renderer has only one material.
		foreach (Transform child in transform.parent.transform) {
			if(child.name.Contains("photo")){
                goPhoto = child.gameObject;
				if(goPhoto.GetComponent<Renderer>().materials.Length > 1)
				    mPhotoMaterial = goPhoto.GetComponent<Renderer>().materials[1];
				break;
			}
		}

		GetComponent<TextMesh>().text = "";
	}

	public string FBImageID = "";
    public bool bImageSet = false;
    private void Update()
    {
        // bImageSet is set before the coroutine starts, so Update never starts a second load, even
        // if the first fetch fails.
        if (bImageSet == false && FBImageID != "" && goPhoto != null)
        {
            bImageSet = true;
            StartCoroutine(UpdateFBPicture());
        }
    }
	IEnumerator ActualySetRedirectedPicture(string URL)
    {
		WWW wwwurl = new WWW(URL);
		yield return wwwurl;
		if (wwwurl.error == null && wwwurl.texture != null)
		{
			mPhotoMaterial.mainTexture = wwwurl.texture;
			// Caching under the ID lets other setters showing the same ID skip the network
			// request.
			UserDoorSigns.FriendDoorImages[FBImageID] = mPhotoMaterial.mainTexture;
		}

		yield break;
	}

    void SetPictureWhenYouGetit(FBResult fbData)
    {
        // Expects a JSON object whose "data" entry holds a "url" string; empty responses and
        // responses without "data" are ignored.
        if (fbData != null && fbData.Text != null && fbData.Text != "")
        {
            JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(fbData.Text);
            Dictionary<string, object> dict =  reader.Deserialize<Dictionary<string, object>>();

            if (dict != null && dict.ContainsKey("data"))
            {
                Dictionary<string, object> jdata =  dict["data"] as Dictionary<string, object>;

                string URL = (string)jdata["url"];

				StartCoroutine(ActualySetRedirectedPicture(URL));
            }
        }   
    }
    /// <summary>
    /// GetPictureURL("123", 64, 64) gives "/123/picture?g&amp;width=64&amp;height=64"; with no
    /// options it returns just "/123/picture".
    /// </summary>
    public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
    {
        string url = string.Format("/{0}/picture", facebookID);
        string q = width != null ? "&width=" + width.ToString() : "";
        q += height != null ? "&height=" + height.ToString() : "";
        q += type != null ? "&type=" + type : "";
        if (q != "")
            url += "?g" + q;
		Debug.LogWarning ("attempt photo URL on TV at " + System.DateTime.Now);
        return url;
    }

	public IEnumerator UpdateFBPicture()
	{
        string sURL = "";

		if(FBImageID != "")
		{

			if (! UserDoorSigns.FriendDoorImages.ContainsKey(FBImageID) )
            {
                Dictionary<string, string> tstDic = new Dictionary<string,string>();

                // redirect=false asks for JSON describing the picture instead of the image itself,
                // which SetPictureWhenYouGetit parses.
                FB.API(GetPictureURL(FBImageID, 64, 64) + "&redirect=false", Facebook.HttpMethod.GET, SetPictureWhenYouGetit, tstDic);
            }
            else
            {
                mPhotoMaterial.mainTexture = UserDoorSigns.FriendDoorImages[FBImageID];
            }
		}
		else
			yield return new WaitForSeconds(1.0f);
	}

	/// <summary>
	/// Assigns the texture directly without adding it to the shared cache.
	/// </summary>
	public void SetPictureLocally(Texture tex)
	{
		mPhotoMaterial.mainTexture = tex;
	}
	public Texture GetPicture()
	{
		return mPhotoMaterial.mainTexture;
	}
}

using UnityEngine;
using System.IO;

public class FaceCamMgr : MonoBehaviour
{

	int iHeadShotWidth = 64;
	int iHeadShotHeight = 64;

	public float CamDistanceModifier = 0.37f;
	public Vector3 FaceCamPositionModifier = new Vector3(0, 0.12f, 0);
	public Vector3 FaceCamLookAtModifier = new Vector3(0, 0.05f, 0);


    void Start()
    {
		// Disable this camera so it doesn't show up in the scene
		GetComponent<Camera>().enabled = false;
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Returns null if no avatar or head bone is found, or if any step throws, since the catch
	/// discards errors.
	/// </summary>
	public Texture2D Headshot(GameObject goAvatar) {

		Texture2D faceTexture = null;
		RenderTexture rt = null;


        SurrealNavAgent sunaviAvatar = null;

        try {
            if (goAvatar != null)
            {
                sunaviAvatar = goAvatar.GetComponent<SurrealNavAgent>();
            }

            if ((sunaviAvatar == null) && (Surreal.goAvatarHolder != null))
            {
                // Falls back to a same-named child of the avatar holder; a null goAvatar throws
                // here and yields null.
                Transform childTransform = Surreal.goAvatarHolder.transform.Find(goAvatar.name);
                if (childTransform != null)
                {
                    GameObject sunaviGO = childTransform.gameObject;
                    if (sunaviGO != null)
                        sunaviAvatar = sunaviGO.GetComponent<SurrealNavAgent>();
                }
            }


            Vector3 headPosition = Vector3.zero;
            if (goAvatar != null && sunaviAvatar != null)
            {
                Transform headTransform = sunaviAvatar.animator.GetBoneTransform(HumanBodyBones.Head);
                if (headTransform != null)
                {
                    headPosition = headTransform.position + (headTransform.forward * CamDistanceModifier);

                    // Fuse avatars keep the camera in front of the head; others are placed from
                    // below the head, raised by the offset.
                    if (!sunaviAvatar.bIsFuse)
                    {
                        if (headTransform.gameObject.GetComponent<Renderer>() != null)
                            headPosition = headTransform.gameObject.GetComponent<Renderer>().bounds.center - (headTransform.up * CamDistanceModifier) + FaceCamPositionModifier;
                        else
                            headPosition = headTransform.position - (headTransform.up * CamDistanceModifier) + FaceCamPositionModifier;
                    }

                    transform.position = headPosition;
                    transform.LookAt(headTransform.position + FaceCamLookAtModifier);

                    // Make the camera visible for our code
                    GetComponent<Camera>().enabled = true;
                    faceTexture = new Texture2D(iHeadShotWidth, iHeadShotHeight, TextureFormat.RGB24, false);
                    rt = new RenderTexture(iHeadShotWidth, iHeadShotHeight, 24);
                    // link the rendertexture to the camera
                    GetComponent<Camera>().targetTexture = rt;
                    // Render the camera's view.
                    GetComponent<Camera>().Render();
                    // Set the current render texture to the one we want to copy from (this is equal to the one defined on the camera).
                    RenderTexture.active = rt;
                    // Build the rect, since we want to get the whole rendertexture, it's a simple operation.
                    Rect videorect = new Rect((rt.width - iHeadShotWidth) / 2, (rt.height - iHeadShotHeight) / 2, iHeadShotWidth, iHeadShotHeight);
                    // Read the pixels.
                    faceTexture.ReadPixels(videorect, 0, 0);
                    // Post pixels editing modifications, if any are required.
                    faceTexture.Apply();
                    // Encode the result into PNG, another readon for adding MonoBehaviour here, you could move the functionnality to a coroutine in case of high number of
                    // textures and low performances

                    byte[] png = faceTexture.EncodeToPNG();
                    // Each call overwrites the same face.png under the data path.
                    string strPngFile = Application.dataPath + "/face.png";

                    // Write it into a file to disk in the Asset folder
                    System.IO.File.WriteAllBytes(strPngFile, png);

                    // Reset camera target texture
                    GetComponent<Camera>().targetTexture = null;
                    // Reset render texture
                    RenderTexture.active = null;
                    // The render texture is released each call; the returned texture belongs to
                    // the caller.
                    DestroyImmediate(rt);

                    // Disable camera once finished taking headshot
                    GetComponent<Camera>().enabled = false;
                }
            }
        } catch {
			if (rt != null)
			{
				Camera cam = GetComponent<Camera>();
				if (cam.targetTexture == rt)
					cam.targetTexture = null;
				if (RenderTexture.active == rt)
					RenderTexture.active = null;
				DestroyImmediate(rt);
				cam.enabled = false;
			}
			if (faceTexture != null)
			{
				DestroyImmediate(faceTexture);
				faceTexture = null;
			}
		}	

		return faceTexture;
	}
}

/*
 * Draws one atlas texture in OnGUI, rotated by angle degrees around its own centre. The
 * transform's local x and y give that centre in GUI pixels, and size gives the extent.
 */
using UnityEngine;

public class RotateGuiTexture : MonoBehaviour 
{
    public Vector2 size     = new Vector2(128.0f, 128.0f);
    private Vector2 pos     = new Vector2(0.0f, 0.0f);
    public float angle      = 0.0f;
    private Rect rect;
    private Vector2 pivot;

    private Texture2D texture;

    void Awake()
    {
        texture = (Texture2D)AssetBundleLoader.Load("bundle0/ui/Billiard/Textures/billiard_gui");
    }

    void Start()
    {
        UpdateSettings();
    }

    void UpdateSettings()
    {
        pos = new Vector2(transform.localPosition.x, transform.localPosition.y);
    	rect = new Rect(pos.x - size.x / 2, pos.y - size.y / 2, size.x, size.y);
    	pivot = new Vector2(rect.xMin + rect.width * 0.5f, rect.yMin + rect.height * 0.5f);
    }

    void OnGUI()
    {
        // In the editor the rect is recomputed on every GUI call, so moving the object or changing
        // size shows at once; in a build it is fixed at Start.
        if (Application.isEditor)
        {
            UpdateSettings();
        }

        // Restoring the matrix keeps the rotation from affecting GUI drawn afterwards.
        Matrix4x4 matrixBackup = GUI.matrix;
        GUIUtility.RotateAroundPivot(angle, pivot);
        GUI.DrawTexture(rect, texture);
        GUI.matrix = matrixBackup;
    }
}

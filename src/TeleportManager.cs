/*
 * Runs in edit mode too. In the Windows or macOS editor it copies an assigned clip's name into
 * TargetAnimationState and then clears the clip field.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TeleportManager : MonoBehaviour {

    public Transform TargetLocation;
    public AnimationClip aniClip;
    public string TargetAnimationState;




    void Start() {
    }

    void Update() {

        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {

            if (aniClip != null) {
                TargetAnimationState = aniClip.name;
                aniClip = null;
            }
        }

    }

}

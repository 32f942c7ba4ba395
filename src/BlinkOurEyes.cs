/*
 * Makes an avatar blink through blend shapes. Start takes the SkinnedMeshRenderer, falling back to
 * one on the child "Body". It records the indices of blend shapes whose names contain "blink_left"
 * and "blink_right", then starts Blinker. Blinker waits 5 seconds first, then 3–5 random seconds
 * between blinks. Update also dismisses the Oculus health-and-safety warning whenever it shows.
 */
using UnityEngine;
using System.Collections;

public class BlinkOurEyes : MonoBehaviour
{
    public SkinnedMeshRenderer smrBlendParent;
    /// <summary>
    /// -1 means not found. Blinker blinks only when both eyes have an index.
    /// </summary>
    private int iLeftEyeBlendShape = -1;
    private int iRightEyeBlendShape = -1;
    // Use this for initialization

    private float ftimeBetweenBlinks = 3f;
    private float fLengthOfBlink = 0.02f;
    private float fStartOfBlink;
    private float fStartTime;

    void Start()
    {
        if (smrBlendParent == null)
        {
            Transform trBody = this.transform.Find("Body");
            if (trBody != null)
            {
                smrBlendParent = trBody.gameObject.GetComponent<SkinnedMeshRenderer>();
            }
        }
        // If several shape names match, the last matching index wins.
        for (int iVal = 0; iVal < smrBlendParent.sharedMesh.blendShapeCount; iVal++)
        {
            string sName = smrBlendParent.sharedMesh.GetBlendShapeName(iVal);
            if (sName.ToLower().Contains("blink_left"))
            {
                iLeftEyeBlendShape = iVal;
            }
            else if (sName.ToLower().Contains("blink_right"))
            {
                iRightEyeBlendShape = iVal;
            }
        }
        fStartTime = Time.time;
        StartCoroutine(Blinker());
    }

    IEnumerator Blinker()
    {
        // Seeds Unity's shared random generator from the clock ticks cast to int.
        UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
        float fWaitToBlink = 5f;
        while (true)
        {
            yield return new WaitForSeconds(fWaitToBlink);
            fWaitToBlink = UnityEngine.Random.Range(3f, 5f);
            if ((iLeftEyeBlendShape >= 0) && (iRightEyeBlendShape >= 0))
            {
                float fPercentageBlink = 0;
                // Each blink takes 5 frames closing (20, 40, 60, 80, 100) and 5 frames opening
                // back to 0.
                while (fPercentageBlink < 100f)
                {
                    fPercentageBlink += 20f;
                    smrBlendParent.SetBlendShapeWeight(iLeftEyeBlendShape, fPercentageBlink);
                    smrBlendParent.SetBlendShapeWeight(iRightEyeBlendShape, fPercentageBlink);
                    yield return new WaitForEndOfFrame();
                }
                while (fPercentageBlink > 0f)
                {
                    fPercentageBlink -= 20f;
                    smrBlendParent.SetBlendShapeWeight(iLeftEyeBlendShape, fPercentageBlink);
                    smrBlendParent.SetBlendShapeWeight(iRightEyeBlendShape, fPercentageBlink);
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    void Update()
    {
        if (OVRManager.isHSWDisplayed)
        {
            // Dismiss the health and safety warning
            OVRManager.DismissHSWDisplay();
            return;
        }
    }
}

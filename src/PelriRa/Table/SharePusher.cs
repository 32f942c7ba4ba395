/*
 * Grows or shrinks the child ShareItem between scale 0 and 1 over a given time, and when the
 * animation finishes it shows or hides the GameObject of the assigned MoviePlayer to match. Enable
 * runs the animation as a coroutine. Start applies the initial scale of 0, so the item begins
 * invisible.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace PelriRa.Table
{
    public class SharePusher : MonoBehaviour
    {
        public MoviePlayer mp;
        // Inner share item object.
        ShareItem vShareItem;
        // Interface animation vars.
        float vAnimatedScale;
        // Running scale animation, if any.
        Coroutine vScaleAnim;


        public void Awake()
        {
            vShareItem = gameObject.GetComponentInChildren<ShareItem>();
        }

        public void Start()
        {
            // Update the share item.
            UpdateItem();
        }

        public void Enable(bool pEnable, float pMilliseconds)
        {
            // Stopping any running animation first keeps two coroutines from writing the scale at
            // once; the new one starts from the current scale.
            if (vScaleAnim != null) StopCoroutine(vScaleAnim);
            vScaleAnim = StartCoroutine(DoScaleAnim(pEnable ? +1 : -1, pMilliseconds));
        }


        IEnumerator DoScaleAnim(int pDirection, float pMilliseconds)
        {
            Stopwatch timer = Stopwatch.StartNew();
            float startScale = vAnimatedScale;
            Debug.LogWarning("trying to update movie plane at " + System.DateTime.Now);
            while (true)
            {
                float prog = Mathf.Min(1, timer.ElapsedMilliseconds / pMilliseconds);
                // This is a quadratic ease-in: with 500 ms, at 250 ms prog is 0.5 and the weight
                // is 0.25, so growing from 0 gives a scale of 0.25.
                vAnimatedScale = Mathf.Lerp(startScale, (pDirection > 0) ? (1) : (0), Mathf.Pow(prog, 2));
                UpdateItem();

                if (prog >= 1) {
                  
                    if (mp != null) {
                        Debug.LogWarning("Updating Movie Plane, movie is " + mp.source.name +"  at " +System.DateTime.Now);
                        mp.gameObject.SetActive((vAnimatedScale <= 0) ? false : true);
                    }
                    break;
                }
                yield return null;
            }
        }

        void UpdateItem()
        {
            vShareItem.transform.localScale = Vector3.one * vAnimatedScale;

        }


    }
}

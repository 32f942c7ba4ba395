/*
 * Lays out the ShopItem children as a looping carousel around vCurrItemI and swaps the texture on
 * VirtualPhone to match. ScrollOnce and Enable start coroutines that write vAnimatedScroll and
 * vAnimatedScale. Each of their frames ends in UpdateItems, which sets every item's x position,
 * size and visibility. When a scroll finishes, the index moves one step with wraparound. In scenes
 * whose name contains "selection", all items stay hidden and the phone texture is left alone.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using System;
using System.Collections.Generic;

namespace PelriRa.Table
{
    public class ShopScroller : MonoBehaviour
    {
        public Transform VirtualPhone;
        public Transform twitterBirdChirp;

        public Transform[] twitterBirdParts;
        public Transform twitterIcon;

        public Texture2D[] PhoneTextures;
        public Texture2D[] PhoneFacebookTextures;
        public Texture2D[] PhoneContactTextures;
        public Texture2D[] PhoneTwitterTextures;

        ShopItem[] vShopItems;
        public int vCurrItemI;

        // Interface animation vars.
        float vAnimatedScroll;
        float vAnimatedScale;
        // Running scale animation, if any.
        Coroutine vScaleAnim;

        public float TransitionMilliseconds = 500;
        public float TransitionWidth = 0.5f;

        int iCurrentFacebookTexture;
        int iCurrentTwitterTexture;
        int iCurrentContactTexture;

        static Dictionary<string,int> ns; 

        bool vBirdShown;

        public void Awake()
        {
            // Collect shop items.
            vShopItems = gameObject.GetComponentsInChildren<ShopItem>();

            // Only items that are active at this point are collected, and their array order fixes
            // each item's index. Every item is placed at the same depth of 0.2.
            foreach (ShopItem vItem in vShopItems)
            {
                Vector3 vPos = vItem.transform.localPosition;
                vPos.z = 0.2f;
                vItem.transform.localPosition = vPos;
            }
        }

        public void Start()
        {
            // Set selection markers.
            vCurrItemI = 0;

            // Update all shop items.
            UpdateItems();
        }


        public void Enable(bool pEnable, float pMilliseconds)
        {
            if (vScaleAnim != null) StopCoroutine(vScaleAnim);
            vScaleAnim = StartCoroutine(DoScaleAnim(pEnable ? +1 : -1, pMilliseconds));
        }

        public void ScrollOnce(int pDirection)
        {
            StartCoroutine(DoScrollCycle(pDirection));
        }

        IEnumerator DoScaleAnim(int pDirection, float pMilliseconds)
        {
            Stopwatch timer = Stopwatch.StartNew();
            float startScale = vAnimatedScale;

            while (true)
            {
                float prog = Mathf.Min(1, timer.ElapsedMilliseconds / pMilliseconds);
                vAnimatedScale = Mathf.Lerp(startScale, (pDirection > 0) ? (1) : (0), Mathf.Pow(prog, 2));
                UpdateItems();

                if (prog >= 1)
                    break;

                yield return null;
            }
        }

        /// <summary>
        /// Each section keeps its own counter and loops through its texture array: with three
        /// facebook textures, successive calls show 0, 1, 2, 0. A section's array must be
        /// non-empty, since its index is taken modulo its length. Any other name changes nothing.
        /// </summary>
        public void PhoneBackgroundSetter(string sectionname) {
            switch (sectionname) {
                case "facebook":
                VirtualPhone.gameObject.GetComponent<Renderer>().material.mainTexture = PhoneFacebookTextures[iCurrentFacebookTexture++ % PhoneFacebookTextures.Length];
                    break;
                case "contacts":
                VirtualPhone.gameObject.GetComponent<Renderer>().material.mainTexture = PhoneContactTextures[iCurrentContactTexture++ % PhoneContactTextures.Length];
                    break;
                case "twitter":
                VirtualPhone.gameObject.GetComponent<Renderer>().material.mainTexture = PhoneTwitterTextures[iCurrentTwitterTexture++ % PhoneTwitterTextures.Length];
                    break;
            }
        }

        IEnumerator DoScrollCycle(int pDirection)
        {
            Stopwatch timer = Stopwatch.StartNew();

            int maxI = vShopItems.Length - 1;


            while (true)
            {
                float prog = Mathf.Min(1, timer.ElapsedMilliseconds / TransitionMilliseconds);
                // This is an ease-out: with 500 ms, at 250 ms prog is 0.5 and the scroll is 0.75,
                // so items move fast at first and then settle. The sign follows the direction.
                vAnimatedScroll = 1 - (float)Math.Pow((1 - prog), 2);
                vAnimatedScroll *= pDirection;

                UpdateItems();
	
                if (prog >= 1)
                {
                    // With three items, +1 from 2 gives 0, and -1 from 0 gives 2. Resetting the
                    // scroll to 0 together with the step leaves the layout unchanged, because the
                    // new index equals the old index plus a full scroll.
                    if (pDirection > 0)
                        if (++vCurrItemI > maxI)
                            vCurrItemI = 0;

                    if (pDirection < 0)
                        if (--vCurrItemI < 0)
                            vCurrItemI = maxI;

                    vAnimatedScroll = 0;
                    break;
                }
                yield return null;
            }

            if (!Application.loadedLevelName.ToLower().Contains("selection")) {
                // PhoneTextures is indexed by item position, so it needs at least as many entries
                // as there are shop items.
                VirtualPhone.gameObject.GetComponent<Renderer>().material.mainTexture = PhoneTextures[vCurrItemI];
            }
        }

        void UpdateItems()
        {
            // Get item count.
            int vItemCount = vShopItems.Length;

            // Go through each item.
            for (int vI = 0; vI < vItemCount; vI++)
            {
                // Next object to deal with.
                int iNI = vItemCount - vI - 1;
                ShopItem vItem = vShopItems[iNI];

                // Calculate position offset.
                float vOffsetX = (vCurrItemI + vI + vAnimatedScroll) % vItemCount;
                // This puts the current item at offset 0 and its neighbours at -1 and +1. With
                // three items, index 0 and no scroll: item 0 gives 2 then 0, item 1 gives 1 then
                // -1, and item 2 gives 0 then -2, which wraps to 1. A scroll of +0.5 moves item 0
                // to 0.5 and item 1 to -0.5, so the next item slides in from the left.
                vOffsetX = vOffsetX - vItemCount + 1;	// Make inner wrap.

                // C# % keeps the sign of a negative scroll, and this step folds any offset beyond
                // ±1 back by one full ring.
                if (Math.Abs(vOffsetX) > 1)
                    vOffsetX -= vItemCount * Math.Sign(vOffsetX);

                // Decide if item should be visible.
                bool vVisible = (Math.Abs(vOffsetX) < 1) && (vAnimatedScale > 0) && (!Application.loadedLevelName.ToLower().Contains("selection"));

                // Only offsets strictly inside ±1 are shown, so at rest only the current item is
                // active, and inactive items receive no collision callbacks.
                vItem.gameObject.SetActive(vVisible);

                // The bird is shown only while the twitter icon item is visible.
                if (twitterIcon == vItem.transform && !Application.loadedLevelName.ToLower().Contains("selection") && twitterBirdParts != null && twitterBirdChirp != null && twitterIcon != null)
                {
                    // Twitter bird decide if currenly active twitter icon;
                    bool vIsActiveItemMessageCase = vVisible;


                    foreach (Transform referencePart in twitterBirdParts)
                    {
                        if(referencePart.GetComponent<Renderer>() != null)
                            referencePart.GetComponent<Renderer>().enabled = vIsActiveItemMessageCase;
                    }

                    // The chirp plays only when the bird goes from hidden to shown, judged by
                    // vBirdShown from the previous pass, and it is paused while the bird is
                    // hidden.
                    if (vIsActiveItemMessageCase)
                    {
                        if (!vBirdShown)
                            twitterBirdChirp.GetComponent<AudioSource>().Play();
                    }
                    else
                    {
                        twitterBirdChirp.GetComponent<AudioSource>().Pause();
                    }
                    vBirdShown = vIsActiveItemMessageCase;
                }

                // Do layout if visible.
                if (!vItem.gameObject.activeSelf)
                    continue;


                // Position layout.
                Vector3 vPosition = vItem.transform.localPosition;
                // For example, an offset of 0.5 with TransitionWidth 0.5 puts the item at x 0.25
                // and gives it half of vAnimatedScale.
                vPosition.x = vOffsetX * TransitionWidth;
                vItem.transform.localPosition = vPosition;

                // Scale layout.
                float vMaxScale = 1 - Math.Abs(vOffsetX);
                vItem.transform.localScale = Vector3.one * vAnimatedScale * vMaxScale;
            }
        }
    }

}

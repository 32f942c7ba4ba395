/*
 * Runs a hover-to-select button for Leap hands. GetDistanceToHand reports the nearest allowed
 * palm, and SetAsClosestButton turns that distance into a target progress; FixedUpdate eases the
 * shown progress toward it, and Update draws it as a ring arc, fires OnSelect when it reaches 1,
 * and sets colours, scale and child textures. StartFadeAnim runs a timed show or hide, and hover
 * handling pauses while it runs. A pointer click selects directly.
 */
using System;
using Leap;
using PelriRa.Bones;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Material = UnityEngine.Material;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace PelriRa.Buttons
{
    public abstract class BaseButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// World distances from button to palm: progress is 0 at HighlightRadius and 1 at
        /// SelectRadius.
        /// </summary>
        public float SelectRadius = 0.1f;
        public float HighlightRadius = 0.3f;
        /// <summary>
        /// The ring sits this far along the button's local z axis.
        /// </summary>
        public float DepthOffset = -0.05f;
        private const float TwoPi = 2 * (float)Math.PI;
        public float RingInnerRadius = 0.1f;
        public float RingOuterRadius = 0.11f;
        public float HighlightScaleFactor = 0.333f;
        /// <summary>
        /// After a selection, target progress must drop below this level before the button can
        /// select again.
        /// </summary>
        public float SelectionReleaseLevel = 0.8f;
        public float HighlightAnimationSpeed = 0.1f;
        public bool HidePreventedMode = true;
        private Material RegularMaterial;

        public delegate void SelectionHandler(BaseButton pButton);

        public event SelectionHandler OnSelect;

        public bool PreventScaling { get; set; }

        // UI Materials
        public Texture2D BaseTexture;
        public Texture2D Base2Texture;
        public Texture2D BaseSelectedTexture;
        public Texture2D Base2SelectedTexture;
        /// <summary>
        /// Transform of the head-mounted controller, used to carry palm positions into world space.
        /// </summary>
        private Transform vHandControlTx;
        private static readonly Color Blue = new Color(0.4f,0.8f,1f);

        public bool IsCurrentSelection;
        public bool InConfirmMode;
        public bool ButtonEnabled { get; set; }

        // Ring
        private GameObject vRingObj;
        private Material vRingMat;
        private Mesh vRingMesh;

        // Animation Fields.
        public bool vSelected;
        /// <summary>
        /// Set on enable, so a hand already over a newly shown button cannot select it until it
        /// backs off below SelectionReleaseLevel.
        /// </summary>
        private bool vPrevented;
        /// <summary>
        /// Target and displayed hover progress, both from 0 to 1.
        /// </summary>
        private float vTargetProgress;
        private float vAnimProgress;

        private Controller vLeapControl;

        private bool bInitialized;

        /// <summary>
        /// While this timer runs, the button counts as animating.
        /// </summary>
        private Stopwatch vFadeAnimTimer;
        private float vFadeAnimMilliseconds;
        private bool vIsFadeInAnim;
        private Vector3 vFadeAnimScale;

        public void Awake()
        {
            var headMountedController = GameObject.Find("HeadMountedHandController");
            if (headMountedController != null)
            {
                vHandControlTx = headMountedController.transform;
            }
            vLeapControl = new Controller();
            ButtonEnabled = true;
            // Setup ring.
            vRingObj = new GameObject("Ring");
            vRingObj.transform.SetParent(gameObject.transform, false);
            vRingObj.transform.localPosition = new Vector3(0, 0, DepthOffset);
            // Turns the XZ-plane ring mesh into the button's XY plane, facing along its z axis.
            vRingObj.transform.localRotation = Quaternion.FromToRotation(Vector3.down, Vector3.forward);

            MeshRenderer ringRenderer = vRingObj.AddComponent<MeshRenderer>();
            ringRenderer.material.shader = Shader.Find("Transparent/Diffuse");
            vRingMat = ringRenderer.material;
            MeshFilter ringFilter = vRingObj.AddComponent<MeshFilter>();
            vRingMesh = ringFilter.mesh;
            vFadeAnimTimer = new Stopwatch();
            // Update does nothing until Awake has built the ring.
            bInitialized = true;
        }

        public void RudeAwake()
        {
        }

        public void Update()
        {
            if (!bInitialized)
            {
                return;
            }

            // Hover progress is ignored during a fade or while disabled; colours and the fade
            // still update.
            if (!IsAnimating() && ButtonEnabled)
            {
                UpdateWithAnimProgress();
            }
            UpdateColorsAndScale();
            UpdateFadeAnim();
        }

        public void FixedUpdate()
        {
            if (IsAnimating())
            {
                return;
            }
            // Progress rises at once but falls gradually: with HighlightAnimationSpeed 0.1, a drop
            // from 1 toward 0 goes 0.9, 0.81, 0.729 over successive fixed steps.
            if (vTargetProgress > vAnimProgress)
            {
                vAnimProgress = vTargetProgress;
            }
            else
            {
                vAnimProgress = Mathf.Lerp(vAnimProgress, vTargetProgress, HighlightAnimationSpeed);
            }
        }

        public void OnEnable()
        {
            vSelected = false;
            vPrevented = true;
            vAnimProgress = 0;
            vTargetProgress = 0;
            UpdateColorsAndScale();
        }
        
        /// <summary>
        /// Returns float.MaxValue when the button is inactive or disabled, the device is not
        /// connected, or no allowed hand is seen; otherwise it returns the smallest world distance
        /// from the button's origin to a palm.
        /// </summary>
        public float GetDistanceToHand()
        {
            if (!gameObject.activeSelf || !ButtonEnabled)
            {
                return float.MaxValue;
            }
            if (!vLeapControl.IsConnected)
            {
                return float.MaxValue;
            }
            var frame = vLeapControl.Frame(0);
            var buttonPosition = gameObject.transform.TransformPoint(Vector3.zero);
            float shortestDistance = float.MaxValue;
            foreach (var leapHand in frame.Hands)
            {
                if (!HandUtil.AllowHand(leapHand, false))
                {
                    continue;
                }
                var position = leapHand.PalmPosition.ToUnityScaled(false);
                var handPosition = vHandControlTx.TransformPoint(position);
                float distance = (handPosition - buttonPosition).magnitude;
                shortestDistance = Mathf.Min(shortestDistance, distance);
            }
            return shortestDistance;
        }

        public void SetAsClosestButton(bool pClosest)
        {
            if (IsAnimating() || !ButtonEnabled)
            {
                return;
            }
            if (pClosest)
            {
                // With HighlightRadius 0.3 and SelectRadius 0.1, a palm 0.2 away gives 0.5; 0.3 or
                // more gives 0, and 0.1 or less gives 1.
                vTargetProgress = Mathf.InverseLerp(HighlightRadius, SelectRadius, GetDistanceToHand());
            }
            else
            {
                vTargetProgress = 0;
            }
        }

        /// <summary>
        /// A fade-in activates the object and scales from full size, and a fade-out starts from the
        /// current scale; the first step is applied at once.
        /// </summary>
        public void StartFadeAnim(bool pIsFadeIn, float pMilliseconds)
        {
            vIsFadeInAnim = pIsFadeIn;
            vFadeAnimMilliseconds = pMilliseconds;
            if (pIsFadeIn)
            {
                gameObject.SetActive(true);
                vFadeAnimScale = Vector3.one;
            }
            else
            {
                vFadeAnimScale = gameObject.transform.localScale;
            }
            vFadeAnimTimer.Reset();
            vFadeAnimTimer.Start();
            UpdateFadeAnim();
        }

        private void UpdateWithAnimProgress()
        {
            // Progress spin animation.
            MeshUtil.BuildRingMesh(vRingMesh, RingInnerRadius, RingOuterRadius, 0, vAnimProgress * TwoPi, 36);

            // Selection fires once per approach: vSelected blocks repeats, and vPrevented blocks a
            // hand that was present when the button appeared.
            if (vAnimProgress >= 1 && !vSelected && !vPrevented)
            {
                vSelected = true;
                HandleSelect();
            }
            // Falling below the release level re-arms the button for the next approach.
            if (vTargetProgress < SelectionReleaseLevel)
            {
                vSelected = false;
                vPrevented = false;
            }
        }

        private void UpdateColorsAndScale()
        {
            // Colors.
            if (vPrevented == true)
            {
                // A prevented button shows a red ring, and only when HidePreventedMode is off.
                if (vRingMat != null)
                {
                    vRingMat.color = Color.red;
                }
                if (vRingObj != null)
                {
                    vRingObj.GetComponent<Renderer>().enabled = !HidePreventedMode;
                }
            }
            else
            {
                // Blue while hovering and green once selected, faded in with progress and dimmed
                // when disabled.
                Color colour = vSelected ? Color.green : Blue;
                colour.a = GetBaseAlpha() * vAnimProgress;
                vRingMat.color = colour;
                vRingObj.GetComponent<Renderer>().enabled = true;
            }

            // Scale.
            if (!PreventScaling)
            {
                // Scale grows with the square of progress: progress 0.5 and factor 0.333 give
                // 1.083.
                float scale = (float)(Math.Pow(vAnimProgress, 2) * HighlightScaleFactor + 1);
                gameObject.transform.localScale = Vector3.one * scale;
            }

            Color baseColour = new Color(1, 1, 1, GetBaseAlpha());
            Color hiColour = new Color(1, 1, 0, GetBaseAlpha());
            Color targetColour = baseColour;
            
            gameObject.GetComponent<Renderer>().material.color = targetColour;

            // Children named with "1" take the first texture and those with "2" the second, using
            // the selected variants while IsCurrentSelection is set; a texture is reassigned only
            // when it differs.
            var vBaseTexture = IsCurrentSelection ? BaseSelectedTexture : BaseTexture;
            var vBase2Texture = IsCurrentSelection ? Base2SelectedTexture : Base2Texture;
            // Iterate over the children and set their material too:
            foreach (Transform child in gameObject.transform)
            {
                if (child.gameObject == vRingObj)
                {
                    continue; // Ignore ring.
                }
                if (child.name.Contains("1")) {
                    var newTexture = vBaseTexture;
                    if (child.gameObject.GetComponent<Renderer>().material.mainTexture != newTexture)
                    {
                        child.gameObject.GetComponent<Renderer>().material.mainTexture = newTexture;
                    }
                }
                if (child.name.Contains("2")) {
                    var newTexture = vBase2Texture;
                    if (child.gameObject.GetComponent<Renderer>().material.mainTexture != newTexture)
                    {
                        child.gameObject.GetComponent<Renderer>().material.mainTexture = newTexture;
                    }
                }
                
            }
        }

        private void UpdateFadeAnim()
        {
            if (!IsAnimating())
            {
                return;
            }

            // Fraction of the fade elapsed, capped at 1; fade-in uses 1-(1-f)^2 and fade-out
            // 1-f^2, so at f = 0.5 both give 0.75.
            float factor = Math.Min(1f, vFadeAnimTimer.ElapsedMilliseconds / vFadeAnimMilliseconds);
            // Different curves for in/out.
            var fadeFactor = (float)(vIsFadeInAnim ? (1 - Math.Pow(1 - factor, 2)) : (1 - Math.Pow(factor, 2)));
            Color color = vRingMat.color;
            color.a *= GetBaseAlpha() * fadeFactor; // update alpha
            vRingMat.color = color;
            // Size moves between half and all of the starting scale.
            gameObject.transform.localScale = vFadeAnimScale * (fadeFactor * 0.5f + 0.5f);
            // Stopping the timer ends the animating state, and a fade-out leaves the object
            // inactive.
            if (factor >= 1)
            {
                vFadeAnimTimer.Stop();
                gameObject.SetActive(vIsFadeInAnim);
            }
        }

        private bool IsAnimating()
        {
            if (vFadeAnimTimer == null)
            {
                return false;
            }
            return vFadeAnimTimer.IsRunning;
        }
        
        private float GetBaseAlpha()
        {
            // Disabled buttons are drawn at one third opacity.
            return ButtonEnabled ? 1 : 0.333f;
        }

        /// <summary>
        /// Subclasses can add behaviour and then call this to raise OnSelect.
        /// </summary>
        public virtual void HandleSelect()
        {
            if (OnSelect != null)
            {
                OnSelect(this);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A click selects without going through hover progress or the prevented state.
            HandleSelect();
            Debug.Log("CLICKED");
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            Debug.Log("ENTER");
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            Debug.Log("EXIT");
        }
    }
}

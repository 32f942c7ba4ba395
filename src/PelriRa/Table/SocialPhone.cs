/*
 * Scales this object uniformly between 0 and 3.924344 with an eased animation. Enable starts
 * DoScaleAnim, replacing any running animation so that a reversal starts from the current partial
 * scale. UpdateItem writes vAnimatedScale to the local scale, and because Start calls it, the
 * object begins at scale zero.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Math = System.Math;

namespace PelriRa.Table {

	public class SocialPhone : MonoBehaviour {
		
		float vAnimatedScale = 0.0f;
		// Running scale animation, if any.
		Coroutine vScaleAnim;
		public void Awake() {
		}
		
		public void Start() {
			UpdateItem();
		}
		
		public void Enable(bool pEnable,float pMilliseconds) {
			if (vScaleAnim != null) StopCoroutine(vScaleAnim);
			vScaleAnim = StartCoroutine(DoScaleAnim(pEnable ? 1 : -1,pMilliseconds));
		}
		
		
		IEnumerator DoScaleAnim(int pDirection,float pMilliseconds) {
			
			Stopwatch timer = Stopwatch.StartNew();
			float startScale = vAnimatedScale;
			
			Debug.LogWarning("trying to update phone plane at "+ DateTime.Now);
			
			for (; ; ) {
				
				float prog = Math.Min(1, timer.ElapsedMilliseconds / pMilliseconds);
				// Squaring the progress eases the motion in. For example, at half the duration a
				// grow from 0 has covered a quarter of the way, giving about 0.98.
				vAnimatedScale = Mathf.Lerp(startScale, pDirection > 0 ? 3.924344f : 0, (float)Math.Pow(prog, 2));
				UpdateItem();
				
				if (prog >= 1) {
					break;
				}
				yield return null;
			}
		}
		
		void UpdateItem() {
			transform.localScale = Vector3.one * vAnimatedScale;
		}
	}
}

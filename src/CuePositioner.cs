/*
 * Start runs as a coroutine, yielding at each frame's end until cueHolder is assigned.
 */
using UnityEngine;
using System.Collections;

public class CuePositioner : MonoBehaviour
{
	public Transform cueHolder;

	IEnumerator Start()
	{
		while (cueHolder == null)
			yield return new WaitForEndOfFrame();
	}

	void Update()
	{
	}
}

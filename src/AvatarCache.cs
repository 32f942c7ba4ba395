using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds Animators set in the inspector; nothing here fills or reads the list.
/// </summary>
public class AvatarCache : MonoBehaviour {

    public List<Animator> OurCachedAvis;
	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {
	}
}

using UnityEngine;

/// <summary>
/// Empty behaviour with no per-frame work; attaching it to a character changes nothing at runtime.
/// </summary>
public class Officer : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}

using UnityEngine;

/// <summary>
/// Empty behaviour with no per-frame work; attaching it to a character changes nothing at runtime.
/// </summary>
public class Maid : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}

using UnityEngine;

public class ShowLargeScaleCharacter : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Sets a fixed tenfold local scale once at start, replacing any scale set in the editor.
		this.transform.localScale = new Vector3(10.0f, 10.0f, 10.0f);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

/*
 * Draws one large on-screen button that logs and loads scene index 1 when clicked.
 */
using UnityEngine;


public class FirstScene : MonoBehaviour
{

    void Start()
    {
	}
	// Update is called once per frame
	void Update () {
	}

	void OnGUI() {
		if( GUI.Button(new Rect(10,10,400,300),"Load logoloader") ) {
            L.i("Looading logoloader....1");
            Application.LoadLevel(1);
            L.i("Looading logoloader....2");
        }
	}
}

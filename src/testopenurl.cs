/*
 * Deletes a saved PlayerPrefs key at start and turns key presses into links: A, B and C open
 * addresses directly, while D and F run JavaScript in the hosting web page.
 */
using UnityEngine;

public class testopenurl : MonoBehaviour {

	// Use this for initialization
	void Start () {

        PlayerPrefs.DeleteKey("sawsuzie");
	}
	
	// Update is called once per frame
	void Update () {

        if(Input.GetKeyDown(KeyCode.A))
        {
            Application.OpenURL("mailto:contact@demo-studio.example");
        }
        else if(Input.GetKeyDown(KeyCode.B))
        {
            Application.OpenURL("https://demo-studio.example");            
        }
        else if (Input.GetKeyDown(KeyCode.C))
        {
            Application.OpenURL("https://www.facebook.com/messages/000000000000000");
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            // This opens nothing now; it sets an onclick handler on the page element with id
            // newtablink, so the new tab opens when that element is clicked.
            Application.ExternalEval("var link=document.getElementById('newtablink'); link.onclick=function() { window.open('https://demo-studio.example','_blank') }");            
        }
        else if (Input.GetKeyDown(KeyCode.F))
        {
            Application.ExternalEval("var link=document.getElementById('newtablink'); link.onclick=function() { window.open('https://www.facebook.com/messages/000000000000000','_blank') }");
        }
    }
}

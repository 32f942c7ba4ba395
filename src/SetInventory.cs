/*
 * Right-clicking toggles a panel of five store checkboxes drawn by OnGUI; the panel flag and
 * checkbox states are static, so every instance shares them.
 */
using UnityEngine;

public class SetInventory : MonoBehaviour {

	static bool bShowSetInventoryUI = false;
	static bool bBristol;
	static bool bDavey;
	static bool bMermaid;
	static bool bDorsay;
	static bool bBeeKeeNee;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Mouse button 1 is the right button, and GetMouseButtonDown is true only on the frame of
		// the press, so holding it does not keep toggling.
		if (Input.GetMouseButtonDown(1))
		{
			bShowSetInventoryUI = !bShowSetInventoryUI;
		}
	}
	
	void OnGUI()
	{
		if (bShowSetInventoryUI)
		{
			bBristol = GUI.Toggle(new Rect(10, 10, 65, 30), bBristol, "Bristol");
			bDavey = GUI.Toggle(new Rect(80, 10, 65, 30), bDavey, "Davey");
			bDorsay = GUI.Toggle(new Rect(150, 10, 65, 30), bDorsay, "Dorsay");
			bMermaid = GUI.Toggle(new Rect(220, 10, 65, 30), bMermaid, "Mermaid");
			bBeeKeeNee = GUI.Toggle(new Rect(300, 10, 100, 30), bBeeKeeNee, "BeeKeeNee");

			if (GUI.Button(new Rect(400, 10, 50, 20), "Save"))
			{
			}
		}
	}
}

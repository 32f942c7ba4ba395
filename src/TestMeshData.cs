/*
 * Component whose per-frame Update does nothing.
 */
using UnityEngine;

public class TestMeshData : MonoBehaviour {

	void Update () {
	}	
}

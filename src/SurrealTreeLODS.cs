/*
 * Each frame, switches every SurrealTreeLOD found at Start between its two material sets by
 * distance from Camera.main. At or beyond an object's LoadTriggerDistance it gets LODMaterials,
 * and nearer it gets NONLodMaterials.
 */
using UnityEngine;

public class SurrealTreeLODS : MonoBehaviour 
{
	SurrealTreeLOD[] ourTrees;

	// Use this for initialization
	void Start () 
	{
		ourTrees = FindObjectsOfType<SurrealTreeLOD>();
		if(ourTrees == null)
			enabled = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 mainCamPosition = Camera.main.transform.position;
		foreach (SurrealTreeLOD obj in ourTrees)
		{
			float fDistance = Vector3.Distance(mainCamPosition, obj.transform.position);
			bool bFlipBackToMonoChrome = fDistance >= obj.LoadTriggerDistance;
			// Materials are reassigned only when the mode flips. For example, with the default
			// distance of 20, moving from 19.9 to 20.0 swaps once, and staying beyond 20 swaps
			// nothing.
			if(bFlipBackToMonoChrome != obj.bInLodMode)
			{
				obj.bInLodMode = bFlipBackToMonoChrome;
				if(bFlipBackToMonoChrome == true)
				{
					obj.ourMeshRenderer.materials = obj.LODMaterials;
				}
				else
				{
					obj.ourMeshRenderer.materials = obj.NONLodMaterials;					
				}
			}
		}
	}
}

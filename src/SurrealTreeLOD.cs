/*
 * Holds one renderer's two material sets for the distance switching done by SurrealTreeLODS. Start
 * copies the renderer's current materials into NONLodMaterials, while LODMaterials is set in the
 * inspector. Without a Renderer, the component disables itself.
 */
using UnityEngine;

public class SurrealTreeLOD : MonoBehaviour 
{
	public float LoadTriggerDistance = 20.0f;
	public float ActualDistance = 0;
	public Material[] LODMaterials;
	public Material[] NONLodMaterials;
	public Renderer ourMeshRenderer;
	public bool bInLodMode = false;
	// Use this for initialization
	void Start () 
	{
		ourMeshRenderer = GetComponent<Renderer>();
		if(ourMeshRenderer == null)
			enabled = false;
		else
		{
			NONLodMaterials = new Material[ourMeshRenderer.materials.Length];
			for(int i = 0; i < ourMeshRenderer.materials.Length; i++)
			{
				NONLodMaterials[i] = ourMeshRenderer.materials[i];
			}
		}
	}
}

/*
 * Scatters randomly sized, rotated and coloured physics cubes around this object when it starts,
 * and again whenever Reset runs. Each block is a clone of CubePrimitive, parented to this
 * transform, placed on a horizontal ring between minRadius and maxRadius at a height of three
 * times size, given a Rigidbody so it falls under physics, and tinted with one colour picked from
 * the palette.
 */
using UnityEngine;

public class BlocksPlaneGenerator : MonoBehaviour {

	public GameObject CubePrimitive;
	public float minRadius, maxRadius;
	public int numberOfBlocks;
	public float size;
	/// <summary>
	/// Palette used for block tints; the first entry uses the three-argument constructor, so its
	/// alpha defaults to 1, the same as the explicit 255/255 on the others.
	/// </summary>
	Color[] list_of_colors = new Color[]{new Color(000f/255,000f/255,255f/255),
		new Color( 005f/255,077f/255,158f/255, 255f/255),
		new Color(000f/255,000f/255,205f/255, 255f/255),
		new Color(000f/255,127f/255,255f/255, 255f/255),		
		new Color(000f/255,255f/255,255f/255, 255f/255),
		new Color(127f/255,255f/255,212f/255, 255f/255),
		new Color(000f/255,127f/255,127f/255, 255f/255),		
		new Color(34 /255f,139f/255,34 /255f, 255f/255),
		new Color(127f/255,127f/255,000f/255, 255f/255),		
		new Color(127f/255,255f/255,000f/255, 255f/255),
		new Color(191f/255,255f/255,000f/255, 255f/255),		
		new Color(255f/255,215f/255,000f/255, 255f/255),
		new Color(217f/255,166f/255,034f/255, 255f/255),		
		new Color(255f/255,127f/255,079f/255, 255f/255),
		new Color(250f/255,127f/255,114f/255, 255f/255),		
		new Color(252f/255,016f/255,191f/255, 255f/255),
		new Color(255f/255,120f/255,255f/255, 255f/255),		
		new Color(204f/255,136f/255,153f/255, 255f/255),
		new Color(224f/255,175f/255,255f/255, 255f/255),		
		new Color(181f/255,125f/255,220f/255, 255f/255),
		new Color(133f/255,048f/255,120f/255, 255f/255),		
		new Color(074f/255,000f/255,130f/255, 255f/255),
		new Color(127f/255,000f/255,000f/255, 255f/255),		
		new Color(220f/255,020f/255,060f/255, 255f/255)};	

	void Reset()
	{
		// An inverted radius range spawns nothing at all, rather than sampling a reversed range.
		if (maxRadius < minRadius)
			return;

		for(int iBlock = 0; iBlock < numberOfBlocks; iBlock++)
		{
			float randomRangeRadius = Random.Range(minRadius, maxRadius);
			float angle = Random.Range(0,2*Mathf.PI);
			// Polar to local Cartesian on the XZ plane: for radius 2 and angle pi/2 this gives (2,
			// 3*size, 0), so every block starts at the same height.
			Vector3 randomCart = new Vector3 (randomRangeRadius* Mathf.Sin (angle), (size*3), randomRangeRadius* Mathf.Cos (angle));

			GameObject newBlock = GameObject.Instantiate (CubePrimitive) as GameObject;
			newBlock.transform.parent = this.transform;
			newBlock.transform.rotation = Quaternion.Euler(Random.Range(0f,360f),Random.Range(0f,360f),Random.Range(0f,360f));
			// Uniform scale between 0.1 and size; size should stay above 0.1 for the range to grow
			// the cubes.
			newBlock.transform.localScale = (Vector3.one*Random.Range(0.1f, size));
			newBlock.transform.localPosition = randomCart;
			newBlock.SetActive (true);
			newBlock.AddComponent<Rigidbody>();
			// The int overload of Random.Range excludes its upper bound, so the index is always
			// within the array; reading renderer.material gives this block its own material
			// instance to tint.
			newBlock.GetComponent<Renderer>().material.color = list_of_colors[Random.Range(0,list_of_colors.Length)];
		
		}
	}

	void Start (){
		Reset ();
	}
	void Update(){}
}

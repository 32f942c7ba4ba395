/*
 * Draws a flat strip between two points as a quad mesh on a GameObject's MeshFilter. The
 * constructor builds a unit square with upward normals as a placeholder. UpdateMesh moves its four
 * corners on each call: it flattens both ends to a fixed height and offsets them sideways by the
 * line width. IsVisible toggles the object's Renderer.
 */
using UnityEngine;

public class MeshLine
{
	private const float LINE_WIDTH = 0.013f;

	private Vector3[] vertexes;

	private Mesh mesh;

	private GameObject gameObject;

	private float yCoordOfMeshLine;


	public MeshLine(GameObject gameObject, float yCoordOfMeshLine)
	{
		this.gameObject = gameObject;
		this.yCoordOfMeshLine = yCoordOfMeshLine;

		vertexes = new Vector3[4];
		vertexes[0] = new Vector3(0, 0, 0);
		vertexes[1] = new Vector3(1, 0, 0);
		vertexes[2] = new Vector3(0, 0, 1);
		vertexes[3] = new Vector3(1, 0, 1);

		var normals = new Vector3[vertexes.Length];
		for (int j = 0; j < normals.Length; j++)
		{
			normals[j] = Vector3.up;
		}

		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector2(0, 0);
		uvs[1] = new Vector2(1, 0);
		uvs[2] = new Vector2(0, 1);
		uvs[3] = new Vector2(1, 1);

		// Two triangles that share the diagonal from vertex 0 to vertex 3 cover the quad. Vertex
		// indices stay fixed when UpdateMesh moves the corners.
		int[] triangles = new int[6];
		triangles[0] = 0;
		triangles[1] = 2;
		triangles[2] = 3;
		triangles[3] = 0;
		triangles[4] = 3;
		triangles[5] = 1;

		mesh = new Mesh();
		mesh.vertices = vertexes;
		mesh.triangles = triangles;
		mesh.uv = uvs;
		mesh.normals = normals;

		var meshFilter = gameObject.GetComponent<MeshFilter>();
		meshFilter.mesh = mesh;
	}

	public bool IsVisible
	{
		get { return gameObject.GetComponent<Renderer>().enabled; }
		set { gameObject.GetComponent<Renderer>().enabled = value; }
	}

	public void UpdateMesh(Vector3 fromPosition, Vector3 toPosition)
	{
		fromPosition.y = yCoordOfMeshLine;
		toPosition.y = yCoordOfMeshLine;

		var length = fromPosition - toPosition;

		// Sideways offset of LINE_WIDTH in the horizontal plane, so the strip is 0.026 wide.
		// Example: for a line along +x, Cross(up, (1,0,0)) is (0,0,-1), which gives an offset of
		// (0,0,-0.013).
		var perpendicularByWidth = LINE_WIDTH*Vector3.Cross(Vector3.up, length).normalized;

		// Mesh vertices are in the object's local space, so its world position is subtracted from
		// each corner.
		var resetToOrigin = gameObject.transform.position;

		vertexes[0] = fromPosition + perpendicularByWidth - resetToOrigin;
		vertexes[1] = fromPosition - perpendicularByWidth - resetToOrigin;
		vertexes[2] = toPosition + perpendicularByWidth - resetToOrigin;
		vertexes[3] = toPosition - perpendicularByWidth - resetToOrigin;

		mesh.vertices = vertexes;
		// The bounds must follow the moved vertices, or the renderer may cull the line as
		// off-screen.
		mesh.RecalculateBounds();
	}
}

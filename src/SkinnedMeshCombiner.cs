/*
 * Merges the SkinnedMeshRenderers found by GetComponentsInChildren into one new
 * SkinnedMeshRenderer on this object with a single atlas texture. Start collects each mesh's bone
 * weights, bones and main texture, then destroys the source objects. It combines the meshes with
 * their world transforms and builds bind poses relative to this object. Finally it packs the
 * textures into an atlas and remaps each combined vertex's UV into its mesh's atlas rect.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkinnedMeshCombiner : MonoBehaviour {
 
    // Use this for initialization
    void Start () {
        SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>();
        List<Transform> bones = new List<Transform>();
        List<BoneWeight> boneweights = new List<BoneWeight>();
        List<CombineInstance> combine = new List<CombineInstance>();
        List<Texture2D> textures = new List<Texture2D>();
 
        int subMeshCount = 0;
 
        foreach (SkinnedMeshRenderer smr in smrs){
            subMeshCount += smr.sharedMesh.subMeshCount;
        }
 
        int[] vertexCount = new int[subMeshCount];
 
        int numBones = 0;
        for(int i =0; i < smrs.Length; i++)
		{
            SkinnedMeshRenderer smr = smrs[i];
            BoneWeight[] meshBoneweights = smr.sharedMesh.boneWeights;
 
	           foreach(BoneWeight bw in meshBoneweights)
			{
	                BoneWeight b = bw;
	                // Shifts the bone indices past the bones already collected. For example, after
	                // a mesh with 20 bones, this mesh's bone 3 becomes 23, which matches its slot
	                // in the combined bones list.
	                b.boneIndex0 += numBones;
	                b.boneIndex1 += numBones;
	                b.boneIndex2 += numBones;
	                b.boneIndex3 += numBones;
	                boneweights.Add(b);
	            }
 
            numBones += smr.bones.Length;
            Transform[] b1 = smr.bones;
 
            foreach(Transform bone in b1){
                bones.Add(bone);}
 
            if(smr.material.mainTexture != null)
			{
                textures.Add( smr.GetComponent<Renderer>().material.mainTexture as Texture2D);
            }
            CombineInstance ci = new CombineInstance();
            ci.mesh = smr.sharedMesh;
            vertexCount[i] = ci.mesh.vertexCount;
            ci.transform = smr.transform.localToWorldMatrix;
            combine.Add(ci);
 
            Destroy (smr.gameObject);
        }
 
        List<Matrix4x4> bindposes = new List<Matrix4x4>();
 
        for (int index=0; index < bones.Count;index++){
            // Bind poses come from the bones' current world poses relative to this object, in the
            // same order as the bones list.
            bindposes.Add(bones[index].worldToLocalMatrix * transform.localToWorldMatrix);
        }
 
        SkinnedMeshRenderer r = gameObject.AddComponent<SkinnedMeshRenderer>();
        r.sharedMesh = new Mesh();
        // Passing true for merging sub-meshes gives a single sub-mesh, and passing true for
        // matrices bakes each CombineInstance transform into the vertices.
        r.sharedMesh.CombineMeshes(combine.ToArray(), true, true);
 
        Texture2D skinnedMeshAtlas = new Texture2D(128,128);
 
        // PackTextures can resize the 128×128 atlas. It returns one normalized rect per texture,
        // in the order added, with zero padding.
        Rect[] uvs = skinnedMeshAtlas.PackTextures(textures.ToArray(),0);
        Vector2[] meshUvs = r.sharedMesh.uv;
        Vector2[] atlasUvs = new Vector2[meshUvs.Length];
 
 
        int vertexOffset = 0;
        int countOffset = 0;
        // Walks the combined vertices in mesh order. vertexOffset selects the current mesh and
        // rect, while countOffset totals the vertices of earlier meshes. For example, with meshes
        // of 100 and 50 vertices, vertices 0–99 use rect 0 and vertices 100–149 use rect 1.
        for (int ui =0; ui < atlasUvs.Length; ui++){
            // Mathf.Lerp clamps its parameter, so UVs outside 0–1 are pinned to the rect's edges.
            atlasUvs[ui].x = Mathf.Lerp(uvs[vertexOffset].xMin,uvs[vertexOffset].xMax,meshUvs[ui].x);
            atlasUvs[ui].y = Mathf.Lerp(uvs[vertexOffset].yMin,uvs[vertexOffset].yMax,meshUvs[ui].y);
 
            // Moves to the next rect once the next vertex index passes the current mesh's vertex range.
            if ( ui + 1 >= vertexCount[vertexOffset]+countOffset){
                countOffset+= vertexCount[vertexOffset];
                vertexOffset++;
            }
        }
 
        Shader finalShader = Shader.Find("Diffuse");
		
        Material m = new Material(finalShader);

		if(m == null)
			Debug.LogWarning("cant find shader Diffuse");
		m.mainTexture = skinnedMeshAtlas;
 
 
        r.sharedMesh.uv = atlasUvs;
        r.sharedMaterial = m;
 
        r.bones = bones.ToArray();
        // Bone weights and bind poses are set after CombineMeshes, and they line up with r.bones
        // by index.
        r.sharedMesh.boneWeights = boneweights.ToArray();
        r.sharedMesh.bindposes = bindposes.ToArray();
        r.sharedMesh.RecalculateBounds();
    }
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static helpers that copy slider and heritage values onto the blend shapes of avatar body and
/// head meshes.
/// </summary>
public class Morph : Object
{
	// It's very important that these remain the same as the order of the blend shapes in the body mesh
	public const uint cuiMorphBodySmall		= 0;
	public const uint cuiMorphBodyLarge		= 1;
	public const uint cuiMorphBodyMuscular	= 2;
	public const uint cuiMorphBodySexual	= 3;
	public const uint cuiMorphBodyMax		= 4;

	// It's very important that these remain the same as the order of the blend shapes in the head mesh
	public const uint cuiMorphHeadHeritageAfrican	= 0;
	public const uint cuiMorphHeadHeritageAsian =		1;
	public const uint cuiMorphHeadHeritageEuropean = 	2;
	public const uint cuiMorphHeadHeritageLatin	=		3;
	public const uint cuiMorphHeadWide	=				4;
	public const uint cuiMorphHeadLong	=				5;
	public const uint cuiMorphHeadMouthSmall =			6;
	public const uint cuiMorphHeadMouthLarge =			7;
	public const uint cuiMorphHeadNoseSmall =			8;
	public const uint cuiMorphHeadNoseLarge =			9;
	public const uint cuiMorphHeadMax	=				10;

	private static Dictionary<string, int> morphNameLookup;

	/// <summary>
	/// Searches direct children first, then one level of grandchildren under each child; deeper
	/// descendants are never found, and null is returned when nothing matches.
	/// </summary>
	private static Transform ReliableTransformFind( Transform ultimateParent, string childName)
	{
		Transform correctChild = null;
		foreach(Transform trans in ultimateParent)
		{
			if(trans.name == childName)
			{
				correctChild = trans;
				break;
			}
			else
			{
				// assume at least one level deep subelements in the category
				if(trans.childCount > 0)
				{
					foreach(Transform child in trans)
					{
						if(child.name == childName)
						{
							correctChild = child;
							break;
						}
					}
				}
			}
		}

		return correctChild;
	}

	/// <summary>
	/// Looks the named child up with Transform.Find, so a path such as "a/b" works; if no child
	/// matches, the call does nothing.
	/// </summary>
	public static void UpdateObjectMorph(GameObject goAvatar, string strObjName, float[] afProperties)
	{
		Transform transChild = goAvatar.transform.Find(strObjName);

		if(transChild != null)
		{
			GameObject goObj = transChild.gameObject;
			if(goObj != null)
			{
				UpdateObjectMorph(goObj, afProperties);
			}
		}
	}

	/// <summary>
	/// afProperties is indexed by the cuiMorph constants, so it must hold at least as many entries
	/// as the highest index a blend shape on this mesh maps to.
	/// </summary>
	public static void UpdateObjectMorph(GameObject go, float[] afProperties)
	{
		SkinnedMeshRenderer skinMesh = go.GetComponent<SkinnedMeshRenderer>();

		if(skinMesh != null)
		{
			for(int i=0; i<skinMesh.sharedMesh.blendShapeCount; i++)
			{
				// uint.MaxValue marks a blend shape whose suffix matches no known morph, and such
				// a shape keeps its current weight.
				uint index = uint.MaxValue;

				// This will be a string "Base Mesh.Head_middle_mesh"
				string strBlendName = skinMesh.sharedMesh.GetBlendShapeName(i);

				// Split off the actual name after the dot
				string[] nameSplit = strBlendName.Split(new char[]{'.'});

				// Names without a dot are skipped entirely.
				if(nameSplit.Length > 1)
				{
					// Remove the Mesh
					string strMorphName = nameSplit[1].Replace("_Mesh","");
					// Both casings are stripped, so "Head_mouthbig_Mesh" becomes "Head_mouthbig",
					// and only the part after the last underscore ("mouthbig") picks the slot.
					strMorphName = strMorphName.Replace("_mesh","");

					// Split the parts
					string[] strParts = strMorphName.Split(new char[]{'_'});
					int lastPartIndex = strParts.Length-1;
					// Matching is case sensitive, so a suffix such as "Big" falls to the default
					// case and is left untouched.
					switch(strParts[lastPartIndex])
					{
						// Its body size
						case "big":
						{
							index = Morph.cuiMorphBodyLarge;
							break;
						}
						case "muscle":
						{
							index = Morph.cuiMorphBodyMuscular;
							break;
						}
						case "sexy":
						{
							index = Morph.cuiMorphBodySexual;
							break;
						}
						case "small":
						{
							index = Morph.cuiMorphBodySmall;
							break;
						}
						// Its head heritage
						case "african":
						{
							index = Morph.cuiMorphHeadHeritageAfrican;
							break;
						}
						case "asian":
						{
							index = Morph.cuiMorphHeadHeritageAsian;
							break;
						}
						case "european":
						{
							index = Morph.cuiMorphHeadHeritageEuropean;
							break;
						}
						case "latin":
						{
							index = Morph.cuiMorphHeadHeritageLatin;
							break;
						}
						case "long":
						{
							index = Morph.cuiMorphHeadLong;
							break;
						}
						case "wide":
						{
							index = Morph.cuiMorphHeadWide;
							break;
						}
						case "mouthbig":
						{
							index = Morph.cuiMorphHeadMouthLarge;
							break;
						}
						case "mouthsmall":
						{
							index = Morph.cuiMorphHeadMouthSmall;
							break;
						}
						case "nosebig":
						{
							index = Morph.cuiMorphHeadNoseLarge;
							break;
						}
						case "nosesmall":
						{
							index = Morph.cuiMorphHeadNoseSmall;
							break;
						}
						default:
						{
							break;
						}
					}

					if(index != uint.MaxValue)
					{
						// Body and head indices overlap, so "big" and "asian" both read slot 1;
						// the caller must pass the body array for the body mesh and the head array
						// for the head mesh.
						skinMesh.SetBlendShapeWeight(i,afProperties[index]);
					}
				}
			}
		}
	}

	// Need to set the head when the heritage changes
	public static void MorphForHeritageChange(string strHeritage, ref float[] afHeadMorph)
	{
		// Always set them all to zero and then set the one
		afHeadMorph[Morph.cuiMorphHeadHeritageAfrican] 		= 0.0f;
		afHeadMorph[Morph.cuiMorphHeadHeritageAsian] 		= 0.0f;
		afHeadMorph[Morph.cuiMorphHeadHeritageEuropean] 	= 0.0f;
		afHeadMorph[Morph.cuiMorphHeadHeritageLatin] 		= 0.0f;

		if(strHeritage == "african")
		{
			afHeadMorph[Morph.cuiMorphHeadHeritageAfrican] 	= 1.0f;
		}
		else if(strHeritage == "asian")
		{
			afHeadMorph[Morph.cuiMorphHeadHeritageAsian] 	    = 1.0f;
		}
		else if(strHeritage == "european")
		{
			afHeadMorph[Morph.cuiMorphHeadHeritageEuropean] 	= 1.0f;
		}
		else if(strHeritage == "latin")
		{
			afHeadMorph[Morph.cuiMorphHeadHeritageLatin]		= 1.0f;
		}
	}
}

using UnityEngine;
using System;

/// <summary>
/// Holds one material for a body-part layer, built from a JSON node, plus the textile and alpha map
/// that WeaveTheMaterial applies to it.
/// </summary>
public class MaterialManager {

	bool		bWoven;

	int			iMaterialStatus;

	string		strAlphaMap;
	int			iAlphaMapBundle;
	string		strAlphaMapPath;

	string		strShaderName;

	public Textile		 textile;

	Material	mat;

	Vector2 v2Tiling = Vector2.one;

	public MaterialManager()
	{
	}

	public MaterialManager(Json json, int iNode, ActorLayer layer, string strGender, Garment thisGarment, int iMaterialOrdinal)
	{
		if (json.NodeIsValid(iNode)) // ... because the equip layer sometimes pipes in unknown emphasis layer corespondents
		{
			int iNeck = -1;

			int iType = 0;

			// Texture property that tiling and offset are written to; detail shaders switch it to
			// "_Detail".
			string strSomethingChanged = "_MainTex"; // used to change the main texture name if there's a special shader

			string		strPath = string.Empty;
			float		tilingx, tilingy;
			tilingx = tilingy = 1;
			float		offsetx, offsety;
			offsetx = offsety = 0;

			if (!json.FindChild(iNode, "s", ref iNeck))
			{
				strShaderName = layer.DefaultShader;
			}
			else
			{
				if ((int)Json.NodeType.eString == json.GetType(iNeck))
				{
					strShaderName = json.Get(iNeck);
				}
			}

			// causing alpha foo in Head - "Eyelash bottom")
			if("lips" == layer.Name && "creation" == Application.loadedLevelName.ToLower())
			{
				strShaderName = "Transparent/Diffuse";
			}

			// Falls back to the "Diffuse" shader when the named one is missing.
			if (null == mat)
			{
				if (null == strShaderName)
				{
					strShaderName = "Diffuse";
				}
				Shader shdra = Shader.Find(strShaderName);
				if (null == shdra)
				{
					shdra = Shader.Find("Diffuse");
				}
				if (null == shdra)
				{
					Debug.LogWarning("couldnt find DIFFUSE!!!");
				}
				mat = new Material(shdra);
			}

			switch(strShaderName)
			{
				case "Custom/TransparentDiffuseDetail":
				case "Diffuse Detail":
					{
						strSomethingChanged = "_Detail";
					}break;
				case "Transparent/Cutout/Soft Edge Unlit":
					{
						if (layer.Type == (int)Surreal.TextileLayerType.emphasis || layer.Name == "socks")
						{
							mat.SetFloat("_Cutoff", 1f);
						}
					}break;
			}

			if (layer.Type == (int)Surreal.TextileLayerType.skin)
			{
				SetSkinLayerProperties();
			}

			mat.name = json.GetName(iNode);

			if("mats" == mat.name)
			{
				Debug.LogWarning("a mats node!");
			}

			if(string.Empty == mat.name && "tattoo" == layer.Name)
			{
				mat.name = "tattoo"; // because of some tattoos there are some null-name mats that are actually tattoo
			}

			// if the type hasnt been figured out yet and this is the root node in an anonymous layer, make it a table
			iType = json.GetType(iNode);

			// An untyped root node is treated as a table so its children are still read.
			if (-1 == iType && 0 == iNode && json.NodeIsValid(iNode))
			{
				iType = (int)Json.NodeType.eTable;
			}

			if ((int)Json.NodeType.eString == iType)
			{
				string str = json.Get(iNode);

				if (layer.IsBaseLayer)
				{
					strPath = str;
					textile = new Textile(Color.white);
				}
				else if (null != strPath)
				{
					textile = new Textile(str, null);
				}

				if (null != strPath && strPath != string.Empty)
				{
					Garment.ExtractGarmentComponent(strPath, layer.LayerPath(strGender)+"textures", ref iAlphaMapBundle, ref strAlphaMapPath, ref strAlphaMap);
				}
			}
			else if ((int)Json.NodeType.eTable == iType)
			{
				int iParent = iNode;
				// Walks direct children of iNode; the loop ends once the next sibling index is not
				// above the current child.
				for (int i = json.GetFirstChild(iNode); i > iParent; i = json.GetNextSibling(iParent))
				{
					iParent = i;
					int t = json.GetType(i);
					string strName = json.GetName(i);
					string strValue = null;

					if((int)Json.NodeType.eString == t)
					{
						strValue = json.Get(i);
					}

					switch (strName)
					{
						case "c" :
						{
							if ((int)Json.NodeType.eString == t)
							{
								if (Surreal.IsAColor(strValue))
								{
									mat.color = Surreal.ColorFromString(strValue);
								}
								else
								{
									textile = new Textile(strValue, layer);
								}
							}
						}break;
						case "n" : // name
						{
							mat.name = strValue;
						}break;
						case "t" : // texture
						{
							strPath = strValue;
						}break;
						case "tilingx" :
						{
							if ((int)Json.NodeType.eNumber == t)
							{
								json.Get(i, ref tilingx);
							}
						}break;
						case "tilingy" :
						{
							if ((int)Json.NodeType.eNumber == t)
							{
								json.Get(i, ref tilingy);
							}
						}break;
						case "offsetx" :
						{
							if ((int)Json.NodeType.eNumber == t)
							{
								json.Get(i, ref offsetx);
							}
						}break;
						case "offsety" :
						{
							if ((int)Json.NodeType.eNumber == t)
							{
								json.Get(i, ref offsety);
							}
						}break;
						default:
						{
							if (strName.StartsWith("_"))
							{
								// intent of this block is basically to handle floats for SpecularDullness style shaders.
								if ((int)Json.NodeType.eNumber == t)
								{
									float fVal = -1;
									if (json.Get(i, ref fVal))
									{
										mat.SetFloat(strName, fVal);
									}
								}
								// An odd thing that these shaders will handle colors, so we'll support both
								else if (Surreal.IsAColor(strValue))
								{
									mat.SetColor(strName,Surreal.ColorFromString(strValue));
								}
							}
						}break;
					}
				}

				// Explicit tiling is used only when both axes differ from 1; otherwise the layer
				// tiling is used.
				if (tilingx != 1 && tilingy != 1)
				{
					mat.SetTextureScale(strSomethingChanged, new Vector2(tilingx, tilingy));
				}
				else
				{
					Vector2 v2 = layer.Tiling;

					// creation character's tops look ugly unless we tile it, except in the app, tiling is determined by cam distance & transform location scale
					if ("top" == layer.Name && "creation" == Application.loadedLevelName.ToLower())
					{
						v2 = new Vector2(5,5);
					}

					mat.SetTextureScale(strSomethingChanged, v2);
				}

				if (offsetx != 0 && offsety != 0)
				{
					mat.SetTextureOffset(strSomethingChanged, new Vector2(offsetx, offsety));
				}

				// A path of "0" selects the shared clear texture and a clear colour.
				if ("0" == strPath) // sometimes we want it just completely to make a synthetic person
				{
					strPath = strAlphaMapPath = "bundle0/body/shared/textures/clear2";
					iAlphaMapBundle = 0;
					strAlphaMap = "clear2";

					mat.color = Color.clear;
				}
				else
				{
					strAlphaMap = strPath;

					if (null != strPath && strPath != string.Empty)
					{
						Garment.ExtractGarmentComponent(strPath, layer.LayerPath(strGender)+"textures", ref iAlphaMapBundle, ref strAlphaMapPath, ref strAlphaMap);

						if (0 == iMaterialOrdinal && null != thisGarment)
						{
							thisGarment.strDetailedName = strPath;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stays null until the textile exists and is ready, so callers can poll while the pattern
	/// loads.
	/// </summary>
	public Material GetMaterial
	{
		get
		{
			return	(null==textile) ?			null :
					(textile.IsReady() == false) ?	null : mat;
		}
	}

	public void SetTextile(Textile t)
	{
		textile = t;
		bWoven = false; // creating the material can undo the textile - rebuild!
	}

	void	SetSkinLayerProperties()
	{
		mat.SetColor("_SpecColor", new Color(0.08235294f, 0.08235294f, 0.08235294f, 1f));
		mat.SetFloat("_Shininess", 0.2f);
	}

	/// <summary>
	/// Runs once per textile unless a positive bundle number forces another pass; SetTextile clears
	/// the flag.
	/// </summary>
	public Material WeaveTheMaterial(int iNewBundle)
	{
		if (!bWoven || iNewBundle > 0)
		{
			Texture2D	t2dAlpha = null;

			// t2dAlpha is always null at this point, so the alpha map is loaded on every pass.
			if (null == t2dAlpha || (iNewBundle > 0 && iNewBundle == iAlphaMapBundle))
			{
				// monster swell barf vein and glove claw tip are subject to being overtaken by the textile
				// the 6 typically visible layers always have alpha masks and do not load REDUNDANT empty textures
				if (null != strAlphaMap && strAlphaMap != string.Empty )
				{
					t2dAlpha = (Texture2D)Surreal.ResourcesLoad(strAlphaMapPath);

					if (null == t2dAlpha)
					{
						Debug.Log("Couldnt open texture " + strAlphaMapPath);
					}
				}
			}

			if (null != t2dAlpha)
			{
				mat.SetTexture("_MainTex", t2dAlpha);
			}

			if (null != textile)
			{
				mat.color = textile.GetColor();

				char[] achShader = strShaderName.ToCharArray();
				char[] achAlpha = "Custom/AlphaTextureShader".ToCharArray();

				if (textile.IsJustAColor && strShaderName.IndexOf("Detail") > 0)
				{
					mat.SetTexture("_Detail", null); //deboss onto things that arent alpha textures or patternless color
				}

				// The pattern slot is chosen from the shader name: Detail, then Custom with Alpha,
				// then DoubleSided. Shaders matching none of them get no pattern.
				if (!textile.IsJustAColor && textile.IsReady())
				{
					string str = null;
					if		(strShaderName.IndexOf("Detail") >= 0)
					{
						str = "_Detail";
					}
					else if	(strShaderName.IndexOf("Custom") >= 0 && strShaderName.IndexOf("Alpha") > 0) // alpha is second child here
					{
						str = "_BlendTex";
					}
					else if	(strShaderName.IndexOf("DoubleSided") >= 0)
					{
						str = "_Pattern";
					}

					// the alpha shader is immutable... it doesnt expose a name for the channel we hte want, so we have to
					// figure it out after the fact by comparing the name to our knowledge of it, its shader text file
					if (null == str && achAlpha == achShader)
					{
						str = "_BlendTex";
					}
					if (null != str)
					{
						Vector2 v2 = v2Tiling;

						if (textile.HasTiling)
						{
							v2 = new Vector2(v2.x * textile.v2Tiling.x, v2.y * textile.v2Tiling.y);
						}

						// Caps creation-level tops at 5x5, matching the cap in Textile.
						if (mat.name.Contains("top") && "creation" == Application.loadedLevelName.ToLower() )
						{
							if (v2.x > 5)
							{
								v2 = new Vector2(5, 5);
							}
						}

						mat.SetTexture(str, textile.t2d);
						mat.SetTextureScale(str, v2);

						//only the weird black tops need to be this gray, so I decide this is the best place to make that happend
						if(!textile.IsStripe && textile.GetColor() == Color.white)
						{
							if(null != mat.mainTexture && (mat.mainTexture.name.Contains("top") || mat.mainTexture.name.Contains("bottom") || mat.mainTexture.name.Contains("shoe")))
							{
								mat.color = new Color(.63f, .63f, .63f);
							}
						}
					}
				}
			}
			bWoven = true;
		}
		return mat;
	}
}

/*
 * Builds an avatar's layer tables from Json nodes. ActorLayerGroup reads one group node. Each
 * ActorLayer reads one layer node and falls back to its group's name, default type, default shader
 * and mesh flag where its own values are missing. A group gets a contiguous index range through
 * SetChildren and a comma-delimited child-name list through AddChildName, so its name inside a
 * comma-wrapped list can be swapped for its layers' names. Each layer packs its option words into
 * bit flags and builds texture and cut-mesh paths from a gender, a bundle number and a suffix.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class ActorLayerGroup
{
    // The layer group uses meshes instead of transforms.
    public const int ciUsesMeshes = 1;

    private string strName;
    public int iChildren;
    private int iDefaultType;
    private string strDefaultShader;
    private string strJsonPath;
    private string strOptions;
    private int iProperties = 0;

    /// <summary>
    /// Starts as a lone comma, and each name is appended with a trailing comma, so the list stays
    /// wrapped in commas, e.g. ",skin,tattoo,".
    /// </summary>
    public string strAllMyChildren = ",";  // says no children
    public int iFirstChild = -1;
    public int iLastChild = -1;
    private int iNodeLayers = -1;

    public ActorLayerGroup(Json json, int iNode)
    {
        strName = json.Get(iNode, "name", string.Empty).ToLower();
        strJsonPath = strName.ToLower();
        // Zeroes the child fields, overwriting the -1 initialisers, until SetChildren supplies the
        // real range.
        iChildren = iFirstChild = iLastChild = 0;
        strDefaultShader = json.Get(iNode, "defaultShader", string.Empty);
        strOptions = json.Get(iNode, "options", string.Empty);
        // A missing or unrecognised defaultType gives ciLayerTypeUndefined (0); layers of this
        // group whose own type resolves to 0 inherit this value.
        iDefaultType = ActorLayer.DetermineLayerType(json.Get(iNode, "defaultType", string.Empty));

        if (strOptions != null)
        {
            strOptions = strOptions.ToLower();
            // Matched as a substring of the lowercased options text. Layers built with this group
            // copy the result into ciLayerPropertyRequiresMesh.
            if (strOptions.Contains("mesh"))
            {
                iProperties |= ciUsesMeshes;
            }
        }
    }
    /// <summary>
    /// Stores an inclusive index range, e.g. base 4 and count 3 give first 4 and last 6; a count of
    /// 0 leaves iLastChild one below iFirstChild.
    /// </summary>
    public void SetChildren(int iBase, int iCount, int iNode) { iChildren = iCount; iFirstChild = iBase; iLastChild = iBase + iCount - 1; iNodeLayers = iNode; }
    public void AddChildName(string strName) { strAllMyChildren += strName + ","; }
    public void ReplaceMeWithMyChildren(ref string strNameList)
    {
        // Example: a list ",hair,body," and group "body" with children skin and tattoo becomes
        // ",hair,skin,tattoo,"; a group with no children yields ",hair,". The list must already be
        // comma-wrapped for a first or last name to match.
        strNameList = strNameList.Replace("," + strName + ",", strAllMyChildren); // includes commas to prevent partial string swap
    }

    public string Name { get { return strName; } }
    public string DefaultShader { get { return strDefaultShader; } }
    public int DefaultType { get { return iDefaultType; } }
    public string JsonPath { get { return strJsonPath; } }
    public int NodeLayers { get { return iNodeLayers; } }
    public bool UsesMeshes { get { return (iProperties & ciUsesMeshes) > 0; } }
    }

public class ActorLayer
{
    /// <summary>
    /// Bit flags ORed into iProperties and tested by the Is… and RequiresMesh properties with a
    /// nonzero AND.
    /// </summary>
    public const int ciLayerPropertyIsGenderNeutral = 1 << 0;            // id does not support _male/_female
    public const int ciLayerPropertyIsCoverable = 1 << 1;            // is covered by someome else
    public const int ciLayerPropertyIsStackable = 1 << 2;            // has ability to overlay current
    public const int ciLayerPropertyRequiresMesh = 1 << 3;            // Gets from bundle of body meshes
    public const int ciLayerPropertyIsBase = 1 << 4;            // Must recreate entire model

    /// <summary>
    /// Codes returned by DetermineLayerType; 0 means the type text matched none of the known words.
    /// </summary>
    public const int ciLayerTypeUndefined = 0;
    public const int ciLayerTypeSkin = 1;
    public const int ciLayerTypeHair = 2;
    public const int ciLayerTypeDecoration = 3;
    public const int ciLayerTypeClothing = 4;
    public const int ciLayerTypeAccessory = 5;

    private string strName;
    private string strParentName;
    private string strJsonPath;
    private string strShader;
    private string strDefaultTexture = string.Empty;
    private string strDefaultPath = string.Empty;		// the bundle path if the json is not authoritative
    private string strDefaultMesh;
    private string strDefaultDressCode = string.Empty;
    private string strParentingBone;
    private string strOptions;
    /// <summary>
    /// Defaults to (1,1) and is replaced in the constructor from the tiling keys.
    /// </summary>
    private Vector2 v2Tiling = Vector2.one;
    private int iProperties = 0;
    private int iType;
    private int iParent;
    private int iLayer;

    public string strOtherLayersThatObscure;

    public ActorLayer(int iIndex, ActorLayerGroup algParent, int iParent, Json json, int iNode)
    {
        this.iLayer = iIndex;
        this.strDefaultPath = string.Empty;
        this.strName = json.Get(iNode, "name", string.Empty).ToLower();
        this.strJsonPath = json.Get(iNode, "json", string.Empty);
        // With no json key, the lowercased layer name serves as the json path.
        if (strJsonPath == null || strJsonPath == string.Empty)
        {
            strJsonPath = strName.ToLower();
        }
        strShader = json.Get(iNode, "shader", string.Empty);
        strOptions = json.Get(iNode, "options", string.Empty);
        strDefaultTexture = json.Get(iNode, "deftex", string.Empty);
        strDefaultMesh = json.Get(iNode, "defmesh", string.Empty);
        strDefaultDressCode = json.Get(iNode, "dresscode", string.Empty);
        strParentingBone = json.Get(iNode, "bone", string.Empty);
        strParentName = algParent.Name;
        this.iParent = iParent;
        float fSetting = 1.0f;
        float fOtherSetting = 1.0f;
        // A single "tiling" value sets both axes, e.g. 2 gives (2,2); otherwise tilingx and
        // tilingy are read separately, each defaulting to 1, so only tilingx=3 gives (3,1).
        if (json.Get(iNode, "tiling", ref fSetting))
        {
            fOtherSetting = fSetting;
        }
        else
        {
            if (!json.Get(iNode, "tilingx", ref fSetting))
            {
                fSetting = 1.0f;
            }
            if (!json.Get(iNode, "tilingy", ref fOtherSetting))
            {
                fOtherSetting = 1.0f;
            }
        }
        v2Tiling = new Vector2(fSetting, fOtherSetting);

        iType = DetermineLayerType(json.Get(iNode, "type", string.Empty));
        // An undefined type inherits the group's default type, which may itself be 0.
        if (iType == 0)
        {
            iType = algParent.DefaultType;
        }
        if (strOptions != null)
        {
            strOptions = strOptions.ToLower();
            // Option words are matched as substrings of the lowercased text; several may be
            // present and their flags combine.
            if (strOptions.Contains("neuter"))
            {
                iProperties |= ciLayerPropertyIsGenderNeutral;
                // Gender-neutral layers get a fixed path under a "shared" folder, e.g.
                // "body/shared/skin/", which LayerPath returns for any gender.
                strDefaultPath = strParentName + "/shared/" + strName + "/";
            }
            if (strOptions.Contains("stackable"))
            {
                iProperties |= ciLayerPropertyIsStackable;
            }
            if (strOptions.Contains("base"))
            {
                iProperties |= ciLayerPropertyIsBase;
            }
        }
        // Every layer of a group flagged for meshes requires a mesh, whatever its own options say.
        if (algParent.UsesMeshes)
        {
            iProperties |= ciLayerPropertyRequiresMesh;
        }
        if (strShader == null || strShader == string.Empty)
        {
            // An empty shader falls back to the group's default shader.
            strShader = algParent.DefaultShader;
        }

        strOtherLayersThatObscure = json.Get(iNode, "hiddenby", string.Empty);
        if (strOtherLayersThatObscure != null && strOtherLayersThatObscure != string.Empty)
        {
            // Wraps the list in commas, matching the delimited form ActorLayerGroup uses, so a
            // whole name can be matched as ",name,".
            strOtherLayersThatObscure = "," + strOtherLayersThatObscure + ",";

            iProperties |= ciLayerPropertyIsCoverable;
        }
    }

    // Use these to determine that something hides something else on the body.
    public static int[] aiBodyLayersThatObscure = new int[] { 0, 800, 800, 0, 128, 960, 768, 0, 0, 0 };
    public static int[] aiClothesLayersThatObscure = new int[] { 0, 31, 31, 0, 16, 31, 31, 18, 31, 31 };

    public string LayerPath(string strGender)
    {
        // Gender-neutral layers ignore strGender; others build parent/gender/name/, e.g.
        // "body/male/skin/".
        if (IsGenderNeutral)
        {
            return strDefaultPath;
        }
        return strParentName + "/" + strGender + "/" + strName + "/";
    }
    public string LayerDefaultTexture(string strGender)
    {
        // An empty default texture is returned unchanged. Otherwise the group, gender and layer
        // name are prefixed, e.g. deftex "_01" gives "body_male_skin_01"; strGender is used as
        // passed, even for gender-neutral layers.
        if (strDefaultTexture == string.Empty)
        {
            return strDefaultTexture;
        }
        return strParentName + "_" + strGender + "_" + strName + strDefaultTexture;
    }

    // Bundle=0
    public string BuildFullLayerTexturePath(string strGender, string strSuffix)
    {
        return BuildFullLayerTexturePath(0, strGender, strSuffix);
    }

    public string BuildFullLayerTexturePath(int iBundle, string strGender, string strSuffix)
    {
        // "shared" replaces the gender in both the folder and the file name, e.g. bundle 0, parent
        // body, layer skin, suffix "_01" gives
        // "bundle0/body/shared/skin/textures/body_shared_skin_01".
        if (IsGenderNeutral)
        {
            strGender = "shared";
        }
        return "bundle" + iBundle + "/" + strParentName + "/" + strGender + "/" + strName + "/textures/" + strParentName + "_" + strGender + "_" + strName + strSuffix;
    }

    // Here the combinedmesh name may contain a bundle tag
    public bool BuildFullLayerMeshPath(string strCombinedMeshName, string strGender, out string strMeshFile, out string strMesh, out int iBundle)
    {
        // The out values are preset so they are defined even though only part of the name may be
        // parsed.
        iBundle = 0;
        strMeshFile = string.Empty;
        strMesh = string.Empty;
        if (IsGenderNeutral)
        {
            strGender = "shared";
        }
        // May rewrite strCombinedMeshName through ref and sets iBundle; both feed the path built
        // below.
        Surreal.FindBundle(ref strCombinedMeshName, out iBundle); // The "bundleX" in that path may be an override

        int iSlash = strCombinedMeshName.LastIndexOf('/');
        // Splits at the last slash into a file part and a mesh name, e.g. "jacket/sleeve" gives
        // mesh "sleeve" and file "jacket". With no slash, or a slash at index 0 or 1, strMesh
        // stays empty.
        if (iSlash > 1)
        {
            strMesh = strCombinedMeshName.Substring(iSlash + 1);
            strCombinedMeshName = strCombinedMeshName.Substring(0, iSlash);
        }
        // Gender-neutral layers use the "shared" folder set above, e.g.
        // "bundle0/body/shared/top/cuts/jacket".
        strMeshFile = "bundle" + iBundle + "/" + strParentName + "/" + strGender + "/" + strName + "/cuts/" + strCombinedMeshName;

        // strMeshFile is non-empty after the concatenation, so the result depends on whether a
        // mesh name was split off.
        return strMesh.Length > 0 && strMeshFile.Length > 0;
    }

    public string Name { get { return strName; } }
    public string ParentName { get { return strParentName; } }
    public int Index { get { return iLayer; } }
    public int Properties { get { return iProperties; } }
    public int Type { get { return iType; } }
    public string JsonPath { get { return strJsonPath; } }
    public string DefaultShader { get { return strShader; } }
    public string DefaultTexture { get { return strDefaultTexture; } }
    public string DefaultMesh { get { return strDefaultMesh; } }
    public string DefaultDressCode { get { return strDefaultDressCode; } }
    public string ParentingBone { get { return strParentingBone; } }
    public bool IsSkinLayer { get { return iType == ciLayerTypeSkin; } }
    public bool IsClothingLayer { get { return iType == ciLayerTypeClothing; } }
    public bool IsAccessoryLayer { get { return iType == ciLayerTypeAccessory; } }
    public bool IsCoverable { get { return (iProperties & ciLayerPropertyIsCoverable) > 0; } }
    public bool IsStackable { get { return (iProperties & ciLayerPropertyIsStackable) > 0; } }
    public bool IsGenderNeutral { get { return (iProperties & ciLayerPropertyIsGenderNeutral) > 0; } }
    public bool IsBaseLayer { get { return (iProperties & ciLayerPropertyIsBase) > 0; } }
    public bool RequiresMesh { get { return (iProperties & ciLayerPropertyRequiresMesh) > 0; } }
    public int ParentNumber { get { return iParent; } }
    public Vector2 Tiling { get { return v2Tiling; } }

    public static int DetermineLayerType(string strType)
    {
        // Matching is exact and case-sensitive; empty or unrecognised text, including capitalised
        // forms, returns ciLayerTypeUndefined.
        int iType = ciLayerTypeUndefined;

        switch (strType)
        {
            case "skin":
                iType = ciLayerTypeSkin;
                break;
            case "hair":
                iType = ciLayerTypeHair;
                break;
            case "decoration":
                iType = ciLayerTypeDecoration;
                break;
            case "clothing":
                iType = ciLayerTypeClothing;
                break;
            case "accessory":
                iType = ciLayerTypeAccessory;
                break;
        }
        return iType;
    }
    private static Dictionary<string, int> layerLookup;
}

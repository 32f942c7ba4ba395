/*
 * Builds the store-side model of one clothing item on a rack from its JSON node. The constructor
 * registers the item's mesh, texture, hanger, hanger mesh and colors with the parent rack's store
 * and keeps the returned indices. It also groups colors into material slots (base, detail 1,
 * detail 2), works out a price per color from the inventory SKUs, and builds a Garment. Callers
 * then choose colors through SetCurrentColor, SelectAColor or the DyeTheGarment overloads, which
 * map a slot-local position to a store color index and ask the store for the Textile.
 * iCurrentMaterial must stay below lCurrentColor.Count for CurrentColor and the parameterless
 * DyeTheGarment.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurrealStoreRackItem
{
    private SurrealStoreRack ssrParent;

    private int iHangerIndex; // hanger texture storage index

    /// <summary>
    /// Index returned by the store's AddStoreItemHangerMesh for the hanger mesh name, after any
    /// display-mesh suffix has been added.
    /// </summary>
    private int iHangerMeshIndex;

    private int iTextureIndex; // garment texture storage index
    private int iMeshIndex; // garment mesh storage index
    private string strThumbnail; // garment thumbnail
    private int[] aiPrices; // clothing item color prices
    public int iMaterialCount; // base/detail1/detail2
    /// <summary>
    /// Set from the child count of the colors node and never changed afterwards. Every color
    /// position passed in is checked against it, even though a single slot list may hold fewer
    /// entries.
    /// </summary>
    private int iColorCount; // number per material

    /// <summary>
    /// Slot index (0 base, 1 detail 1, 2 detail 2) used by CurrentColor, SetCurrentColor and the
    /// parameterless DyeTheGarment.
    /// </summary>
    public int iCurrentMaterial; // which detail/pattern is active

    /// <summary>
    /// One list per material slot, in slot order. Each entry is a store color index returned by
    /// AddStoreColor, so a slot-local position such as 2 maps to aiColorIndices[slot][2].
    /// </summary>
    public List<List<int>> aiColorIndices; // indices into surrealstore color array
    /// <summary>
    /// One entry per slot that has been seen, each starting at -1 for no choice. It grows to 2 or 3
    /// entries only when a detail-1 or detail-2 material or color appears.
    /// </summary>
    public List<int> lCurrentColor; // indices into aiColorIndices

    public Garment garment;

    /// <summary>
    /// Defaults to 1, or 3 for a display-mesh item with a SKU. Any JSON value below 1 is raised to
    /// 1.
    /// </summary>
    private int iStackHeight; // used to visual size/resize
    /// <summary>
    /// Starts from the actor layer's tiling and is multiplied by the item's own tiling value. It is
    /// applied to the garment only when it differs from (1,1).
    /// </summary>
    private Vector2 v2Tiling;

    private bool bStarCanWearThisItem;

    /// <summary>
    /// Holds the whole JSON text passed to the constructor, not just this item's node.
    /// RenderNewJson returns it unchanged.
    /// </summary>
    public string strJson;
    public string strItemJson;

    public string ItemName;

    /// <summary>
    /// Kept together with iRackNode so thisRacksGarment can re-read the item's fields after
    /// construction.
    /// </summary>
    public Json jsonRack;
    public int iRackNode;

    public SurrealStoreRackItem(SurrealStoreRack ssrParent, Json json, int iNode, string strDisplayMeshType = "", Inventory.SKU sku = null)
    {
        jsonRack = json;
        iRackNode = iNode;
        strJson = json.strJson;

        aiColorIndices = new List<List<int>>();
        iStackHeight = 1;
        v2Tiling = Vector2.one;
        lCurrentColor = new List<int>();
        this.ssrParent = ssrParent;
        SurrealStore ss = ssrParent.store;

        int nodeIndex = 0;

        float tiling = 1.0f;
        string gender = json.Get(iNode, "gender", string.Empty);
        if (gender != null)
        {
            gender = gender.ToLower();
        }
        string layer = json.Get(iNode, "layer", string.Empty);
        
        ItemName = json.Get(iNode, "name", string.Empty);
        
        try
        {
            // Any exception while extracting the node's text is swallowed, leaving strItemJson
            // null.
            strItemJson = json.Get(iNode);
        }
        catch
        {
        }
       

        int layerIndex = 0;
        ActorLayer al = Actor.FindLayer(layer, out layerIndex);
        if (al != null)
        {
            // If no layer matches, v2Tiling stays (1,1). The al.LayerPath calls below still use
            // al.
            v2Tiling = al.Tiling;
        }


        string texture = json.Get(iNode, "t", string.Empty);
        string jmesh = json.Get(iNode, "m", string.Empty);
        string hanger = json.Get(iNode, "hanger", string.Empty);
        string hangerMesh = json.Get(iNode, "prefab_layer", string.Empty);

        // For example, a hanger mesh "shirt" with display type "fold" becomes "shirt_fold". A name
        // that already contains the type is left unchanged.
        if (strDisplayMeshType != string.Empty && strDisplayMeshType != null && !hangerMesh.Contains(strDisplayMeshType))
        {
            hangerMesh = hangerMesh + "_" +strDisplayMeshType;
        }


        // Get returns false when the node has no "stack" value. In that case the default depends
        // on whether a display mesh type and a SKU were both supplied.
        if (!json.Get(iNode, "stack", ref iStackHeight))
        {
            if (strDisplayMeshType!=string.Empty&&strDisplayMeshType!=null&&sku!=null)
            {
                iStackHeight = 3;
            }
            else
            {
                iStackHeight = 1;
            }
            
        }
        else
        {
            if (iStackHeight < 1)
            {
                iStackHeight = 1;
            }
        }
        if (json.Get(iNode, "tiling", ref tiling))
        {
            v2Tiling *= tiling;
        }

        // Each Add call registers a resource with the shared store and returns its index. These
        // indices are what the Index properties expose.
        iMeshIndex = ss.AddStoreItemMesh(jmesh);

        iTextureIndex = ss.AddStoreItemTexture(al.LayerPath(gender), texture, string.Empty);

        strThumbnail = Surreal.ExpandResourcePath(al.LayerPath(gender) + "thumbs", texture);

        iHangerIndex = ss.AddStoreItemHanger(hanger);

        iHangerMeshIndex = ss.AddStoreItemHangerMesh(hangerMesh);

        iMaterialCount = 1;
        // lCurrentColor starts with the base slot so CurrentColor works for single-material items.
        int mats = -1;
        lCurrentColor.Add(-1);
        if (!json.FindChild(iNode, "mats", ref mats))
        {
            mats = iNode;
            aiColorIndices.Add(new List<int>());
        }
        else
        {
            // Only a mats node whose type code is 4 is walked as a list of materials. Any other
            // type, like a missing mats node, falls back to a single empty base slot.
            if (json.GetType(mats) == 4)
            {
                iMaterialCount = json.GetChildCount(mats);
                if(iMaterialCount>1)
                {
                    // This writes to the parent rack, so the last item built on that rack decides
                    // the window size.
                    ssrParent.cfOpenWindowSize = 0.7f;
                }
                else
                {
                    ssrParent.cfOpenWindowSize = 0.6f;
                }
                // Pre-creates one list per declared material, so iMaterialCount lists exist even
                // when some names map to the same slot.
                for (int i = 0; i < iMaterialCount; i++)
                {
                    List<int> listColors = new List<int>();
                    aiColorIndices.Add(listColors);
                }
                mats = json.GetFirstChild(mats);
                for (int i = 0; i < iMaterialCount; i++)
                {
                    string type = string.Empty;
                    json.Get(mats, "n", ref type, string.Empty);
                    int index = 0;
                    // Material names map by suffix: "base" goes to 0, a name ending in 1 goes to
                    // 1, a name ending in 2 goes to 2, and anything else falls back to 0.
                    if (type == "base")
                    {
                        index = 0;
                    }
                    else if (type.EndsWith("1"))
                    {
                        index = 1;
                        if (lCurrentColor.Count < 2)
                        {
                            lCurrentColor.Add(-1);
                        }
                    }
                    else if (type.EndsWith("2"))
                    {
                        index = 2;
                        while (lCurrentColor.Count < 3)
                        {
                            lCurrentColor.Add(-1);
                        }
                    }
                    else
                    {
                        index = 0;
                    }
                    string color = string.Empty;
                    json.Get(mats, "c", ref color, string.Empty);
                    while (aiColorIndices.Count <= index)
                    {
                        aiColorIndices.Add(new List<int>());
                    }
                    // Unlike the colors loop below, this add does not remove duplicates.
                    aiColorIndices[index].Add(ss.AddStoreColor(color));
                    mats = json.GetNextSibling(mats);
                }
            }
            else
            {
                mats = iNode;
                aiColorIndices.Add(new List<int>());
            }
        }

        // nodeIndex is 0 here. FindChild replaces it with the colors node when one exists.
        int colors = nodeIndex;
        if (json.FindChild(iNode, "colors", ref colors) &&
            json.GetType(colors) == 4)
        {
            int col_index = 0;
            iColorCount = json.GetChildCount(colors);
            // Every price starts at -1, which GetPrice also returns for an unpriced color.
            aiPrices = new int[iColorCount];
            for (int i = 0; i < aiPrices.Length; i++)
			{
                aiPrices[i] = -1;
			}

            // The loop stops at iColorCount entries or at the first invalid sibling, whichever
            // comes first.
            for (int c = json.GetFirstChild(colors); col_index < iColorCount && json.NodeIsValid(c); c = json.GetNextSibling(c), col_index++)
            {
                // The JSON "p" price is read first and is overwritten below whenever an inventory
                // price is computed.
                json.Get(c, "p", ref aiPrices[col_index]);
                string color = string.Empty;
                json.Get(c, "c", ref color, string.Empty);
                string mat = string.Empty;
                json.Get(c, "mat", ref mat, string.Empty);
                int matIndex = 0;
                // An empty or unrecognised "mat" leaves the color on the base slot.
                if (mat != null && mat != string.Empty)
                {
                    if (mat == "base")
                    {
                        matIndex = 0;
                    }
                    else if (mat.EndsWith("1"))
                    {
                        matIndex = 1;
                        if (lCurrentColor.Count < 2)
                        {
                            lCurrentColor.Add(-1);
                        }
                    }
                    else if (mat.EndsWith("2"))
                    {
                        matIndex = 2;
                        while (lCurrentColor.Count < 3)
                        {
                            lCurrentColor.Add(-1);
                        }
                    }
                }
                int storecolor = ss.AddStoreColor(color);
                if (aiColorIndices.Count <= matIndex)
                {
                    while (aiColorIndices.Count <= matIndex)
                    {
                        aiColorIndices.Add(new List<int>());
                    }
                    aiColorIndices[matIndex].Add(storecolor);
                }
                else
                {
                    // A store color that is already in the slot is not added again, so a slot list
                    // can end up shorter than iColorCount.
                    if (aiColorIndices[matIndex].IndexOf(storecolor) == -1)
                    {
                        aiColorIndices[matIndex].Add(storecolor);
                    }
                }

                if(sku==null)
                {
                    // Scans every inventory SKU for each color entry and stops at the first SKU
                    // whose texture or name matches.
                    foreach (Inventory.SKU s in Inventory.skuHolder.skulist)
                    {
                        Inventory.ClothesInventoryItem cii = ssrParent.PopulateClothesItemFromInventoryJson(s, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        if (cii != null)
                        {
                            string spliteTexture = texture;
                            // The ".thumbcamera" marker is removed before comparing, so a
                            // thumbnail-camera texture still matches its SKU.
                            if (texture.Contains(".thumbcamera"))
                            {
                                spliteTexture = texture.Replace(".thumbcamera", string.Empty);
                            }
                            if (cii.t == spliteTexture || s.SKUName == spliteTexture)
                            {
                                int iPrice = s.RealsPrice;
                                // The first token of the color, split on space or '+', decides the
                                // surcharge. A listed pattern adds its own price, a token starting
                                // with "#" adds 5, and anything else adds 20. For example, a SKU
                                // priced 100 with a "#"-style color gives 105.
                                string[] strMatArr = color.Split(new char[] { ' ', '+' });
                                if (Inventory.PatternDictionary.ContainsKey(strMatArr[0]))
                                {
                                    iPrice += Inventory.PatternDictionary[strMatArr[0]].RealsPrice;
                                }else
                                {
                                    if (strMatArr[0].StartsWith("#"))
                                    {
                                        iPrice += 5;
                                    }
                                    else
                                    {
                                        iPrice += 20;
                                    }
                                }
                                aiPrices[col_index] = iPrice;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // With an explicit SKU, the same surcharge rule is applied to that SKU's price
                    // without searching the inventory.
                    int iPrice = sku.RealsPrice;
                    string[] strMatArr = color.Split(new char[] { ' ', '+' });
                    if (Inventory.PatternDictionary.ContainsKey(strMatArr[0]))
                    {
                        iPrice += Inventory.PatternDictionary[strMatArr[0]].RealsPrice;
                    }
                    else
                    {
                        if (strMatArr[0].StartsWith("#"))
                        {
                            iPrice += 5;
                        }
                        else
                        {
                            iPrice += 20;
                        }
                    }
                    aiPrices[col_index] = iPrice;
                    Debug.LogWarning("skuname:"+sku.SKUName+"color: "+col_index+" priced:"+aiPrices[col_index]);
                }
            }
            // Counts the empty slot lists among the first iMaterialCount lists and lowers the
            // count by that number, but does not remove the lists. This runs only when a colors
            // node exists.
            for (int i = iMaterialCount-1; i >=0; i--)
            {
                if (aiColorIndices[i].Count == 0)
                {
                    iMaterialCount--;
                }
            }
        }

        // The garment field is still null during this call, so in the closet branch of
        // thisRacksGarment no placeholder textiles are set.
        garment = thisRacksGarment();
        // Gender was lower-cased, so an item with an empty gender or any value other than the
        // opposite sex's name is wearable.
        if (Surreal.Star.IsFemale)
        {
            bStarCanWearThisItem = gender != "male";
        }
        else
        {
            bStarCanWearThisItem = gender != "female";
        }
    }

    public SurrealStoreRack rack
    {
        get
        {
            return ssrParent;
        }
    }

    public string thumbnail
    {
        get
        {
            return strThumbnail;
        }
    }

    public int CurrentColor
    {
        get
        {
            // Returns -1 until a color has been chosen for the current slot.
            return lCurrentColor[iCurrentMaterial];
        }
    }

    public int HangerIndex
    {
        get
        {
            return iHangerIndex;
        }
    }

    public int HangerMeshIndex
    {
        get
        {
            return iHangerMeshIndex;
        }
    }

    public int MeshIndex
    {
        get
        {
            return iMeshIndex;
        }
    }

    public int TextureIndex
    {
        get
        {
            return iTextureIndex;
        }
    }

    public int StackHeight
    {
        get
        {
            return iStackHeight;
        }
    }
    
    public bool CanStarWearThis
    {
        get
        {
            return bStarCanWearThisItem;
        }
    }

    /// <summary>
    /// Rebuilds a Garment from the stored rack node each time it is called. Outside the closet,
    /// every slot in lCurrentColor gets a plain green textile. In the closet, the slot count comes
    /// from the existing garment's amm array.
    /// </summary>
    public Garment thisRacksGarment()
    {

        string layer = jsonRack.Get(iRackNode, "layer", string.Empty);
        string gender = jsonRack.Get(iRackNode, "gender", string.Empty);
        if (gender != null)
        {
            gender = gender.ToLower();
        }
        string meshJson = jsonRack.Get(iRackNode, "m", string.Empty);
        string texture = jsonRack.Get(iRackNode, "t", string.Empty);

        Garment gReturn = new Garment(jsonRack, iRackNode, null, layer, gender, meshJson, texture);
        if (gReturn != null)
        {
            if (v2Tiling.x != 1f || v2Tiling.y != 1f)
            {
                gReturn.SetTiling(v2Tiling);
            }
            if (!rack.store.InCloset)
            {
                for (int i = 0; i < lCurrentColor.Count; i++)
                {
                    gReturn.SetTextile(i, new Textile(Color.green));
                }
            }
            else
            {
                if (garment != null && garment.amm != null)
                {
                    for (int i = 0; i < garment.amm.Length; i++)
                    {
                        gReturn.SetTextile(i, new Textile(Color.green));
                    }
                }
            }
        }
        return gReturn;
    }

    /// <summary>
    /// Returns a copy of the slot's store color indices. An out-of-range slot throws from the List
    /// indexer.
    /// </summary>
    public int[] ColorIndices(int iMaterialIndex)
    {
        return aiColorIndices[iMaterialIndex].ToArray();
    }

    public int ColorCount(int iMaterialIndex)
    {
        return aiColorIndices[iMaterialIndex].Count;
    }

    public string RenderNewJson()
    {
        string returnValue = strJson;
        return returnValue;
    }

    /// <summary>
    /// Positions outside 0..iColorCount-1 are ignored. The slot-list length is only checked later,
    /// when dyeing.
    /// </summary>
    public void SetCurrentColor(int iIndex)
    {
        if (iIndex >= 0 && iIndex < iColorCount)
        {
            lCurrentColor[iCurrentMaterial] = iIndex;
        }
    }

    /// <summary>
    /// Applies the current slot's chosen color to the shared garment and returns that same
    /// instance. Nothing changes while the choice is -1 or beyond the slot list.
    /// </summary>
    public Garment DyeTheGarment()
    {
        if (lCurrentColor[iCurrentMaterial] >= 0 && lCurrentColor[iCurrentMaterial] < iColorCount && lCurrentColor[iCurrentMaterial] < aiColorIndices[iCurrentMaterial].Count)
        {
            Textile t = ssrParent.store.GetTextile(aiColorIndices[iCurrentMaterial][lCurrentColor[iCurrentMaterial]], iCurrentMaterial);

            garment.SetTextile(iCurrentMaterial, t);
        }
        return garment;
    }

    /// <summary>
    /// Each slot is dyed independently, and -1 skips a slot. Slot 0 is read without checking
    /// aiColorIndices.Count, so it relies on the constructor having created at least one list.
    /// </summary>
    public Garment DyeTheGarment(int iBaseColorIndex, int iDetail1ColorIndex = -1, int iDetail2ColorIndex = -1)
    {
        if (iBaseColorIndex >= 0 && iBaseColorIndex < iColorCount && iBaseColorIndex < aiColorIndices[0].Count)
        {
            garment.SetTextile(0, ssrParent.store.GetTextile(aiColorIndices[0][iBaseColorIndex],0));
        }
        if (iDetail1ColorIndex >= 0 && iDetail1ColorIndex < iColorCount && aiColorIndices.Count > 1 && iDetail1ColorIndex < aiColorIndices[1].Count)
        {
            garment.SetTextile(1, ssrParent.store.GetTextile(aiColorIndices[1][iDetail1ColorIndex],1));
        }
        if (iDetail2ColorIndex >= 0 && iDetail2ColorIndex < iColorCount && aiColorIndices.Count > 2 && iDetail2ColorIndex < aiColorIndices[2].Count)
        {
            garment.SetTextile(2, ssrParent.store.GetTextile(aiColorIndices[2][iDetail2ColorIndex],2));
        }
        return garment;
    }

    /// <summary>
    /// Same checks as the three-slot DyeTheGarment, but dyes a garment supplied by the caller and
    /// leaves this item's garment untouched.
    /// </summary>
    public Garment DyeTheSpecialGarment(Garment garmentNew,int iBaseColorIndex, int iDetail1ColorIndex = -1, int iDetail2ColorIndex = -1)
    {
        if (iBaseColorIndex >= 0 && iBaseColorIndex < iColorCount && iBaseColorIndex < aiColorIndices[0].Count)
        {
            garmentNew.SetTextile(0, ssrParent.store.GetTextile(aiColorIndices[0][iBaseColorIndex], 0));
        }
        if (iDetail1ColorIndex >= 0 && iDetail1ColorIndex < iColorCount && aiColorIndices.Count > 1 && iDetail1ColorIndex < aiColorIndices[1].Count)
        {
            garmentNew.SetTextile(1, ssrParent.store.GetTextile(aiColorIndices[1][iDetail1ColorIndex], 1));
        }
        if (iDetail2ColorIndex >= 0 && iDetail2ColorIndex < iColorCount && aiColorIndices.Count > 2 && iDetail2ColorIndex < aiColorIndices[2].Count)
        {
            garmentNew.SetTextile(2, ssrParent.store.GetTextile(aiColorIndices[2][iDetail2ColorIndex], 2));
        }
        return garmentNew;
    }

    /// <summary>
    /// f is a fraction in [0,1) and anything else becomes 0. For example, 0.5 with 4 colours picks
    /// index 2, and that index is used for every material layer that has that many colours.
    /// </summary>
    public void SelectAColor(float f)
    {
        if (f < 0 || f >= 1)
        {
            f = 0;
        }
        // For example, 0.99 with 4 colors gives floor(3.96) = 3, the last position.
        int index = Mathf.FloorToInt(f * iColorCount);
        // In the closet, the loop runs over the garment's amm slots instead of the selected-color
        // slots. lCurrentColor itself is not updated here, so CurrentColor keeps its old value.
        int layers = lCurrentColor.Count;
        if (ssrParent.store.InCloset)
        {
            layers = garment.amm.Length;
        }
        for (int i = 0; i < layers; ++i)
        {
            if (i >= aiColorIndices.Count || index >= aiColorIndices[i].Count)
            {
                continue;
            }
            int iColor = aiColorIndices[i][index];
            Textile t = ssrParent.store.GetTextile(iColor, i);
            garment.SetTextile(i, t);
        }
    }

    /// <summary>
    /// Returns -1 when there was no colors node, the position is out of range, or no price was set
    /// for that color.
    /// </summary>
    public int GetPrice(int i)
    {
        int iReturn = -1;
        if(aiPrices != null && i >= 0 && i<aiPrices.Length)
        {
            iReturn = aiPrices[i];
        }
        return iReturn;
    }
}

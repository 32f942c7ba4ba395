/*
 * Cuts slices from one texture and logs an error when that texture is null.
 */
using UnityEngine;

public class SliceBuilder
{
	Texture2D texture;
	
	public SliceBuilder(Texture2D texture)
	{
		if(texture == null)
		{
			Debug.LogError("could not load texture:" + texture);
		}
		this.texture = texture;
	}
	
	public Slice MakeSlice(int x, int y, int w, int h)
	{
		return new Slice(texture, x, y, w, h);
	}
}

/*
 * Holds one rectangle of a texture atlas, given in top-down pixel coordinates. It draws that
 * rectangle at a fixed DPI-scaled size with DrawAt, or stretched into any rect with
 * DrawStrechedAt.
 */
using UnityEngine;

public class Slice
{
	public Texture2D texture;
	
	Rect		textureCoords;	// in range 0..1
	Rect		screenCoords;	// in pixels

	public Slice(Texture2D texture, float x, float y, float w, float h)
	{
		this.texture = texture;
		
		var textureWidth = (float) texture.width;
		var textureHeight = (float) texture.height;
		
		// for simplicity this should all be given in percentages from the start
		var heightInPercent = h / textureHeight;
		// Texture coordinates count from the bottom, so y is flipped: in a 256-pixel-tall texture,
		// a slice at y 1 and 16 high gets height 0.0625 and bottom 1 - 1/256 - 0.0625.
		var yInPercent = 1f - y / textureHeight - heightInPercent;
		
		var scaleFactor = GetScaleFactor();
		
		textureCoords = new Rect(x / textureWidth, yInPercent, w / textureWidth, heightInPercent);
		// On-screen size scales with density: at 320 dpi the factor is 2, so a 15×16 slice draws
		// 30×32.
		screenCoords  = new Rect(0, 0, w * scaleFactor, h * scaleFactor);
	}

	public float width {
		get { return screenCoords.width; }
		// The setters discard the value; the size is fixed at construction.
		set { }
	}

	public float height {
		get { return screenCoords.height; }
		set { }
	}

	/// <summary>
	/// The scale is dpi divided by 160 and is read fresh on each call, so 160 dpi draws at pixel
	/// size.
	/// </summary>
	public static float GetScaleFactor()
	{
        var rawDensity = Screen.dpi == 0.0f // ipad 1 returns 0
			? 160f : Screen.dpi;
		
		// change scale factor depending on resolution (for mobile)
		var scaleFactor = rawDensity / 160f;
		return scaleFactor;
	}

	public bool HandleInput(Vector2 position)
	{
		bool isInside = false;
		// Tests against the position of the most recent DrawAt, or (0, 0) before any DrawAt.
		if (new Rect(screenCoords.x, screenCoords.y, width, height).Contains(position))
		{
			isInside = true;
		}
		return isInside;
	}

	public void DrawAt(Vector2 position)
	{
        // Stores the draw position, which HandleInput later tests against.
        screenCoords.x = position.x;
		screenCoords.y = position.y;
		GUI.DrawTextureWithTexCoords(screenCoords, texture, textureCoords);
	}

    public void DrawStrechedAt(Rect targetRect)
    {
        GUI.DrawTextureWithTexCoords(targetRect, texture, textureCoords);
    }

	public Vector2 GetSize()
	{
		return new Vector2(width, height);
	}
}

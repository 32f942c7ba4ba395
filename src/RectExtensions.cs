using UnityEngine;

public static class RectExtensions
{
	// Insets the rect by padding.x on the left, padding.y on top, padding.width on the right and padding.height at the bottom.
	public static Rect Shrink(this Rect r, Rect padding)
	{
		return new Rect(r.x + padding.x, r.y + padding.y, r.width - padding.x - padding.width, r.height - padding.y - padding.height);
	}
}

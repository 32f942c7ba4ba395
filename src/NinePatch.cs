/*
 * Draws a resizable frame from nine slices given in row-major order: the top row, then the middle
 * row, then the bottom row. Update sizes the corners, stretches the edges and centre to fill the
 * rest, and stores absolute rects that Draw reuses until the next Update, so Update must run
 * first.
 */
using UnityEngine;

public class NinePatch
{
	Slice[] slices;
	Rect[] positions;
	Rect boundsRect;

	public NinePatch(Slice[] slices)
	{
		this.slices = slices;
		positions = new Rect[9];
	}

	public void Update(Rect boundsRect)
	{
		this.boundsRect = boundsRect;

		float width  = boundsRect.width;
		float height = boundsRect.height;
		
		Vector2 topLeftSize = slices[0].GetSize();
		// The left and top borders come from the top-left slice and the right and bottom borders
		// from the bottom-right slice; the other corner slices' own sizes are not read.
		Vector2 bottomRightSize = slices[8].GetSize();
		
		float leftSideLength		= topLeftSize.x;
		float topSideLength		= topLeftSize.y;
		float rightSideLength   = bottomRightSize.x;
		float bottomSideLength  = bottomRightSize.y;
		
		// top row
		positions[0] = new Rect(
			0, 
			0,
			leftSideLength,
			topSideLength);
		
		// The middle width is what the two side borders leave: bounds 100 wide with 15-pixel
		// borders give 70.
		positions[1] = new Rect(
			leftSideLength,
			0,
			width - leftSideLength - rightSideLength,
			topSideLength);
		
		positions[2] = new Rect(
			width - rightSideLength, 
			0,
			rightSideLength, 
			topSideLength);
		
		
		// middle row
		positions[3] = new Rect(
			0, 
			topSideLength,
			leftSideLength,
			height - topSideLength - bottomSideLength);
		
		positions[4] = new Rect(
			leftSideLength,
			topSideLength,
			width - leftSideLength - rightSideLength,
			height - topSideLength - bottomSideLength);
		
		positions[5] = new Rect(
			width - rightSideLength, 
			topSideLength,
			rightSideLength, 
			height - topSideLength - bottomSideLength);

		
		
		// bottom row.
		positions[6] = new Rect (
			0,
			height - bottomSideLength,
			leftSideLength, 
			bottomSideLength);
		
		positions[7] = new Rect (
			leftSideLength,
			height - bottomSideLength,
			width - leftSideLength - rightSideLength,
			bottomSideLength);
		
		positions[8] = new Rect (
			width - rightSideLength,	
			height - bottomSideLength,
			rightSideLength, 
			bottomSideLength);

        // Rects are built relative to (0, 0) and then shifted by the bounds origin.
        for (int i = 0; i < positions.Length; i++) 
        {
            Rect pr = positions[i];
            pr.x += boundsRect.x;
            pr.y += boundsRect.y;
            positions[i] = pr;
        }
	}

	public void Draw()
	{
		// Pairs each slice with positions by index, so it expects exactly nine slices.
		for(int i = 0; i < slices.Length; i ++)
		{
			slices[i].DrawStrechedAt(positions[i]);
		}
	}

	public Rect GetBounds()
	{
		return boundsRect;
	}
}

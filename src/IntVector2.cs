/// <summary>
/// A point or size on an integer grid, e.g. a cell of the hit-point scan raster.
/// </summary>
public struct IntVector2
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

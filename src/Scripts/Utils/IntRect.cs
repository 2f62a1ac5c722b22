/// <summary>
/// A rectangle of whole cells: X, Y included, MaxX, MaxY excluded.
/// </summary>
public struct IntRect
{
    public int X;
    public int Y;
    public int Width;
    public int Height;

    public int MaxX
    {
        get { return X + Width; }
    }

    public int MaxY
    {
        get { return Y + Height; }
    }

    /// <summary>The overlap of a and b; false, with an empty result, when they don't overlap.</summary>
    public static bool Intersect(IntRect a, IntRect b, out IntRect result)
    {
        result = default(IntRect);
        result.X = System.Math.Max(a.X, b.X);
        result.Y = System.Math.Max(a.Y, b.Y);
        result.Width = System.Math.Min(a.MaxX, b.MaxX) - result.X;
        result.Height = System.Math.Min(a.MaxY, b.MaxY) - result.Y;

        if (result.Width > 0 && result.Height > 0)
            return true;

        result = default(IntRect);
        return false;
    }
}

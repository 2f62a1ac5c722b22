/// <summary>
/// A mutable pair of integer x and y fields, copied by value.
/// </summary>
public struct IntVector2
{
    public int x, y;
}

/// <summary>
/// Immutable description of one map cell: which castle part it belongs to, what it is (air, a wall
/// piece or a spawner), which way it faces, and an optional X, Y position that the public
/// constructor leaves null. At and Facing each return a modified copy. This lets Castle build one
/// template per kind and derive oriented or positioned variants without altering the template.
/// </summary>
public struct CastleBlock : IProcGenBlock<CastleBlock>
{
    public enum Category
    {
        Outside,
        Tower,
        Interior,
        Connector
    }

    public enum Type
    {
        Air,
        Wall,
        WallSharpCorner,
        WallRoundCorner,
        WallBattlement,
        Spawner
    }

    public enum Direction
    {
        Neutral,
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest
    }

    public readonly Type ThisType;
    public readonly Category ThisCategory;
    public readonly Direction ThisDirection;
    public readonly int? X;
    public readonly int? Y;

    public CastleBlock(Category thisCategory, Type thisType = Type.Air, Direction thisDirection = Direction.Neutral)
        : this(null, null, thisCategory, thisType, thisDirection)
    { }

    private CastleBlock(int? x, int? y, Category thisCategory, Type thisType, Direction thisDirection)
    {
        ThisType = thisType;
        ThisCategory = thisCategory;
        ThisDirection = thisDirection;
        X = x;
        Y = y;
    }

    public CastleBlock At(int x, int y)
    {
        return new CastleBlock(x, y, ThisCategory, ThisType, ThisDirection);
    }

    public CastleBlock Facing(Direction direction)
    {
        return new CastleBlock(X, Y, ThisCategory, ThisType, direction);
    }
}

/// <summary>Unity layers that the code names by number.</summary>
public enum Layer
{
    IgnoreOverlap = 2
}

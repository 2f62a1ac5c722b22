/// <summary>
/// Samples noise at a float or integer position, and exposes a UsedStreams count.
/// </summary>
public interface INoise
{
	ulong UsedStreams { get; }
	float At(float x);
	float RawAt(int x);
}

/// <summary>
/// Texture resolutions from 8 to 2048, each member's value equal to its size.
/// </summary>
public static class Quality
{
	public enum TexRes
	{
		_8 = 8,
		_16 = 16,
		_32 = 32,
		_64 = 64,
		_128 = 128,
		_256 = 256,
		_512 = 512,
		_1024 = 1024,
		_2048 = 2048,
	}
}

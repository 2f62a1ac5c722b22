/// <summary>
/// Gives each weapon an integer identifier. The values run consecutively from Pickaxe at 0 to
/// Extinguisher at 22, with no gaps or repeats. Code can therefore use an identifier as an index
/// into a table of 23 entries.
/// </summary>
public static class WeaponId
{
	public const int Pickaxe = 0;
	public const int Katana = 1;
	public const int Glock = 2;
	public const int Colt911 = 3;
	public const int Magnum = 4;
	public const int Uzi = 5;
	public const int Mp5 = 6;
	public const int SawedOff = 7;
	public const int PumpAction = 8;
	public const int M4 = 9;
	public const int Ak47 = 10;
	public const int M60 = 11;
	public const int Bren = 12;
	public const int R700 = 13;
	public const int Barrett = 14;
	public const int Bazooka = 15;
	public const int GravityGun = 16;
	public const int Longsword = 17;
	public const int Knife = 18;
	public const int BaseballBat = 19;
	public const int Hammer = 20;
	public const int GrenadeLauncher = 21;
	public const int Extinguisher = 22;
}

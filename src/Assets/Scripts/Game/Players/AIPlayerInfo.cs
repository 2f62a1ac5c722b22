/// <summary>
/// Bot player type that uses the BasePlayerInfo behaviour unchanged.
/// </summary>
public class AIPlayerInfo : BasePlayerInfo
{
}

public class AIPlayerInfo : BasePlayerInfo
{
	public AIPlayerInfo()
	{
	}
}

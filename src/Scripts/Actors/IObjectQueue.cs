/// <summary>
/// Lets a QueueObject be handed back to its owner through Reclaim.
/// </summary>
public interface IObjectQueue
{
	void Reclaim(QueueObject queueObject);
}

using UnityEngine;

/// <summary>
/// A pooled visual effect: it plays from its Setup time for its duration, then goes back to its pool.
/// </summary>
public abstract class FX : QueueObject
{
    [SerializeField] protected float Duration = 1.0f;

    protected float StartTime { get; private set; }

    protected void Begin(float time, Vector2 position, float scale = 1.0f)
    {
        StartTime = time;
        transform.position = new Vector3(position.x, position.y, transform.position.z);
        transform.localScale = new Vector3(scale, scale, 1);
    }

    /// <summary>0 to 1 over the effect's duration.</summary>
    protected float Progress
    {
        get { return Duration > 0 ? Mathf.Clamp01((Time.time - StartTime) / Duration) : 0; }
    }

    protected virtual void Update()
    {
        if (Duration > 0 && Time.time - StartTime >= Duration)
        {
            ReturnToQueue();
        }
    }
}

using UnityEngine;

/// <summary>
/// An object that an <see cref="IObjectQueue"/> hands out and takes back for reuse.
/// </summary>
public abstract class QueueObject : MonoBehaviour
{
    public IObjectQueue Queue { get; set; }

    /// <summary>Called when the queue hands the object out again: restores its state.</summary>
    public virtual void OnRecycle()
    {
    }

    /// <summary>Goes back to the queue; an object from no queue is just deactivated.</summary>
    protected void ReturnToQueue()
    {
        if (Queue != null)
        {
            Queue.Reclaim(this);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}

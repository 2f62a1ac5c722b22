/*
 * Pools instances of one prefab. Create reuses a free instance or instantiates a new one tagged
 * with this queue, resets it through OnRecycle and activates it if asked. Reclaim deactivates the
 * instance, unparents it and stores it for reuse. Precache fills the pool ahead of use.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of copies of one prefab: Create takes one out (reset), Reclaim puts it back inactive.
/// </summary>
public class ObjectQueue<T> : IObjectQueue where T : QueueObject
{
    private readonly T _prefab;
    private readonly Queue<T> _free = new Queue<T>();

    public ObjectQueue(T prefab)
    {
        _prefab = prefab;
    }

    public void Precache(int count)
    {
        for (var i = 0; i < count; i++)
        {
            Reclaim(NewObject());
        }
    }

    public T Create(bool activated)
    {
        T obj = null;
        // Skips entries that were destroyed while waiting in the pool, which Unity's null check
        // reports as false.
        while (!obj && _free.Count > 0)
        {
            obj = _free.Dequeue();
        }
        if (!obj)
        {
            obj = NewObject();
        }

        obj.gameObject.layer = _prefab.gameObject.layer;
        // The reset comes before activation, so OnEnable already sees the recycled state.
        obj.OnRecycle();
        obj.gameObject.SetActive(activated);
        return obj;
    }

    public void Reclaim(QueueObject queueObject)
    {
        queueObject.gameObject.SetActive(false);
        queueObject.transform.parent = null;
        _free.Enqueue((T) queueObject);
    }

    private T NewObject()
    {
        var obj = Object.Instantiate(_prefab);
        obj.name = _prefab.name;
        obj.Queue = this;
        return obj;
    }
}

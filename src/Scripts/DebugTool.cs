using UnityEngine;

/// <summary>Base of the components that only debug scenes hold.</summary>
public abstract class DebugTool : MonoBehaviour
{
    protected virtual void Awake()
    {
    }
}

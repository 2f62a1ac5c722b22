using UnityEngine;

/// <summary>Base of the debugging components that the maps (the terrain debugger) and the bunny prefabs (the bunny and actor testers) hold.</summary>
public abstract class DebugTool : MonoBehaviour
{
    protected virtual void Awake()
    {
    }
}

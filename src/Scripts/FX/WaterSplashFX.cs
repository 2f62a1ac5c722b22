using UnityEngine;

/// <summary>A splash on the water surface, where an actor enters the water.</summary>
public class WaterSplashFX : FX
{
    public void Setup(float time, Vector2 position)
    {
        Begin(time, position);
    }
}

/*
 * Starts a pooled blood effect whose scale is the diameter, twice the radius.
 */
using UnityEngine;

public class BloodFX : FX
{
    public void Setup(float time, Vector2 position, float radius)
    {
        Begin(time, position, 2 * radius);
    }
}

/*
 * Starts the base effect at the given time and position when set up.
 */
using UnityEngine;

public class SpawnFX : FX
{
    public void Setup(float time, Vector2 position)
    {
        Begin(time, position);
    }
}

/*
 * Starts a pooled explosion at a given scale and plays its Sound if an AudioEmitter and a clip
 * exist.
 */
using UnityEngine;

public class ExplosionFX : FX
{
    [SerializeField] protected Sound Sound;

    public void Setup(float time, Vector2 position, float scale)
    {
        Begin(time, position, scale);
        var emitter = GetComponent<AudioEmitter>();
        if (emitter && Sound.AudioClip)
        {
            emitter.Play(Sound);
        }
    }
}

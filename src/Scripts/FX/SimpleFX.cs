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

public class SpawnFX : FX
{
    public void Setup(float time, Vector2 position)
    {
        Begin(time, position);
    }
}

public class BloodFX : FX
{
    public void Setup(float time, Vector2 position, float radius)
    {
        Begin(time, position, 2 * radius);
    }
}

/// <summary>A splash on the water surface; its pool is kept ready.</summary>
public class WaterSplashFX : FX
{
    public void Setup(float time, Vector2 position)
    {
        Begin(time, position);
    }
}

[RequireComponent(typeof(AudioEmitter))]
public class SoundFX : FX
{
    public void Setup(float time, Vector2 position, Sound sound)
    {
        Begin(time, position);
        var emitter = GetComponent<AudioEmitter>();
        emitter.Play(sound);
        Duration = sound.AudioClip ? sound.Delay + sound.AudioClip.length : 0.1f;
    }
}

/*
 * Serializable settings for one clip: volume, a minimum volume below which AudioEmitter skips
 * playback, start offset, delay and looping.
 */
using System;
using UnityEngine;

[Serializable]
public class Sound : ICloneable
{
  public float Volume = 1;
  public float MinVolume;
  public AudioClip AudioClip;
  public float Offset;
  public float Delay;
  public bool Looped;
  
  public Sound(){}

  /// <summary>
  /// Copies every field; the AudioClip reference is shared, not duplicated.
  /// </summary>
  public Sound(Sound other)
  {
    AudioClip = other.AudioClip;
    Volume = other.Volume;
    MinVolume = other.MinVolume;
    Offset = other.Offset;
    Delay = other.Delay;
    Looped = other.Looped;
  }

  #region Misc

  public object Clone()
  {
    return new Sound(this);
  }

  #endregion
}

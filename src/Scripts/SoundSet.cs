/*
 * Serializable group of sounds from which AudioEmitter picks one at random. It also holds the
 * runtime LastPlayedTime and LastAudioEmitter, which are used to throttle repeats within Margin
 * seconds.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundSet : ICloneable
{
  public bool UseFirstSettings = true;
  public float Margin = 0.1f;
  [SerializeField] protected Sound[] Sounds;

  [NonSerialized] public float LastPlayedTime;
  [NonSerialized] public AudioEmitter LastAudioEmitter;
  private Sound _firstCopy;

  public SoundSet(){}

  /// <summary>
  /// Deep-copies the sound array, keeping null entries null, so clones do not share Sound objects.
  /// The runtime fields are copied as they are, and the first-settings copy is rebuilt on demand.
  /// </summary>
  public SoundSet(SoundSet other)
  {
    UseFirstSettings = other.UseFirstSettings;
    Margin = other.Margin;
    LastPlayedTime = other.LastPlayedTime;
    LastAudioEmitter = other.LastAudioEmitter;
    Sounds = new Sound[other.Sounds.Length];
    for (int i = 0; i < Sounds.Length; i++)
    {
      var sound = other.Sounds[i];
      Sounds[i] = (sound != null) ? new Sound(sound) : null;
    }
  }

  #region Functions

  public int Length { get { return Sounds.Length; } }

  public bool IsValid { get { return (Sounds != null) && (Sounds.Length > 0); } }
  
  public Sound this[int i]
  {
    get
    {
      // With UseFirstSettings, every index returns one shared Sound that holds the first entry's
      // settings with index i's clip swapped in. A later call overwrites the clip in an instance
      // returned earlier.
      if (!UseFirstSettings)
      {
        return Sounds[i];
      }
      if (_firstCopy == null)
      {
        _firstCopy = new Sound(Sounds[0]);
      }
      _firstCopy.AudioClip = Sounds[i].AudioClip;
      return _firstCopy;
    }
  }

  public Sound GetRandom()
  {
    return this[(Sounds.Length > 1) ? UnityEngine.Random.Range(0, Sounds.Length) : 0];
  }

  public bool IsSameKind(SoundSet other)
  {
    return Sounds[0].AudioClip == other.Sounds[0].AudioClip;
  }
  
  /// <summary>
  /// Marks the set as just played with no emitter, so PlayRandom still throttles but has no emitter
  /// to raise.
  /// </summary>
  public void TriggerPlayed()
  {
    LastPlayedTime = Time.time;
    LastAudioEmitter = null;
  }

  #endregion
  
  #region Misc

  public object Clone()
  {
    return new SoundSet(this);
  }

  #endregion
}

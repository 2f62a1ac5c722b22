/*
 * Binds the music and effects sliders to the global volume settings at registration.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioSettingsView : BaseSettingsView {
    [SerializeField] private MenuSlider _musicSlider, _effectsSlider;

    protected override void Register()
    {
        Utils.Register(_musicSlider, GlobalSettings.MusicVolume);
        Utils.Register(_effectsSlider, GlobalSettings.EffectsVolume);
    }
}

/*
 * Links sliders and selectors to settings so that UI changes write straight into the setting. Each
 * registration sets the control's range or options and its current value, and adds a listener. It
 * also hands a matching removal to the owning view through the callback given to the constructor.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

/// <summary>
/// Utilities class for settings views in order to bind
/// settings to UI controls.
/// </summary>
public class SettingsViewUtils
{
  private readonly Action<Action> _attachToEvent;

  public SettingsViewUtils(Action<Action> attachToEvent)
  {
    _attachToEvent = attachToEvent;
  }

  private void RegisterSlider(
    MenuSlider slider,
    float? min,
    float? max,
    bool wholeNumbers,
    float value,
    UnityAction<float> listener)
  {
    // The bounds are applied before the value, so the value is not limited by an older range.
    slider.wholeNumbers = wholeNumbers;
    if (min.HasValue) slider.minValue = min.Value;
    if (max.HasValue) slider.maxValue = max.Value;
    slider.value = value;
    // Added after the value is set, so the initial value is not written back into the setting.
    slider.onValueChanged.AddListener(listener);

    _attachToEvent(() => slider.onValueChanged.RemoveListener(listener));
  }

  private void RegisterSelect(
    MenuSelect select,
    int value,
    System.Collections.Generic.IList<string> choices,
    UnityAction<int> listener)
  {
    // Options is set before Current so that Current is clamped to the new list. Both fire
    // ValueChanged before the listener is added.
    select.Options = choices;
    select.Current = value;
    select.ValueChanged.AddListener(listener);

    _attachToEvent(() => select.ValueChanged.RemoveListener(listener));
  }

  public void Register(
    MenuSlider slider,
    Beatbox.SettingModule.FloatSetting setting)
  {
    RegisterSlider(slider, setting.Min, setting.Max,
      false, setting.Get(), setting.Set);
  }

  public void Register(
    MenuSlider slider,
    Beatbox.SettingModule.IntSetting setting)
  {
    // The int cast only drops a fraction, and wholeNumbers keeps the slider on whole values
    // anyway.
    RegisterSlider(slider, setting.Min, setting.Max,
      true, setting.Get(), value => setting.Set((int) value));
  }

  public void Register(
    MenuSelect select,
    Beatbox.SettingModule.IntSetting setting)
  {
    RegisterSelect(select, setting.Get(), setting.Choices, setting.Set);
  }

  public void Register(
    MenuSelect select,
    Beatbox.SettingModule.BoolSetting setting)
  {
    // Index 0 means false and 1 means true, so Choices must list the false option first.
    RegisterSelect(select,
      setting.Get() ? 1 : 0,
      setting.Choices,
      value => setting.Set(value != 0));
  }
}

/*
 * Rebinds the two keyboard layouts, each with its own device filter, button set and binding table.
 * Reset restores both tables.
 */
using UnityEngine;

public class BindKeysView : BaseBindView
{
  [SerializeField] private ButtonSet _keyboard1;
  [SerializeField] private ButtonSet _keyboard2;

  protected override void Associate()
  {
    Associate(DeviceFilter.Keyboard1, _keyboard1, Settings.Keyboard1);
    Associate(DeviceFilter.Keyboard2, _keyboard2, Settings.Keyboard2);
  }

  protected override void ResetToDefaults()
  {
    Settings.Keyboard1.ResetToDefaults();
    Settings.Keyboard2.ResetToDefaults();
  }
}

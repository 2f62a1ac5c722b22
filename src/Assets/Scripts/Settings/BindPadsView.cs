using UnityEngine;

/// <summary>
/// Rebinds a single layout shared by every gamepad through the AnyGamepad filter.
/// </summary>
public class BindPadsView : BaseBindView
{
  [SerializeField] private ButtonSet _gamepad;

  protected override void Associate()
  {
    Associate(DeviceFilter.AnyGamepad, _gamepad, Settings.Gamepad);
  }

  protected override void ResetToDefaults()
  {
    Settings.Gamepad.ResetToDefaults();
  }
}

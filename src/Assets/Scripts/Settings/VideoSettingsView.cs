/*
 * Binds the global video settings found in Awake directly to the video controls. No copy is
 * loaded, so changes act on the shared Settings object.
 */
using UnityEngine;

public class VideoSettingsView : BaseSettingsView
{
  [SerializeField] private MenuSlider _hudSlider;
  [SerializeField] private MenuSelect _resolutionSelect;
  [SerializeField] private MenuSelect _qualitySelect;
  [SerializeField] private MenuSelect _fullScreenSelect;
  [SerializeField] private MenuSelect _vSyncSelect;
  [SerializeField] private MenuSelect _bloodSelect;

  protected override void Register()
  {
    Utils.Register(_hudSlider, GlobalSettings.HudSize);
    Utils.Register(_resolutionSelect, GlobalSettings.Resolution);
    Utils.Register(_qualitySelect, GlobalSettings.Quality);
    Utils.Register(_fullScreenSelect, GlobalSettings.FullScreen);
    Utils.Register(_vSyncSelect, GlobalSettings.VSync);
    Utils.Register(_bloodSelect, GlobalSettings.Blood);
  }
}

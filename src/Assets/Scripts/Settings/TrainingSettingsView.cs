/*
 * Training setup screen that adds a bot count and a bunny choice to the shared game settings. On
 * Submit it starts a game directly with these settings and a new player profile.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TrainingSettingsView : BaseGameSettingsView
{
  [SerializeField] private MenuSlider _botCountSlider;
  [SerializeField] private MenuSelect _bunnySelect;
  [SerializeField] private RandomAIPlayer _aiPrefab;

  public new TrainingSettings Settings
  {
    // The cast holds because CreateSettings below always returns TrainingSettings.
    get { return (TrainingSettings) base.Settings; }
  }

  protected override void Register()
  {
    base.Register();

    Utils.Register(_botCountSlider, Settings.BotCount);
    Utils.Register(_bunnySelect, Settings.BunnyType);
  }

  protected override GameSettings CreateSettings()
  {
    return new TrainingSettings
    {
      AIPrefab = _aiPrefab,
    };
  }

  public override void OnSubmit(BaseEventData eventData)
  {
    // A new profile with default values, not one chosen on a players screen.
    var profile = new PlayerProfile();
    var p = new NewGame.Params(Settings, profile);
    NewGame.Prepare(p);
  }
}

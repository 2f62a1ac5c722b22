using UnityEngine;

/// <summary>
/// Adds the game mode choice, and sends Submit on to the players view instead of back.
/// </summary>
public class GameSettingsView : BaseGameSettingsView
{
  [SerializeField] private MenuSelect _modeSelect;

  protected override void Register()
  {
    base.Register();

    Utils.Register(_modeSelect, Settings.GameMode);
  }

  protected override void GotoView(MainCanvas canvas)
  {
    canvas.GotoView(canvas.PlayersView);
  }
}

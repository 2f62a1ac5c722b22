/*
 * Drives one player's entry on the selection screen through three states: waiting to join,
 * choosing a bunny, and ready. Setup must run first because it stores the PlayerProfile that every
 * label and icon reads. JoinReady moves the slot forward a step and CancelLeave moves it back a
 * step. SetState toggles which labels and icons are visible and points the join/ready icon at the
 * next action. NextBunny and PreviousBunny edit the profile's BunnyType in place, so a caller
 * holding the same profile sees the choice.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry on the player selection menu.
/// </summary>
public class MenuPlayerSlot : MonoBehaviour
{
  /// <summary>
  /// The declaration order matters: the Joined property compares with &gt;=, so Ready must come
  /// after Joined.
  /// </summary>
  private enum State
  {
    Waiting,
    Joined,
    Ready,
  }

  [SerializeField] private Text _bunnyTypeLabel;
  [SerializeField] private Text _readyLabel;
  [SerializeField] private Text _deviceLabel;

  [SerializeField] private BindingIcon _joinReadyIcon;
  [SerializeField] private BindingIcon _previousIcon;
  [SerializeField] private BindingIcon _nextIcon;

  /// <summary>
  /// BunnyType is used directly as an index here, so it must stay in 0..3 or UpdateWithProfile
  /// throws.
  /// </summary>
  public static string[] BunnyNames = new string[]
    {
      "Psycho",
      "Sharpy",
      "Fatty",
      "Bunita",
    };

  private State _state;
  private BindingIcon.Device _device;

  public PlayerProfile Player { get; private set; }

  public bool Joined
  {
    // True for both Joined and Ready, because Ready is declared after Joined in the enum.
    get { return _state >= State.Joined; }
  }

  public bool Ready
  {
    get { return _state == State.Ready; }
  }

  private void Awake()
  {
    SetState(State.Waiting);
  }

  public void Setup(PlayerProfile profile)
  {
    Player = profile;
    // Gamepads get pad icons; every other device is treated as a keyboard.
    _device = Player.Device.IsGamepad ?
      BindingIcon.Device.Gamepad : BindingIcon.Device.Keyboard;
    _previousIcon.SetIcon(MenuContextAction.Previous, _device, Player.DeviceId);
    _nextIcon.SetIcon(MenuContextAction.Next, _device, Player.DeviceId);
  }

  /// <summary>
  /// Each case sets the visibility of every label and icon, so the result does not depend on which
  /// state came before.
  /// </summary>
  private void SetState(State newState)
  {
    switch (newState)
    {
      case State.Waiting:
        // Waiting for the player to join.
        _previousIcon.gameObject.SetActive(false);
        _nextIcon.gameObject.SetActive(false);

        _bunnyTypeLabel.gameObject.SetActive(false);
        _deviceLabel.gameObject.SetActive(true);

        _joinReadyIcon.gameObject.SetActive(true);
        _readyLabel.gameObject.SetActive(true);

        _joinReadyIcon.SetIcon(MenuContextAction.Join, _device, Player.DeviceId);
        _readyLabel.text = "Join";

        UpdateWithProfile();
        break;

      case State.Joined:
        // Selecting a bunny.
        _previousIcon.gameObject.SetActive(true);
        _nextIcon.gameObject.SetActive(true);

        _bunnyTypeLabel.gameObject.SetActive(true);
        _deviceLabel.gameObject.SetActive(true);

        _joinReadyIcon.gameObject.SetActive(true);
        _readyLabel.gameObject.SetActive(true);

        // In Joined the same icon now prompts for Ready, and the previous/next icons are refreshed
        // along with it.
        _joinReadyIcon.SetIcon(MenuContextAction.Ready, _device, Player.DeviceId);
        _previousIcon.SetIcon(MenuContextAction.Previous, _device, Player.DeviceId);
        _nextIcon.SetIcon(MenuContextAction.Next, _device, Player.DeviceId);

        _readyLabel.text = "Ready";

        UpdateWithProfile();
        break;

      case State.Ready:
        // Player is ready; hide bunny selection icons.
        _previousIcon.gameObject.SetActive(false);
        _nextIcon.gameObject.SetActive(false);

        _bunnyTypeLabel.gameObject.SetActive(true);
        _deviceLabel.gameObject.SetActive(true);

        _joinReadyIcon.gameObject.SetActive(true);
        _readyLabel.gameObject.SetActive(true);

        _joinReadyIcon.SetIcon(MenuContextAction.CancelReady, _device, Player.DeviceId);
        _readyLabel.text = "Cancel Ready";

        UpdateWithProfile();
        break;
    }

    // Set after the UI update, but UpdateWithProfile does not read _state, so the order has no
    // effect on the labels.
    _state = newState;
  }

  public void UpdateWithProfile()
  {
    // Throws if BunnyType is outside 0..3.
    _bunnyTypeLabel.text = BunnyNames[Player.BunnyType];

    if (Player.DeviceId == DeviceId.Keyboard1)
    {
      _deviceLabel.text = "Keyboard 1";
    }
    else if (Player.DeviceId == DeviceId.Keyboard2)
    {
      _deviceLabel.text = "Keyboard 2";
    }
    else
    {
      // Gamepad ids are zero-based, so Id 0 is shown as "Gamepad 1".
      _deviceLabel.text =
        string.Format("Gamepad {0}", Player.DeviceId.Value.Id + 1);
    }

    // A detached device is never also marked unsupported, because the detached check wins.
    if (!Player.Device.IsAttached)
    {
      _deviceLabel.text += " (detached)";
    } else if (!Player.Device.IsUsable)
    {
      _deviceLabel.text += " (unsupported)";
    }
  }

  /// <summary>
  /// Changes the selected bunny for this slot.
  /// </summary>
  public void NextBunny()
  {
    // Ignored in Waiting and Ready, so a ready player cannot change bunny without cancelling
    // first.
    if (_state != MenuPlayerSlot.State.Joined) return;
    // With four names, BunnyType 3 becomes Mod(4, 4) = 0, so the choice wraps to the first bunny.
    Player.BunnyType = MathExt.Mod(Player.BunnyType + 1, BunnyNames.Length);
    UpdateWithProfile();
  }

  /// <summary>
  /// Changes the selected bunny for this slot.
  /// </summary>
  public void PreviousBunny()
  {
    if (_state != MenuPlayerSlot.State.Joined) return;
    // From BunnyType 0 the argument is -1, so wrapping to the last bunny depends on MathExt.Mod
    // returning a value in range for negative input.
    Player.BunnyType = MathExt.Mod(Player.BunnyType - 1, BunnyNames.Length);
    UpdateWithProfile();
  }

  public void JoinReady()
  {
    // Does nothing in Ready, which is the last step.
    switch (_state)
    {
      case State.Waiting:
        SetState(State.Joined);
        break;
      case State.Joined:
        SetState(State.Ready);
        break;
    }
  }

  public void CancelLeave()
  {
    // Does nothing in Waiting, so a slot that has not joined stays as it is.
    switch (_state)
    {
      case State.Joined:
        SetState(State.Waiting);
        break;
      case State.Ready:
        SetState(State.Joined);
        break;
    }
  }
}

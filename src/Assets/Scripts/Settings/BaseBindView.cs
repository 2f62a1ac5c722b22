/*
 * Lets the player rebind controls by clicking a button and then pressing the input that should
 * drive it. Each subclass supplies device filters, button sets and binding tables through the
 * abstract Associate. Each button's click then takes input ownership, shows a cancel bar, and
 * after a short frame delay starts polling in Update. The first input pressed replaces that
 * binding and is removed from every other binding on the screen. Escape or Back cancels. Every
 * listener added is paired with a removal on the Exit event, which RunExit fires on re-association
 * and on disable. Sensitivity sliders edit temporary settings, which OnSettingChanged writes back
 * into the binding tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beatbox;
using Beatbox.InputModule;
using Beatbox.SettingModule;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;

using Button = UnityEngine.UI.Button;

public abstract class BaseBindView : MonoBehaviour, BaseSetting.IChangeHandler
{
  /// <summary>
  /// These are found from mouse movement in GetMouseInput rather than by polling, so the polling
  /// loop in Update skips them.
  /// </summary>
  private static readonly InputType[] MouseInput = new InputType[]             
    {
      InputType.MouseYUp,
      InputType.MouseYDown,
      InputType.MouseXLeft,
      InputType.MouseXRight,
    };

  /// <summary>
  /// Collects undo actions, which are listener removals. RunExit runs them and then clears them, so
  /// each removal runs once.
  /// </summary>
  protected event Action Exit;

  private InputBroker _inputBroker;
  protected Settings Settings;
  private ButtonBar _buttonBar;
  private ListenContext _listening;
  private List<Association> _buttons;
  private List<AssociateContext> _devices;
  private SettingsViewUtils _settingsUtils;
  private SettingRegistry _registry;

  private Vector3 _lastMouseInput;

  /// <summary>
  /// One per device, so that the inspector can assign that device's sliders and bind buttons.
  /// </summary>
  [Serializable]
  public class ButtonSet
  {
    public MenuSlider MoveSensitivity;
    public MenuSlider AimSensitivty;
    public Button MoveUp;
    public Button MoveDown;
    public Button MoveLeft;
    public Button MoveRight;
    public Button AimUp;
    public Button AimDown;
    public Button AimLeft;
    public Button AimRight;
    public Button Interact;
    public Button Fire;
    public Button AltFire;
    public Button Reload;
    public Button QuickEquip;
    public Button NextWeapon;
    public Button PrevWeapon;
  }
 
  protected class Association
  {
    public Button Button;
    public BindingTable.Binding Binding;
    public BindingTableSetting Setting;
  }

  protected class ListenContext
  {
    public Association Association;
    public DeviceFilter Filter;
  }

  protected class AssociateContext
  {
    public DeviceFilter Filter;
    public ButtonSet Buttons;
    public BindingTableSetting BindingTable;

    public FloatSetting MoveSensitivity;
    public FloatSetting AimSensitivity;    
  }

  private void Awake()
  {
    _inputBroker = InputBroker.Find();
    Settings = Settings.Find();
    _buttonBar = ButtonBar.Find();
    _settingsUtils = new SettingsViewUtils(
      listener => Exit += listener);
    // Passes this view as the registry's change handler. The temporary sensitivity settings
    // created in Associate come from this registry.
    _registry = new SettingRegistry(false, this);
    _lastMouseInput = Input.mousePosition;
  }

  private void OnEnable()
  {
    _listening = null;
    ReAssociate();
    ResetButtonBar();
  }

  private void Update()
  {
    if (_listening == null)
    {
      // While idle, PadY or F1 resets the bindings to defaults and rebuilds the buttons so that
      // they show the new defaults.
      var state = _inputBroker.GetState(this, DeviceFilter.Any, InputType.PadY, InputType.KeyF1);
      if (state.IsDown)
      {
        ResetToDefaults();
        ReAssociate();
      }
      return;
    }

    // Checked with DeviceFilter.Any before the binding loop, so Escape and Back always cancel and
    // can never be bound.
    if (_inputBroker.GetState(this, DeviceFilter.Any, InputType.PadBack, InputType.KeyEscape).IsDown)
    {
      StopListening(null);
      return;
    }

    var mouse = GetMouseInput();
    if (mouse != InputType.None)
    {
      StopListening(mouse);
      return;
    }

    // The first input found down, in enum order, wins. Only inputs from the listening device
    // filter count.
    foreach (var input in EnumExt.GetValues<InputType>())
    {
      if (MouseInput.Contains(input)) continue;

      var state = _inputBroker.GetState(this, _listening.Filter, input);
      if (state.IsDown)
      {
        StopListening(input);
        return;
      }
    }
  }

  /// <summary>
  /// Reports mouse motion as a direction only for keyboard/mouse bindings. Each call moves
  /// _lastMouseInput, so the motion is measured since the previous frame.
  /// </summary>
  private InputType GetMouseInput()
  {
    var filter = _listening.Filter;
    if (filter.SourceType != InputSource.KeyboardMouse)
    {
      return InputType.None;
    }

    var mouse = Input.mousePosition;
    var diff = mouse - _lastMouseInput;
    _lastMouseInput = mouse;

    var x = diff.x;
    var y = diff.y;
    var absX = Mathf.Abs(x);
    var absY = Mathf.Abs(y);

    // Motion under 0.05 on both axes counts as no input.
    if (absX < 0.05f && absY < 0.05f)
    {
      return InputType.None;
    }

    // The larger axis wins. For example, a delta of (3, -10) gives MouseYDown. A tie such as (4,
    // 4) falls through to X and gives MouseXRight.
    if (absY > absX)
    {
      return y < 0 ? InputType.MouseYDown : InputType.MouseYUp;
    }

    return x < 0 ? InputType.MouseXLeft : InputType.MouseXRight;
  }

  private void OnDisable()
  {
    if (_listening != null)
    {
      // Cancels any bind in progress so that input ownership is released before the listeners are
      // removed.
      StopListening(null);
    }
    RunExit();
  }

  protected void Associate(DeviceFilter filter, ButtonSet buttons, BindingTableSetting table)
  {
    // Sensitivities are copied into temporary settings limited to 0.05–2.0. They reach the table
    // only through OnSettingChanged.
    var context = new AssociateContext
    {
      BindingTable = table,
      Buttons = buttons,
      Filter = filter,
      MoveSensitivity = _registry.Float(
        string.Format("Temp.{0}.MoveSens", table.Name),
        table.Get().MoveSensitivity, 0.05f, 2.0f),
      AimSensitivity = _registry.Float(
        string.Format("Temp.{0}.AimSens", table.Name),
        table.Get().AimSensitivity, 0.05f, 2.0f),
    };
    Associate(context);
  }

  protected void Associate(AssociateContext context)
  {
    var table = context.BindingTable.Get();
    Associate(context, table);
    // Must be recorded here, because OnSettingChanged writes back only to the contexts in
    // _devices.
    _devices.Add(context);

    _settingsUtils.Register(context.Buttons.AimSensitivty, context.AimSensitivity);
    _settingsUtils.Register(context.Buttons.MoveSensitivity, context.MoveSensitivity);
  }

  protected void Associate(AssociateContext context, BindingTable table)
  {
    var buttons = context.Buttons;
    Associate(context, buttons.MoveUp, table.MoveUp);
    Associate(context, buttons.MoveDown, table.MoveDown);
    Associate(context, buttons.MoveLeft, table.MoveLeft);
    Associate(context, buttons.MoveRight, table.MoveRight);

    Associate(context, buttons.AimUp, table.AimUp);
    Associate(context, buttons.AimDown, table.AimDown);
    Associate(context, buttons.AimLeft, table.AimLeft);
    Associate(context, buttons.AimRight, table.AimRight);

    Associate(context, buttons.Interact, table.Interact);
    Associate(context, buttons.Fire, table.Fire);
    Associate(context, buttons.AltFire, table.AltFire);
    Associate(context, buttons.Reload, table.Reload);
    Associate(context, buttons.QuickEquip, table.QuickEquip);

    Associate(context, buttons.NextWeapon, table.NextWeapon);
    Associate(context, buttons.PrevWeapon, table.PrevWeapon);
  }

  protected void Associate(AssociateContext context, Button button, BindingTable.Binding binding)
  {
    var assoc = new Association
    {
      Binding = binding,
      Button = button,
      Setting = context.BindingTable,
    };

    var listener = new UnityEngine.Events.UnityAction(() =>
    {
      StartListening(context.Filter, assoc);
    });

    button.onClick.AddListener(listener);
    // Queues the matching removal, so that ReAssociate and OnDisable do not leave duplicate click
    // listeners on the button.
    Exit += () => button.onClick.RemoveListener(listener);

    _buttons.Add(assoc);
    UpdateButton(assoc);
  }

  private void UpdateButton(Association association)
  {
    // Only the first bound input is shown on the button.
    if (association.Binding.Bound.Count > 0)
    {
      SetBoundLabel(association.Button, association.Binding.Bound[0]);
    }
    else
    {
      SetUnboundLabel(association.Button);
    }
  }

  private void SetLabel(Button button, string label)
  {
    var text = button.GetComponentInChildren<UnityEngine.UI.Text>();
    if (text != null)
    {
      text.text = label;
    }
  }

  private void SetBoundLabel(Button button, InputType input)
  {
    // Uses the enum value's LabelAttribute when it has one, otherwise the enum name.
    var attribute = input.GetAttribute<LabelAttribute>();
    SetLabel(button, attribute == null ? input.ToString() : attribute.Label);
  }

  private void SetUnboundLabel(Button button)
  {
    SetLabel(button, "<unbound>");
  }

  private void StartListening(DeviceFilter filter, Association association)
  {
    // If another owner holds input, the click is ignored and the button keeps its label.
    if (!_inputBroker.TakeOwnership(this))
    {
      return; // Can't take ownership right now.
    }

    _buttonBar.SetButtons(new ButtonBar.Spec
      {
        Action = MenuContextAction.CancelBinding,
        Position = ButtonBar.Position.Middle,
      });

    SetLabel(association.Button, "<press button>");

    var context = new ListenContext
    {
      Filter = filter,
      Association = association,
    };
    // _listening stays null until the coroutine finishes, so Update keeps treating the view as
    // idle during the delay.
    StartCoroutine(StartListening(context));
  }

  private IEnumerator StartListening(ListenContext context)
  {
    // HACK. InputBroker either takes ownership on the next frame or
    // two frames from now.

    yield return null;
    yield return null;
    yield return null;

    // Resets the mouse baseline so that movement before listening began is not taken as a binding.
    _lastMouseInput = Input.mousePosition;
    _listening = context;
  }

  private void StopListening(InputType? newInput)
  {
    var context = _listening;
    _listening = null;

    if (newInput != null)
    {
      // _buttons holds every device's associations, so on the keys view one key cannot stay bound
      // on both keyboards at once.
      foreach (var other in _buttons)
      {
        if (other.Binding.Bound.Contains(newInput.Value))
        {
          other.Binding.Bound.Remove(newInput.Value);
          other.Setting.Notify();
          UpdateButton(other);
        }
      }

      // The binding keeps exactly one input: the new one replaces all of its previous inputs.
      context.Association.Binding.Bound.Clear();
      context.Association.Binding.Bound.Add(newInput.Value);
      context.Association.Setting.Notify();
    }

    // Also runs on cancel, to replace "<press button>" with the unchanged binding.
    UpdateButton(context.Association);
    _inputBroker.ReleaseOwnership(this);

    ResetButtonBar();
    // Puts focus back on the button that was being rebound.
    EventSystem.current.SetSelectedGameObject(context.Association.Button.gameObject);
  }

  private void ResetButtonBar()
  {
    // Needs a MenuView on the same object.
    _buttonBar.SetButtons(GetComponent<MenuView>().InitialBar);
  }

  private void ReAssociate()
  {
    // Drops the listeners from the previous pass before building new lists, so buttons are never
    // wired twice.
    RunExit();
    _buttons = new List<Association>();
    _devices = new List<AssociateContext>();
    Associate();
  }

  protected abstract void Associate();
  protected abstract void ResetToDefaults();

  private void RunExit()
  {
    if (Exit != null) Exit();
    Exit = null;
  }

  /// <summary>
  /// Ignores which setting changed. Every device's table gets both of its sensitivities copied
  /// back, and is then saved and notified.
  /// </summary>
  public void OnSettingChanged(BaseSetting setting)
  {
    foreach (var context in _devices)
    {
      var table = context.BindingTable.Get();
      table.MoveSensitivity = context.MoveSensitivity.Get();
      table.AimSensitivity = context.AimSensitivity.Get();
      context.BindingTable.Save();
      context.BindingTable.Notify();
    }
  }
}

/*
 * Shows the input glyph for one menu action on a sibling KeyIcon, for either the keyboard or the
 * gamepad. SetIcon only records the action, the device and an optional device id, and marks the
 * icon dirty. The next Update then works out the glyph once: it prefers the first input bound in
 * that device's binding table and otherwise uses a fixed default for the device. It then clears
 * the dirty flag until SetIcon is called again.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(KeyIcon))]
public class BindingIcon : MonoBehaviour
{
    public enum Device { Keyboard, Gamepad }

    private KeyIcon _icon;
    private Settings _settings;
    private MenuContextAction _actionType = MenuContextAction.Confirm;
    private Device _device;
    private DeviceId? _deviceId;
    /// <summary>
    /// Stays true until Update has pushed a glyph to the KeyIcon; every path through Update ends in
    /// Set(InputType), which clears it.
    /// </summary>
    private bool _dirty;

    private void Awake()
    {
        _icon = GetComponent<KeyIcon>();
        _settings = Singleton<Settings>.Find();
        _dirty = true;
    }

    public void SetIcon(MenuContextAction actionType, Device device, DeviceId? deviceId = null)
    {
        _actionType = actionType;
        _device = device;
        _deviceId = deviceId;
        _dirty = true;
    }

    private void Update()
    {
        if (!_dirty)
            return;

        _icon.Input = InputType.None;

        // Without a device id there is no table, so Cancel and Submit fall back to their defaults,
        // and the actions handled after the first switch show nothing.
        BindingTable table = _deviceId != null ? Settings.GetBindingTable(_deviceId.Value, _settings) : null;
        switch (_actionType) {
        case MenuContextAction.Back:
        case MenuContextAction.Cancel:
            Set(table?.Cancel, InputType.PadB, InputType.KeyEscape);
            return;
        case MenuContextAction.Select:
        case MenuContextAction.Confirm:
            Set(table?.Submit, InputType.PadA, InputType.KeyEnter);
            return;
        // These actions ignore the table and always use the fixed defaults.
        case MenuContextAction.BackSpecial:
        case MenuContextAction.CancelBinding:
            Set(null, InputType.PadBack, InputType.KeyEscape);
            return;
        case MenuContextAction.ResetToDefaults:
            Set(null, InputType.PadY, InputType.KeyF1);
            return;
        }
        if (table == null) {
            Set(InputType.None);
            return;
        }
        // Ready, CancelReady and Join have no fallback, so an empty binding shows no glyph.
        switch (_actionType) {
        case MenuContextAction.Ready:
            Set(table.Submit, InputType.None, InputType.None);
            return;
        case MenuContextAction.CancelReady:
            Set(table.Cancel, InputType.None, InputType.None);
            return;
        case MenuContextAction.Join:
            Set(table.Submit, InputType.None, InputType.None);
            return;
        case MenuContextAction.Previous:
        case MenuContextAction.Next:
            break;
        default:
            Set(InputType.None);
            return;
        }

        // Previous and Next show the first input bound to move left or right; an empty binding
        // leaves None.
        var left = InputType.None;
        var right = InputType.None;
        // first one only for now
        if (table.MoveLeft.Bound.Count > 0)
            left = table.MoveLeft.Bound[0];
        if (table.MoveRight.Bound.Count > 0)
            right = table.MoveRight.Bound[0];

        switch (_actionType) {
        case MenuContextAction.Previous:
            Set(left);
            break;
        case MenuContextAction.Next:
            Set(right);
            break;
        default:
            Set(InputType.None);
            break;
        }
    }

    /// <summary>
    /// Uses the first bound input when the binding has any; otherwise picks the gamepad or keyboard
    /// fallback by the device given to SetIcon. For example, a null Cancel binding on Gamepad gives
    /// PadB.
    /// </summary>
    private void Set(BindingTable.Binding binding,
                     InputType padFallback = InputType.None, InputType keyFallback = InputType.None)
    {
        if (binding != null && binding.Bound.Count > 0)
            Set(binding.Bound[0]);
        else
            Set(_device == Device.Gamepad ? padFallback : keyFallback);
    }

    private void Set(InputType button)
    {
        _icon.Input = button;
        _dirty = false;
    }
}

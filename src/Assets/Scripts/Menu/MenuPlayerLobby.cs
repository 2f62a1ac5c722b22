/*
 * Gives each input device that InputBroker reports its own player slot. Each frame it reads that
 * device's bindings to switch bunny, join or ready, and cancel or leave. While enabled it owns the
 * broker's input. The device map is rebuilt on each enable, and slot objects are destroyed on
 * disable. A game is prepared once at least two joined players are all ready.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MenuPlayerLobby : MonoBehaviour {
    /// <summary>
    /// Holds per-device lobby state. The filter limits every input read to this device and its
    /// source type.
    /// </summary>
    private class Device {
        public readonly DeviceId Id;
        public readonly BoundAxisState BunnyChange;
        public readonly ScalarInputState Join, Cancel;
        public readonly MenuPlayerSlot Slot;
        public readonly DeviceFilter Filter;

        /// <summary>
        /// Used to step on the edge: holding left or right changes the bunny once, and the axis
        /// must return to zero before it changes again.
        /// </summary>
        public bool WasZero;

        public Device(DeviceId id, BaseInputDevice device, MenuPlayerSlot slot) {
            Slot = slot;
            Id = id;
            WasZero = true;
            BunnyChange = new BoundAxisState();
            Join = new ScalarInputState();
            Cancel = new ScalarInputState();
            Filter = new DeviceFilter(id, device.SourceType);
        }
    }

    [SerializeField] MenuPlayerSlot _slotTemplate;
    [SerializeField] GridLayoutGroup _slotGrid;
    [SerializeField] GameSettingsView _settingsView;

    InputBroker _inputBroker;
    Dictionary<DeviceId, Device> _devices;

    private void Awake() {
        _inputBroker = InputBroker.Find();
        _slotTemplate.gameObject.SetActive(false);
    }

    private void OnEnable() {
        _inputBroker.TakeOwnership(this);
        // A fresh map means slots are created again from the broker's devices on the next Update.
        _devices = new Dictionary<DeviceId, Device>();
    }

    private void OnDisable() {
        _inputBroker.ReleaseOwnership(this);
        foreach (var slot in _devices.Values) {
            Destroy(slot.Slot.gameObject);
        }
    }

    private void Update() {
        // Back or Escape from any device leaves the lobby and skips the rest of this frame.
        if (_inputBroker.GetState(this, DeviceFilter.Any, InputType.PadBack, InputType.KeyEscape).IsDown) {
            GetComponentInParent<MainCanvas>().GotoPreviousView();
            return;
        }

        UpdateSlots();
        UpdateInput();

        // For example, two joined and both ready prepares a game, while three joined with two
        // ready does nothing. One player alone never starts a game.
        var joined = _devices.Values.Where(s => s.Slot.Joined).ToArray();
        if (joined.Length > 1 && joined.All(s => s.Slot.Ready)) {
            var profiles = joined.Select(s => s.Slot.Player).ToArray();
            var settings = _settingsView.Settings;
            NewGame.Prepare(new NewGame.Params(settings, profiles));
        }
    }

    private void UpdateSlots() {
        foreach (var pair in _inputBroker.Devices) {
            var id = pair.Key;
            var device = pair.Value;

            // A device gets a slot the first time it is listed; after that only its profile is
            // refreshed.
            if (!_devices.ContainsKey(id)) {
                CreateSlot(id, device);
            }

            _devices[id].Slot.UpdateWithProfile();
        }
    }

    private void UpdateInput() {
        foreach (var device in _devices.Values) {
            var slot = device.Slot;
            // Bindings are looked up each frame per device, so rebinding takes effect at once.
            var bindings = Settings.GetBindingTable(device.Id);

            device.BunnyChange.UpdateWithBinding(_inputBroker, this, device.Filter, bindings.MoveLeft, bindings.MoveRight);
            device.Join.UpdateWithBinding(_inputBroker, this, device.Filter, bindings.Submit);
            device.Cancel.UpdateWithBinding(_inputBroker, this, device.Filter, bindings.Cancel);

            if (!device.BunnyChange.IsZero && device.WasZero) {
                device.WasZero = false;
                // A negative axis value, from MoveLeft, selects the previous bunny; anything else
                // nonzero selects the next one.
                if (device.BunnyChange.Value < 0)
                    slot.PreviousBunny();
                else
                    slot.NextBunny();
            } else if (device.BunnyChange.IsZero) {
                device.WasZero = true;
            }

            if (device.Join.IsDown) {
                slot.JoinReady();
            }
            if (device.Cancel.IsDown) {
                slot.CancelLeave();
            }
        }
    }

    /// <summary>
    /// Clones the inactive template and sets local scale back to one, since SetParent with
    /// worldPositionStays adjusts it to the grid. The clone is activated only after Setup has
    /// received its profile.
    /// </summary>
    private void CreateSlot(DeviceId id, BaseInputDevice device) {
        var instance = Instantiate(_slotTemplate.gameObject);
        var profile = new PlayerProfile(id, device);
        instance.name = string.Format("Slot {0}", id);
        instance.transform.SetParent(_slotGrid.gameObject.transform, true);
        instance.GetComponent<RectTransform>().localScale = Vector3.one;

        _devices[id] = new Device(id, device, instance.GetComponent<MenuPlayerSlot>());
        _devices[id].Slot.Setup(profile);

        instance.gameObject.SetActive(true);
    }
}

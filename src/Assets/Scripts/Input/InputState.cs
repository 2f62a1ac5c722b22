/*
 * Owns the dictionary of input devices. On Awake it registers two keyboards and then pads for
 * device ids 0 to 3, and every frame it asks each registered device to refresh its status.
 * InputBroker reads the same dictionary through its Devices property.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputState : MonoBehaviour
{
    public Dictionary<DeviceId, BaseInputDevice> Devices { get; private set; }

    private void Awake()
    {
        Devices = new Dictionary<DeviceId, BaseInputDevice>();
        
        // Reset input axes to ensure no initial weirdness.
        Input.ResetInputAxes();

        // Attach keyboard.
        AttachKeyboard(DeviceId.Keyboard1, InputSource.KeyboardMouse);
        AttachKeyboard(DeviceId.Keyboard2, InputSource.KeyboardOnly);

        // Discover pads for the remaining device slots.
        DiscoverDevices();
        UpdateDevices();
    }

    private void Update()
    {
        UpdateDevices();
    }
    
    private void UpdateDevices()
    {
        foreach (var device in Devices.Values)
        {
            device.UpdateStatus();
        }
    }

    private void DiscoverDevices()
    {
        var maxDevices = 4;
        for (var i = 0; i < maxDevices; i++)
        {
            var id = new DeviceId(i);
            // Ids already taken, for instance by a keyboard, are skipped, so a pad never replaces
            // an earlier device.
            if (!Devices.ContainsKey(id))
            {
                // XInput is Windows only; elsewhere the joystick mappings read the pads.
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                    AttachXInputPad(id);
                else
                    AttachJoystick(id);
            }
        }
    }

    private void AttachKeyboard(DeviceId id, InputSource sourceType)
    {
        AttachDevice(id, new KeyboardMouseInputDevice(id, sourceType));
    }
    
    private void AttachJoystick(DeviceId id)
    {
        AttachDevice(id, new GamepadInputDevice(id));
    }
    
    private void AttachDevice(DeviceId id, BaseInputDevice device)
    {
        // The device is refreshed before insertion so it already has a status when queries first
        // see it. The indexer replaces any device stored under the same id.
        device.UpdateStatus();
        Devices[id] = device;
    }
    
    private void AttachXInputPad(DeviceId id)
    {
        AttachDevice(id, new XInputDevice(id));
    }
}

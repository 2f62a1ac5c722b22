/*
 * Selects input devices by an optional id and an optional source type. A null criterion accepts
 * every device, so Any matches all of them and AnyGamepad checks only the source type.
 */
using System.Collections.Generic;

public class DeviceFilter
{
    public readonly DeviceId? Id;
    public readonly InputSource? SourceType;

    public DeviceFilter(DeviceId? id = null, InputSource? sourceType = null)
    {
        Id = id;
        SourceType = sourceType;
    }
    
    public static readonly DeviceFilter Any = new DeviceFilter();

    public static readonly DeviceFilter Keyboard1 = new DeviceFilter(DeviceId.Keyboard1, InputSource.KeyboardMouse);

    public static readonly DeviceFilter Keyboard2 = new DeviceFilter(DeviceId.Keyboard2, InputSource.KeyboardOnly);
    
    public static readonly DeviceFilter AnyGamepad = new DeviceFilter(null, InputSource.Pad);
    
    public bool Matches(DeviceId id, BaseInputDevice device)
    {
        // Every criterion that is set must hold: Keyboard1 accepts a device only if its id is
        // Keyboard1 and its source is KeyboardMouse.
        var match = true;
        if (Id != null)
        {
            match = id == Id.Value;
        }
        
        if (SourceType != null)
        {
            match = match && device.SourceType == SourceType.Value;
        }

        return match;
    }
    
    /// <summary>
    /// Lets the filter serve directly as a LINQ predicate over the device dictionary.
    /// </summary>
    public bool Matches(KeyValuePair<DeviceId, BaseInputDevice> pair)
    {
        return Matches(pair.Key, pair.Value);
    }
}

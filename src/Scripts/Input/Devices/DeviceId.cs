/*
 * Wraps an integer id with value equality, so ids work as dictionary keys and compare with == and
 * !=. Keyboard halves use the negative ids -1 and -2, and every other id prints as a pad counted
 * from one.
 */
using System;

/// <summary>
/// Identifies an input device: pads 0-3, and the two keyboard halves.
/// </summary>
public struct DeviceId : IEquatable<DeviceId>
{
    public static readonly DeviceId Keyboard1 = new DeviceId(-1);
    public static readonly DeviceId Keyboard2 = new DeviceId(-2);

    private readonly int _id;

    public DeviceId(int id)
    {
        _id = id;
    }

    public int Id
    {
        get { return _id; }
    }

    public bool Equals(DeviceId other)
    {
        return _id == other._id;
    }

    public override bool Equals(object obj)
    {
        return obj is DeviceId && Equals((DeviceId) obj);
    }

    public override int GetHashCode()
    {
        return _id;
    }

    public static bool operator ==(DeviceId a, DeviceId b)
    {
        return a._id == b._id;
    }

    public static bool operator !=(DeviceId a, DeviceId b)
    {
        return a._id != b._id;
    }

    public override string ToString()
    {
        if (this == Keyboard1)
        {
            return "Keyboard 1";
        }
        if (this == Keyboard2)
        {
            return "Keyboard 2";
        }
        // Pad ids start at 0, so id 0 prints as Gamepad 1.
        return string.Format("Gamepad {0}", _id + 1);
    }
}

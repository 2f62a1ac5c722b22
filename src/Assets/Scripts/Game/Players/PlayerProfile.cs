/// <summary>
/// One player's input choice and bunny type: either bound to a single device, with a filter for
/// that device and its source type, or unbound, with a filter that accepts any device.
/// </summary>
public class PlayerProfile
{
	public readonly DeviceId? DeviceId;

	public readonly BaseInputDevice Device;

	public readonly DeviceFilter Filter;

	public int BunnyType;

	public PlayerProfile(DeviceId deviceId, BaseInputDevice device)
	{
		this.DeviceId = deviceId;
		this.Device = device;
		this.BunnyType = 0;
		this.Filter = new DeviceFilter(this.DeviceId, device.SourceType);
	}

	public PlayerProfile()
	{
		this.DeviceId = null;
		this.Device = null;
		this.BunnyType = 0;
		this.Filter = DeviceFilter.Any;
	}
}

namespace Evtero.Input
{
	/// <summary>
	/// One pointer contact at one moment. ScreenLocation is where the device reported it;
	/// Location starts there and is moved into scene coordinates by the touch translators. Time
	/// is the device's timestamp in milliseconds.
	/// </summary>
	public class Touch
	{
		public readonly TouchDeviceType DeviceType;
		public readonly bool IsPrimary;
		public readonly uint TouchId;
		public readonly Point ScreenLocation;
		public Point Location;
		public readonly long Time;

		public Touch(TouchDeviceType deviceType, bool isPrimary, uint touchId, Point position, long timestamp)
		{
			DeviceType = deviceType;
			IsPrimary = isPrimary;
			TouchId = touchId;
			ScreenLocation = position;
			Location = position;
			Time = timestamp;
		}

		public override string ToString() => $"Touch {TouchId} at {Location} ({Time} ms)";
	}
}

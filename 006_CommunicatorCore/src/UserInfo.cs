/*
 * Most members are public fields, but sessionId and the two graphics members are auto-properties,
 * which matters to any serialiser or reflection code that treats fields and properties
 * differently. The class has no logic or validation, so each value is whatever the code that fills
 * it sets.
 */
namespace Communicator.Core
{
	/// <summary>
	/// Player session data. Coordinate values use substitute types so they serialise without
	/// Evtero.
	/// </summary>
	public class UserInfo
	{
		public string userDbId;
		public string userSnId;

		public string mail;
		public string firstName;
		public string lastName;
		public string clientVersion;
		public int level;
		public double balance;
		public double experience;
		public string sessionId { get; set; }
		public LoginMode loginMode;
		public string deviceId;
		public string deviceName;
		public int clientTypeId;
		public int platformId;
		public string platformType;

		public string loginRequestUdid;
		public string loginRequestGuid;
		public string loginRequestOuid;
		public string loginRequestAdvertiserId;
		public string loginRequestAndroidId;
		public string loginRequestVendorId;

		public string serverUrl;
		public SizeSubstitute graphicDisplaySize { get; set; }
		public RectangleSubstitute graphicCoordinateSystem { get; set; }
    }
}

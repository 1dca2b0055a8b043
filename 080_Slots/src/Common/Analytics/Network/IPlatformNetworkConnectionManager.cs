namespace Slots.Common.Analytics.Network
{
	/// <summary>
	/// The kind of connection the analytics events name ("Wi-Fi", "4G", ...; empty when unknown).
	/// </summary>
	public interface IPlatformNetworkConnectionManager
	{
		string GetNetworkType();
	}
}

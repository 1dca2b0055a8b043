namespace Telrania.Purchases.GooglePlay.Models {
    /// <summary>
    /// Disconnected is 0, so a default value reads as not connected.
    /// </summary>
    public enum ConnectionState {
        /** Play market services service connection status. */
        Disconnected = 0,
        Connecting,
        Connected,
        Closed
    }
}

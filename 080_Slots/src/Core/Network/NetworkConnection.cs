namespace Core.Network
{
    /// <summary>
    /// How the device reaches the network; None when it does not.
    /// </summary>
    public enum NetworkConnection
    {
        None,
        Wifi,
        Mobile,
        Ethernet
    }
}

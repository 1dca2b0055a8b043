namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// The client edition a device reports for each connection mode (standalone, social network, ElleZo).
    /// </summary>
    public enum ClientType
    {
        S2S_GP,
        S2S_GP_FB,
        NPS_GP
    }
}

namespace ZALVETIA.Common.UI.Model.Rooms
{
    /// <summary>
    /// The lobby screen's rooms (the lobby itself, the golden and the seasonal rooms), each built by
    /// its room builder.
    /// </summary>
    public interface IRoomsManager
    {
    }
}

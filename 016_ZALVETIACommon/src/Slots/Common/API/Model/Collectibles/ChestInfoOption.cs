namespace Slots.Common.API.Model.Collectibles
{
    /// <summary>
    /// A chest that the duplicate page offers for the user's stars; nothing reads a member of it.
    /// </summary>
    public class ChestInfoOption
    {
    }
}

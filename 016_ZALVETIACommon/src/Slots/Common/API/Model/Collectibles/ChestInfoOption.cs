namespace Slots.Common.API.Model.Collectibles
{
    /// <summary>
    /// A chest that the duplicate page offers for the user's stars; nothing in the first commit reads a member of it.
    /// </summary>
    public class ChestInfoOption
    {
    }
}

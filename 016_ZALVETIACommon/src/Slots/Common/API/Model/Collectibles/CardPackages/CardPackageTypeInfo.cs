namespace Slots.Common.API.Model.Collectibles.CardPackages
{
    /// <summary>
    /// A kind of collectibles' card package (a chest): its type and name.
    /// </summary>
    public class CardPackageTypeInfo
    {
        public int TypeId { get; set; }

        public string Name { get; set; }
    }
}

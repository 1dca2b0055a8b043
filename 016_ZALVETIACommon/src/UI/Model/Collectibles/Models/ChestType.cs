namespace ZALVETIA.Common.UI.Model.Collectibles.Models
{
    /// <summary>
    /// What a chest popup's button offers: to look at the collection, or to convert stars into the chest (available, forced, disabled, disabled with its tooltip).
    /// </summary>
    public enum ChestType
    {
        CheckCollection,
        ConvertAvailable,
        ConvertForced,
        ConvertDisable,
        ConvertDisableWithTooltip
    }
}

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    /// <summary>
    /// The star converter's chest that the popup's convert button offers.
    /// </summary>
    public class ChestStarConverterInfo
    {
        public int StarConverterChestType { get; set; }
    }
}

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider
{
    /// <summary>
    /// The sticky icons' tags (as the icons config keys them): the scatters by colour, their giant
    /// forms and the chests.
    /// </summary>
    public class Slot409StickyIconsNameConvention
    {
        public string ScatterGreen => "scatter_green";
        public string ScatterBlue => "scatter_blue";
        public string ScatterWhite => "scatter_white";
        public string ScatterGreenGiant => "scatter_green_giant";
        public string ScatterBlueGiant => "scatter_blue_giant";
        public string ScatterWhiteGiant => "scatter_white_giant";
        public string BrownChest => "brown_chest";
        public string BlackChest => "black_chest";
        public string WhiteChest => "white_chest";
    }
}

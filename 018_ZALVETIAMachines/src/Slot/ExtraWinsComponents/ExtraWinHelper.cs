namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    /// <summary>The kinds of extra win a spin's answer names (its winType), as the big and mega win components read them.</summary>
    public static class ExtraWinHelper
    {
        public static bool IsBigWin(string winType)
        {
            return winType == BigWinComponent.BigWinType || winType == BigWinComponent.BigWinAndDustType;
        }

        public static bool IsMegaWin(string winType)
        {
            return winType == MegaWinComponent.MegaWinType;
        }
    }
}

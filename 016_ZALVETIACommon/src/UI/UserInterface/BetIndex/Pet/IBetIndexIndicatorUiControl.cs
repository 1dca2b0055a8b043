namespace ZALVETIA.Common.UI.UserInterface.BetIndex.Pet
{
    /// <summary>
    /// A bet index indicator shown by a machine (the pet's treats for the bet played); no member of
    /// it is called through the contract yet.
    /// </summary>
    public interface IBetIndexIndicatorUiControl
    {
    }
}

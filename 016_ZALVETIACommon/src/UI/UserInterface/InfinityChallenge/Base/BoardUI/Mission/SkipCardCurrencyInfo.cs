namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission
{
    /// <summary>
    /// What buying skip cards costs, as the mission popup's buy state shows it: the cards a
    /// purchase gives and their price.
    /// </summary>
    public class SkipCardCurrencyInfo
    {
        public int CardsAmount { get; set; }

        public double Cost { get; set; }
    }
}

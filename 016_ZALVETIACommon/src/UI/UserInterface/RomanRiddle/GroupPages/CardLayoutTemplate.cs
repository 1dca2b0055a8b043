namespace ZALVETIA.Common.UI.UserInterface.RomanRiddle.GroupPages
{
    /// <summary>
    /// The layouts an album group's page lays its cards out in, by the numbers the server gives
    /// them (card count and ace places).
    /// </summary>
    public enum CardLayoutTemplate
    {
        LayoutType30 = 30,
        LayoutType40 = 40,
        LayoutType50 = 50,
        LayoutType60 = 60,
        LayoutType111 = 111,
        LayoutType112 = 112,
        LayoutType120 = 120,
        LayoutType121 = 121,
        LayoutType130 = 130,
        LayoutType141 = 141,
        LayoutType151 = 151,
        LayoutType171 = 171,
        LayoutType172 = 172
    }
}

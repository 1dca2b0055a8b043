/*
 * Kingdom identifiers, with StarConverter at 0 and the four kingdoms numbered 1 to 4.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon
{
    public enum KingdomType
    {
        StarConverter = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4
    }
}

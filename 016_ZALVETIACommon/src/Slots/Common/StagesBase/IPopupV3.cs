namespace Slots.Common.StagesBase
{
    /// <summary>
    /// The V3 popup as the stage-based screens name it: the lobby's V3 popup under this namespace.
    /// </summary>
    public interface IPopupV3<T> : ZALVETIA.Common.UserInterface.Popups.IPopupV3<T>
    {
    }
}

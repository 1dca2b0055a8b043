using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon
{
    /// <summary>
    /// The control factory of the collectibles albums: builds controls from the album's own scene
    /// resources, as IUiControlFactory does from the lobby's.
    /// </summary>
    public interface ICollectiblesControlFactory : IUiControlFactory
    {
    }
}

using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.GameIconFactory
{
    /// <summary>
    /// Builds machine icons from the icon scenes that come packaged with the game (the icon type's
    /// text and the game sub type id fill the scene's name); TryCreateAndInitialize gives null for a
    /// machine whose icon is not packaged.
    /// </summary>
    public interface IGameIconUiControlFactory : IUiControlFactory
    {
    }
}

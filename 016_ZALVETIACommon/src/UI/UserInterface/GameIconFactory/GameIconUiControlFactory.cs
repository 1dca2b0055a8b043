using ContentSystem;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.GameIconFactory
{
    /// <summary>
    /// The program's factory of the machines' icons: the control factory over the content the
    /// game's icons come packaged in, so a machine whose icon scene is not there gets none.
    /// </summary>
    public class GameIconUiControlFactory : UiControlFactory, IGameIconUiControlFactory
    {
        public GameIconUiControlFactory(IContentProvider contentProvider) : base(contentProvider)
        {
        }
    }
}

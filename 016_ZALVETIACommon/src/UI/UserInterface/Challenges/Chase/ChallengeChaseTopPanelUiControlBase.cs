using JetBrains.Annotations;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    /// <summary>
    /// The top panel that a chase's popup shows in its TopPanelHolder; the chase factory creates
    /// the concrete one of the running chase.
    /// </summary>
    public abstract class ChallengeChaseTopPanelUiControlBase : UiControl
    {
        protected ChallengeChaseTopPanelUiControlBase([NotNull] AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}

using JetBrains.Annotations;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    /// <summary>
    /// A checkpoint on a chase's progress bar; the chase factory creates the concrete one of the
    /// running chase inside the holder that it is given.
    /// </summary>
    public abstract class ChallengeChaseProgressBarCheckpointUiControlBase : UiControl
    {
        protected ChallengeChaseProgressBarCheckpointUiControlBase([NotNull] AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}

/*
 * Abstract UI control over a scene root node; each derived class decides how its tooltip is shown
 * and hidden.
 */
using JetBrains.Annotations;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    public abstract class ChallengeChaseDoublePhoenixTooltipUiControlBase : UiControl
    {
        protected ChallengeChaseDoublePhoenixTooltipUiControlBase([NotNull] AbstractNode rootNode) : base(rootNode)
        {
        }

        public abstract void Show();
        public abstract void Hide();
    }
}

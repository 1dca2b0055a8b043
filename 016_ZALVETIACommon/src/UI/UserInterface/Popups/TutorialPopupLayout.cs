/*
 * A tutorial popup that can take layout-based centering, orientation-change and scaling behaviors.
 * Each AttachBehavior overload registers the behavior with AddOwnership and then attaches it to
 * the popup.
 */
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UI.Model.SceneBehaviors;
using Evtero.Scene.V3;
using Slots.Common.Scene;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public class TutorialPopupLayout<TPage, TResult> : TutorialPopupBase<TPage, TResult>
        , ISceneBehaviorTarget<CenterOnScreenLayoutBehavior>
        , ISceneBehaviorTarget<ChangeOrientationLayoutBehavior>
        , ISceneBehaviorTarget<ScalableLayoutBehavior>
        where TPage: ScrollItemUiControl
    {
        protected TutorialPopupLayout(ContainerNode node, ScreenManager screenManager, ITutorialPageFactory pageFactory)
            : base(node, screenManager, pageFactory)
        {
        }

        public void AttachBehavior(CenterOnScreenLayoutBehavior behavior)
        {
            // Ownership is registered before the behavior attaches itself to this popup.
            AddOwnership(behavior);
            behavior.AttachTo(this);
        }

        public void AttachBehavior(ChangeOrientationLayoutBehavior behavior)
        {
            // Same sequence as the centering overload: AddOwnership first, then AttachTo.
            AddOwnership(behavior);
            behavior.AttachTo(this);
        }

        public void AttachBehavior(ScalableLayoutBehavior behavior)
        {
            // The scaling behavior follows the same order: register ownership, then attach.
            AddOwnership(behavior);
            behavior.AttachTo(this);
        }
    }
}

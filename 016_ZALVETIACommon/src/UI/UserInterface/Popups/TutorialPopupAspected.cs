/*
 * A tutorial popup that produces no result (Unit) and can take centering and orientation-change
 * behaviors.
 */
using ZALVETIA.Common.Model.SceneBehaviors;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.MVC;
using Evtero.Scene.V3;
using Slots.Common.Scene;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public class TutorialPopupAspected<TPage> : TutorialPopupBase<TPage, Unit>
        , ISceneBehaviorTarget<CenterOnScreenBehavior>
        , ISceneBehaviorTarget<ChangeOrientationBehavior>
        where TPage: ScrollItemUiControl
    {
        protected TutorialPopupAspected(ContainerNode node, ScreenManager screenManager, ITutorialPageFactory pageFactory)
            : base(node, screenManager, pageFactory)
        {
        }

        public void AttachBehavior(CenterOnScreenBehavior behavior)
        {
            // The behavior is registered with AddOwnership before it is attached to this popup.
            AddOwnership(behavior);
            behavior.AttachTo(this);
        }

        public void AttachBehavior(ChangeOrientationBehavior behavior)
        {
            // Same sequence as the centering overload: register ownership first, then attach.
            AddOwnership(behavior);
            behavior.AttachTo(this);
        }
    }
}

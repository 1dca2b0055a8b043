/*
 * Shows a two-row summary popup of hit and shield counts, with a close button driven by an "up"
 * state event. InitializeComponents resolves nodes from the loaded scene and takes the shield and
 * hit texts from inside their own row containers. InitData then writes the counts into those
 * texts, so it depends on that lookup having run.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using JetBrains.Annotations;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.Model.DragonRun.Popups
{
    [SceneResource("DragonRun/HitSummaryPopup/hitSummary_1.object", SceneAspect.Portrait)]
    public class DragonRunHitSummaryShieldsPopup : PopupV3Layout<Unit>
    {
        protected BitmapTextNode _stepTxt;

        protected BitmapTextNode _stepAmount;

        protected ButtonNode _closeBtn;

        protected RenderStatesNode _secondLine;

        protected RenderStatesNode _firstLine;

        protected BitmapTextNode _shieldTxt;

        protected BitmapTextNode _shieldAmount;

        protected BitmapTextNode _hitTxt;

        protected BitmapTextNode _hitAmount;

        public DragonRunHitSummaryShieldsPopup(ContainerNode root) : base(root)
        {
        }

        public void InitData(int hits, int shields)
        {
            _hitAmount.TextLineRenderer.Text = hits.ToString();
            // Only counts above one append "s" to the scene's label, so 3 hits reads as the label
            // plus "s" while 1 or 0 keeps it as loaded. The append repeats on every call.
            _hitTxt.TextLineRenderer.Text += hits > 1 ? "s" : string.Empty;
            _shieldAmount.TextLineRenderer.Text = shields.ToString();
            _shieldTxt.TextLineRenderer.Text += shields > 1 ? "s" : string.Empty;
        }

        public static class States
        {
            public const string Up = "up";
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            _stepTxt = _sceneObject.FindById<BitmapTextNode>("stepTxt");
            _stepAmount = _sceneObject.FindById<BitmapTextNode>("stepAmount");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _secondLine = _sceneObject.FindById<RenderStatesNode>("secondLine");
            _firstLine = _sceneObject.FindById<RenderStatesNode>("firstLine");
            // The shield texts are looked up under the second row and the hit texts under the
            // first, so the ids must exist inside those containers, not just somewhere in the
            // scene.
            _shieldTxt = _secondLine.FindById<BitmapTextNode>("shieldTxt");
            _shieldAmount = _secondLine.FindById<BitmapTextNode>("shieldAmount");
            _hitTxt = _firstLine.FindById<BitmapTextNode>("hitTxt");
            _hitAmount = _firstLine.FindById<BitmapTextNode>("hitAmount");

            // Base initialization runs after all fields are assigned.
            base.InitializeComponents();
        }
    }
}

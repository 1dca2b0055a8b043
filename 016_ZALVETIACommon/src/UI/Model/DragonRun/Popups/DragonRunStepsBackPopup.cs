/*
 * Shows a popup with a hit-count row and a step-count row, plus a close button driven by an "up"
 * state event. InitializeComponents finds the step texts inside the second row and the hit texts
 * inside the first. InitData fills those texts, so it has to run after that lookup.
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
    [SceneResource("DragonRun/HitSummaryPopup/hitSummary_2.object", SceneAspect.Portrait)]
    public class DragonRunStepsBackPopup : PopupV3Layout<Unit>
    {
        protected BitmapTextNode _shieldTxt;

        protected BitmapTextNode _shieldAmount;

        protected ButtonNode _closeBtn;

        protected RenderStatesNode _secondLine;

        protected RenderStatesNode _firstLine;

        protected BitmapTextNode _stepTxt;

        protected BitmapTextNode _stepAmount;

        protected BitmapTextNode _hitTxt;

        protected BitmapTextNode _hitAmount;


        public DragonRunStepsBackPopup(ContainerNode root) : base(root)
        {
        }

        public void InitData(int hits, int steps)
        {
            _hitAmount.TextLineRenderer.Text = hits.ToString();
            // A count of 2 or more appends "s" to the label loaded from the scene, while 0 and 1
            // leave it as it is. Because the text is appended, each call adds to whatever the
            // label currently holds.
            _hitTxt.TextLineRenderer.Text += hits > 1 ? "s" : string.Empty;
            _stepAmount.TextLineRenderer.Text = steps.ToString();
            _stepTxt.TextLineRenderer.Text += steps > 1 ? "s" : string.Empty;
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
            _shieldTxt = _sceneObject.FindById<BitmapTextNode>("shieldTxt");
            _shieldAmount = _sceneObject.FindById<BitmapTextNode>("shieldAmount");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _secondLine = _sceneObject.FindById<RenderStatesNode>("secondLine");
            _firstLine = _sceneObject.FindById<RenderStatesNode>("firstLine");
            // In this popup the step row is the second container, whereas in the three-row summary
            // steps sit in the third, so these ids must match this scene's own layout.
            _stepTxt = _secondLine.FindById<BitmapTextNode>("stepTxt");
            _stepAmount = _secondLine.FindById<BitmapTextNode>("stepAmount");
            _hitTxt = _firstLine.FindById<BitmapTextNode>("hitTxt");
            _hitAmount = _firstLine.FindById<BitmapTextNode>("hitAmount");

            base.InitializeComponents();
        }
    }
}

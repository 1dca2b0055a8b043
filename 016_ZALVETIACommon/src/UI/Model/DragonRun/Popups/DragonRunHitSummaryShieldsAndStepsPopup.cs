/*
 * Fills a portrait popup with three count rows (hits, shields and steps) and lets its close button
 * be driven through an "up" state event. InitializeComponents resolves the close button and the
 * three row containers from the loaded scene, then finds each row's label and amount text inside
 * its own row, so the rows have to be resolved before their children. InitData writes straight
 * into those nodes, so it must run after that lookup.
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
    [SceneResource("DragonRun/HitSummaryPopup/hitSummary_3.object", SceneAspect.Portrait)]
    public class DragonRunHitSummaryShieldsAndStepsPopup : PopupV3Layout<Unit>
    {
        protected ButtonNode _closeBtn;

        protected RenderStatesNode _thirdLine;

        protected RenderStatesNode _secondLine;

        protected RenderStatesNode _firstLine;

        protected BitmapTextNode _stepTxt;

        protected BitmapTextNode _stepAmount;

        protected BitmapTextNode _shieldTxt;

        protected BitmapTextNode _shieldAmount;

        protected BitmapTextNode _hitTxt;

        protected BitmapTextNode _hitAmount;

        public DragonRunHitSummaryShieldsAndStepsPopup(ContainerNode root) : base(root)
        {
        }

        /// <summary>
        /// Initializes popup with hits, steps and shields count.
        /// </summary>
        /// <param name="hits">amount of hits</param>
        /// <param name="steps">amount of steps</param>
        /// <param name="shields">amount of shields</param>
        public void InitData(int hits, int steps, int shields)
        {
            _hitAmount.TextLineRenderer.Text = hits.ToString();
            // The plural suffix is appended to the label text the scene already holds. A count of
            // 2 gives the loaded label plus "s", while 0, 1 and negative counts leave it
            // unchanged, and each further call appends again to the current text.
            _hitTxt.TextLineRenderer.Text += hits > 1 ? "s" : string.Empty;
            _stepAmount.TextLineRenderer.Text = steps.ToString();
            _stepTxt.TextLineRenderer.Text += steps > 1 ? "s" : string.Empty;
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
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _thirdLine = _sceneObject.FindById<RenderStatesNode>("thirdLine");
            _secondLine = _sceneObject.FindById<RenderStatesNode>("secondLine");
            _firstLine = _sceneObject.FindById<RenderStatesNode>("firstLine");
            // Step nodes are searched under the third row, shield nodes under the second and hit
            // nodes under the first, so moving or renaming a row in the scene changes where these
            // lookups land.
            _stepTxt = _thirdLine.FindById<BitmapTextNode>("stepTxt");
            _stepAmount = _thirdLine.FindById<BitmapTextNode>("stepAmount");
            _shieldTxt = _secondLine.FindById<BitmapTextNode>("shieldTxt");
            _shieldAmount = _secondLine.FindById<BitmapTextNode>("shieldAmount");
            _hitTxt = _firstLine.FindById<BitmapTextNode>("hitTxt");
            _hitAmount = _firstLine.FindById<BitmapTextNode>("hitAmount");

            // Base initialization runs only after every field above has been assigned.
            base.InitializeComponents();
        }
    }
}

/*
 * Plays the random multiplier feature. Initialize moves the "multiplier" badge onto a placeholder
 * bridge with the highest DrawOrder. StartAnimation fills the badge text, places it beside the
 * footer's total win, and runs a video alongside a timed sequence. That sequence shows the badge,
 * counts the footer win up from the unmultiplied amount to the final amount, hides the badge and
 * unloads the video. Initialize must run before StartAnimation, which uses the nodes it finds.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysMonkeyMultipliersAnimation: WildMonkeysAnimationBase
    {
        /// <summary>
        /// Milliseconds from the start of the feature until "show" is posted to the badge; the
        /// count-up then lasts INCREMENTING_DIGIT_ACTION_DURATION milliseconds.
        /// </summary>
        private const int SHOW_MULTIPLIER_DELAY = 4250;
        private const int INCREMENTING_DIGIT_ACTION_DURATION = 500;
        
        private const string FEATURE_SCENE_PATH = "slot/features/multiplier.object";
        private const string FEATURE_VIDEO_ID = "gorila_multiplier_video";
        
        private readonly WildMonkeysFooter _footer;
        private ControlNode _multiplier; 
        private BitmapTextNode _multiplierText;

        public WildMonkeysMonkeyMultipliersAnimation(LoadContext context, SpinStopFooter footer) : base(context)
        {
            _footer = (WildMonkeysFooter) footer;
        }

        public void Initialize()
        {
            _multiplier = _gameScene.FindById<ControlNode>("multiplier");
            _multiplierText = _gameScene.FindById<BitmapTextNode>("multiplier_txt");
            (_multiplier.Children[0] as RenderStatesNode).RenderStates.BlendState = _multiplier.RenderSupport.BlendStatesManager.AlphaBlend;
            
            // Reparented onto a placeholder bridge and given int.MaxValue, so no sibling there can
            // have a higher DrawOrder.
            _gameScene.CreatePlaceholderBridge().AddChild(_multiplier);
            _multiplier.DrawOrder = int.MaxValue;
        }

        public Task StartAnimation(SpinResponse response)
        {
            // Text and position are set before the action starts, so the badge is ready when
            // "show" is posted 4250 ms in.
            SetMultiplierText(response);
            CorrectMultiplierPosition();
            // The badge hold time is read from the "show" state's enter action now, while the
            // sequence is built. The count-up therefore begins once that enter animation has had
            // its full duration. The spin button hold and the video run alongside the whole
            // sequence.
            return StartActionAsync(_gameScene, new ParallelInterval(GetHoldSpinButtonAction(), ShowVideoActions(FEATURE_SCENE_PATH, FEATURE_VIDEO_ID),
                new SequenceInterval(
                    new EmptyIntervalAction(SHOW_MULTIPLIER_DELAY),
                    new FuncIntervalAction(() => _multiplier.PostStateMachineEvent("show")),
                    new EmptyIntervalAction(_multiplier.StateMachine.FindStateById("show").EnterAction.DurationInMilliseconds),
                    GetTotalWinAnimation(response.WinAmount, response.RandomEventMultiplier),
                    new FuncIntervalAction(() => _multiplier.PostStateMachineEvent("default")),
                    new FuncIntervalAction(UnLoadVideoScene))));
        }

        /// <summary>
        /// Counts from the win divided by the multiplier up to the full win over 500 ms, pushing
        /// each value into the footer. With integer division, a win of 1000 at x3 starts at 333 and
        /// ends at 1000. A multiplier of zero would divide by zero, but the calling component only
        /// runs this for multipliers above 1.
        /// </summary>
        private AbstractIntervalAction GetTotalWinAnimation(long winAmount, long randomEventMultiplier)
        {
            var playerWinInerpolation = new InterpolateIntervalAction<long>()
                .WithParameters(INCREMENTING_DIGIT_ACTION_DURATION, 
                    winAmount/randomEventMultiplier,
                    winAmount,
                    (x1,x2,amount) => MathHelper.LinearInterpolation(x1,x2,amount));
            playerWinInerpolation.ValueChange += v => _footer.SetWin(v);
            return playerWinInerpolation;
        }

        private void SetMultiplierText(SpinResponse response)
        {
            // Shows, for example, "x3" for a multiplier of 3.
            _multiplierText.TextRenderer.Text = string.Format("x{0}", response.RandomEventMultiplier);
        }
        
        protected override void CorrectVideoPosition(GameComponent videoScene)
        {
            videoScene.CenterSceneFullPosition();
        }

        private void CorrectMultiplierPosition()
        {
            // Puts the badge at the total win's world position, shifted right by 70% of its width:
            // 140 units for a field 200 wide. The position is recomputed on every start, so it
            // follows the current footer layout.
            _multiplier.TransformModel.Position = _footer.TotalWin.TransformModel.WorldTransform.Position +
                                                 new Vector2D(_footer.TotalWin.BoundingRect.Width*0.7f, 0);
        }
    }
}

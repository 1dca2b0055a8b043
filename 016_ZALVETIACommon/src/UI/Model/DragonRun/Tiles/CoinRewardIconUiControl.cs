/*
 * Shows a coin reward icon on a board tile and plays its reward animation with the amount written
 * on it. AnimateAsync writes the shortened amount, posts the reward event to the control node and
 * clears the text once that task completes. The number is therefore visible only while the reward
 * state runs.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tiles
{
    [SceneResource("DragonRun/Boards/coins.object", SceneAspect.Portrait)]
    [NotUniquePerMoment(39)]
    public class CoinRewardIconUiControl : UiControl
    {
        protected BitmapTextNode _coinsRewardTxt;

        protected ControlNode _controlRewards;

        protected SpriteNode _coin;

        public CoinRewardIconUiControl(AbstractNode root)
            : base(root)
        {
        }

        public async Task AnimateAsync(long coinsCount)
        {
            // The amount is shortened with arguments 4 and 1 rather than printed in full.
            _coinsRewardTxt.TextRenderer.Text = coinsCount.ToShortenedString(4, 1);
            await _controlRewards.PostStateMachineEventAsync(States.Reward);
            // The clear runs only after the awaited reward task completes, so if that task never
            // finishes the text stays.
            _coinsRewardTxt.TextLineRenderer.Text = string.Empty;
        }

        public static class States
        {
            public const string Init = "init";

            public const string Reward = "reward";
        }

        /// <summary>
        /// These send their events directly without awaiting, unlike AnimateAsync, and leave the
        /// amount text untouched.
        /// </summary>
        public void ControlRewards_Init()
        {
            _controlRewards.StateMachine.SendEvent(States.Init);
        }

        public void ControlRewards_Reward()
        {
            _controlRewards.StateMachine.SendEvent(States.Reward);
        }

        protected override void InitializeComponents()
        {
            _controlRewards = _sceneObject.FindById<ControlNode>("controlRewards");
            _coin = _controlRewards.FindById<SpriteNode>("coin");
            _coinsRewardTxt = _controlRewards.FindById<BitmapTextNode>("coinsRewardTxt");

            base.InitializeComponents();
        }
    }
}

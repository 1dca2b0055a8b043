/*
 * Fills a milestone reward popup with a coin amount and, optionally, a chest element placed in the
 * same formula layout. InitializeComponents walks down the scene from the formula node to its
 * layout holder and then to the coins text. Both InitializeRewardData overloads write into those
 * nodes afterwards, so they need that lookup to have run.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using JetBrains.Annotations;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Ext;
using Evtero.Utils;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.Model.DragonRun.Popups
{
    [DynamicSceneResource("DragonRun/MilestonePopup/milestoneBoard_{3}.object", SceneAspect.Portrait)]
    public class DragonRunMilestoneRewardPopup : PopupV3Layout<Unit>
    {
        protected ButtonNode _closeBtn;

        protected RenderStatesNode _formula;

        protected LinearLayoutGroupNode _formulaHolder;

        protected BitmapTextNode _coinsReward;

        private readonly char COINS_SYMBOL = '@';

        public DragonRunMilestoneRewardPopup(ContainerNode rootNode)
            : base(rootNode)
        {
        }

        public void InitializeRewardData(long coins)
        {
            // The coins-only form writes the symbol followed by the full comma-separated amount,
            // with no plus sign.
            _coinsReward.TextLineRenderer.Text = $"{COINS_SYMBOL}{coins.ToCommaSeparatedString()}";
        }

        public void InitializeRewardData(long coins, LayoutElementUiControl chestReward)
        {            
            // The chest is inserted at index 0 of the layout group, ahead of the coins text, so
            // the layout places it first. Calling this overload again inserts another element.
            _formulaHolder.InsertLayoutElementAsChild(0, chestReward);
            // With a chest present the amount is prefixed with "+" and shortened with argument 4
            // instead of being comma-separated.
            _coinsReward.TextLineRenderer.Text = $"+{COINS_SYMBOL}{coins.ToShortenedString(4)}";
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
            _formula = _sceneObject.FindById<RenderStatesNode>("formula");
            _formulaHolder = _formula.FindById<LinearLayoutGroupNode>("formulaHolder");
            _coinsReward = _formulaHolder.FindById<BitmapTextNode>("coinsReward");

            base.InitializeComponents();
        }
    }
}

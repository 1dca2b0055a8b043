/*
 * Backs the mini-game benefit popup. Initialize takes a reward type and an amount, writes the
 * amount into one of two text nodes, and switches the rewardType node's state machine to the
 * matching visual state. The collect button closes the popup. InitializeComponents resolves every
 * node field by walking down from card to rewardType to the text nodes, and OnInitialize attaches
 * the click handler, so Initialize and the state methods rely on both having run. The States
 * constants are the event names the state machines receive.
 */
using ZALVETIA.Common.UI.Model.Reward;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Ext;
using Evtero.Scene.V3.Layout;
using Evtero.Fsm;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame
{
    [DynamicSceneResource("{FourKingdoms}/MiniGameBenefitPopup/scene.object")]
    public class MiniGameBenefitPopupUiControl : PopupV3Layout<Unit>
    {
        /// <summary>
        /// Event names sent to the card, collect button and rewardType state machines; each value
        /// is passed unchanged to SendEvent, so renaming one changes which scene event is fired.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";

            public const string Up = "up";
            public const string Dis = "dis";
            
            public const string Empty = "empty";
            public const string Coins = "coins";
            public const string ExpressLobbyBonus = "express_lobby_bonus";
            public const string BoostMode = "boost_mode";
            public const string TripleXp = "triple_xp";
            public const string QuadXp = "quad_xp";
            public const string DoubleFriendsGifts = "double_friends_gifts";
            public const string Cashback = "cashback";
            public const string MegaBonus = "mega_bonus";
            public const string UpgradedBoardPrize = "upgraded_board_prize";
        }

        protected ControlNode _card;
        protected ButtonNode _collectBtn;
        protected ControlNode _rewardType;
        protected BitmapTextNode _coinsAmountTxt;
        protected BitmapTextNode _durationAmountTxt;

        public MiniGameBenefitPopupUiControl(ContainerNode node) : base(node) {}

        protected override void OnInitialize()
        {
            base.OnInitialize();
			
            // Clicking collect only calls Close; the handler does nothing else.
            _collectBtn.Clicked += () => { Close(); };
        }

        /// <summary>
        /// Text formatting and state choice are two separate switches. Coins writes a
        /// comma-separated value into the coins text. Every other type writes amount.ToString()
        /// into the duration text, including types that get no visual state below; for example, 30
        /// becomes "30".
        /// </summary>
        public void Initialize(RewardType rewardType, double amount)
        {
            switch (rewardType)
            {
                case RewardType.Coins:
                    _coinsAmountTxt.TextRenderer.Text = amount.ToCommaSeparatedString();
                    break;
                default:
                    _durationAmountTxt.TextRenderer.Text = amount.ToString();
                    break;
            }

            // Maps reward types to rewardType events; MegaBonus, CashbackWizard and UltraBoostMe
            // all share the mega_bonus state. Any other value sends no event, so the node keeps
            // its previous state, and RewardType_Empty and RewardType_UpgradedBoardPrize are
            // reached only by direct calls.
            switch (rewardType)
            {
                case RewardType.Coins:
                    RewardType_Coins();
                    break;
                case RewardType.TripleXp:
                    RewardType_TripleXp();
                    break;
                case RewardType.QuadXp:
                    RewardType_QuadXp();
                    break;
                case RewardType.BoostMe:
                    RewardType_BoostMode();
                    break;
                case RewardType.ExpressBonus:
                    RewardType_ExpressLobbyBonus();
                    break;
                case RewardType.DoubleGifts:
                    RewardType_DoubleFriendsGifts();
                    break;
                case RewardType.Cashback:
                    RewardType_Cashback();
                    break;
                case RewardType.MegaBonus:
                case RewardType.CashbackWizard:
                case RewardType.UltraBoostMe:
                    RewardType_MegaBonus();
                    break;
            }
        }

        /// <summary>
        /// Card_Show and Card_Hide drive the card node, which is the parent of the collect button
        /// and the reward visuals.
        /// </summary>
        public void Card_Show()
        {
            _card.StateMachine.SendEvent(States.Show);
        }

        public void Card_Hide()
        {
            _card.StateMachine.SendEvent(States.Hide);
        }

        /// <summary>
        /// Up and Dis are the only collect button events defined for this popup.
        /// </summary>
        public void CollectBtn_Up()
        {
            _collectBtn.StateMachine.SendEvent(States.Up);
        }

        public void CollectBtn_Dis()
        {
            _collectBtn.StateMachine.SendEvent(States.Dis);
        }

        public void RewardType_Empty()
        {
            _rewardType.StateMachine.SendEvent(States.Empty);
        }

        public void RewardType_Coins()
        {
            _rewardType.StateMachine.SendEvent(States.Coins);
        }

        public void RewardType_ExpressLobbyBonus()
        {
            _rewardType.StateMachine.SendEvent(States.ExpressLobbyBonus);
        }

        public void RewardType_BoostMode()
        {
            _rewardType.StateMachine.SendEvent(States.BoostMode);
        }

        public void RewardType_TripleXp()
        {
            _rewardType.StateMachine.SendEvent(States.TripleXp);
        }

        public void RewardType_QuadXp()
        {
            _rewardType.StateMachine.SendEvent(States.QuadXp);
        }

        public void RewardType_DoubleFriendsGifts()
        {
            _rewardType.StateMachine.SendEvent(States.DoubleFriendsGifts);
        }

        public void RewardType_Cashback()
        {
            _rewardType.StateMachine.SendEvent(States.Cashback);
        }

        public void RewardType_MegaBonus()
        {
            _rewardType.StateMachine.SendEvent(States.MegaBonus);
        }

        public void RewardType_UpgradedBoardPrize()
        {
            _rewardType.StateMachine.SendEvent(States.UpgradedBoardPrize);
        }

        protected override void InitializeComponents()
        {
            // Each lookup searches under a node found on an earlier line, so the order matters:
            // moving a child lookup above its parent would search from a field that is still null.
            _card = _sceneObject.FindById<ControlNode>("card");
            _collectBtn = _card.FindById<ButtonNode>("collectBtn");
            _rewardType = _card.FindById<ControlNode>("rewardType");
            _coinsAmountTxt = _rewardType.FindById<BitmapTextNode>("coinsAmountTxt");
            _durationAmountTxt = _rewardType.FindById<BitmapTextNode>("durationAmountTxt");

            base.InitializeComponents();
        }
    }
}

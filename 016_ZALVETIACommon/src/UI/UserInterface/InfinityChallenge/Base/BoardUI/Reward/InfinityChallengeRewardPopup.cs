/*
 * Binds the reward popup scene's nodes and turns the base class's abstract steps into state
 * machine events. The root node takes regular, mega and hide; the reward type node takes info and
 * one state per reward type; the info text node takes the same type names for their descriptions.
 * The base class reaches the scroll bar, text nodes and info holders through the overriding
 * properties. OnInitialize wires the collect, claim and start buttons to the base class's own
 * handlers. Steps that return a task post their event and end when its state has played.
 */
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.Model.Challenges.Infinity;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Reward
{
    /// <summary>
    /// The board challenges' reward popup: its regular or mega look, the reward type's state and
    /// its info text (each a state of its node, named as the type), the collect, claim, start,
    /// info and back buttons, the coins' collect video, and its background from the board game's
    /// assets. Scene path and node names in the error popup's form.
    /// </summary>
    [DynamicSceneResource("{InfinityCommon}/RewardPopup/sceneRewardPopup.object")]
    public class InfinityChallengeRewardPopup : InfinityChallengeRewardPopupBase
    {
        /// <summary>
        /// InitializeComponents sets all of these through id lookups. The subscriptions and state
        /// methods below use them without checks, except _bgHolder, which InitializeDynamicAssets
        /// checks for null.
        /// </summary>
        protected ControlNode _sceneRewardPopup;
        protected ContainerNode _bgHolder;
        protected ControlNode _rewardType;
        protected ControlNode _infoText;
        protected ControlNode _infoTextHolder;
        protected ContainerNode _scrollbar;
        protected BitmapTextNode _rewardValue;
        protected BitmapTextNode _coinsAmountTxt;
        protected BitmapTextNode _durationAmountTxt;
        protected ControlNode _coinsCollectVideo;
        protected ButtonNode _collectBtn;
        protected ButtonNode _claimBtn;
        protected ButtonNode _startBtn;
        protected ButtonNode _infoBtn;
        protected ButtonNode _backBtn;

        public InfinityChallengeRewardPopup(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// These hand the bound nodes to the base class, which works on them without knowing their
        /// ids. InfoText is the info text ControlNode exposed as a ContainerNode.
        /// </summary>
        protected override ContainerNode Scrollbar => _scrollbar;
        protected override BitmapTextNode RewardValue => _rewardValue;
        protected override BitmapTextNode CoinsAmountTxt => _coinsAmountTxt;
        protected override BitmapTextNode DurationAmountTxt => _durationAmountTxt;
        protected override ControlNode InfoTextHolder => _infoTextHolder;
        protected override ContainerNode InfoText => _infoText;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The info button has no handler of its own: it only switches the reward type node to
            // its info state. Collect, claim, start and back go to the base class's handlers.
            _collectBtn.Clicked += CollectButtonClicked;
            _claimBtn.Clicked += ClaimButtonClicked;
            _startBtn.Clicked += StartButtonClicked;
            _infoBtn.Clicked += RewardTypeInfo;
            _backBtn.Clicked += OnBackButtonClicked;
        }

        public void InitializeDynamicAssets(RewardPopupDynamicAssets assets)
        {
            // Nothing happens when no assets are given or the scene has no bgHolder node.
            // Otherwise the assets' popup background becomes bgHolder's single child.
            if (assets == null || _bgHolder == null)
                return;

            assets.SetSingleChild(assets.PopupBackground, _bgHolder);
        }

        /// <summary>
        /// Ends when the popup's hide state has played.
        /// </summary>
        protected override Task ClosePopupAsync(InfinityChallengeRewardType rewardType) =>
            _sceneRewardPopup.PostStateMachineEventAsync("hide");

        /// <summary>
        /// The task ends when the video node's show state has played, so a caller that awaits it
        /// goes on only after the coins video has shown.
        /// </summary>
        protected override Task CoinsCollectVideoShowAsync() => _coinsCollectVideo.PostStateMachineEventAsync("show");

        /// <summary>
        /// Regular and mega are the looks of the popup root, so they go to the root node and not to
        /// the reward type node.
        /// </summary>
        protected override void SceneRewardPopupMega() => _sceneRewardPopup.StateMachine.SendEvent("mega");

        protected override void SceneRewardPopupRegular() => _sceneRewardPopup.StateMachine.SendEvent("regular");

        /// <summary>
        /// This is reached from the info button as well as from the base class.
        /// </summary>
        protected override void RewardTypeInfo() => _rewardType.StateMachine.SendEvent("info");

        /// <summary>
        /// Each reward type is a state of the reward type node, named as the type. Coins has a
        /// state here but no matching info text state below.
        /// </summary>
        protected override void RewardTypeBoostMode() => _rewardType.StateMachine.SendEvent("boostMode");
        protected override void RewardTypeCoins() => _rewardType.StateMachine.SendEvent("coins");
        protected override void RewardTypeDoubleFriendsGifts() => _rewardType.StateMachine.SendEvent("doubleFriendsGifts");
        protected override void RewardTypeExpressLobbyBonus() => _rewardType.StateMachine.SendEvent("expressLobbyBonus");
        protected override void RewardTypeQuadXp() => _rewardType.StateMachine.SendEvent("quadXp");
        protected override void RewardTypeSkipMissionCard() => _rewardType.StateMachine.SendEvent("skipMissionCard");
        protected override void RewardTypeTripleXp() => _rewardType.StateMachine.SendEvent("tripleXp");
        protected override void RewardTypeCashback() => _rewardType.StateMachine.SendEvent("cashback");
        protected override void RewardTypeCashbackWizard() => _rewardType.StateMachine.SendEvent("cashbackWizard");
        protected override void RewardTypeUltraBoostMe() => _rewardType.StateMachine.SendEvent("ultraBoostMe");
        protected override void RewardTypeMegaBonus() => _rewardType.StateMachine.SendEvent("megaBonus");

        /// <summary>
        /// These send the same type names to the info text node, choosing which description the
        /// info holder shows.
        /// </summary>
        protected override void BoostModeInfoState() => _infoText.StateMachine.SendEvent("boostMode");
        protected override void DoubleFriendsGiftsInfoState() => _infoText.StateMachine.SendEvent("doubleFriendsGifts");
        protected override void ExpressLobbyBonusInfoState() => _infoText.StateMachine.SendEvent("expressLobbyBonus");
        protected override void QuadXpInfoState() => _infoText.StateMachine.SendEvent("quadXp");
        protected override void SkipMissionCardInfoState() => _infoText.StateMachine.SendEvent("skipMissionCard");
        protected override void TripleXpInfoState() => _infoText.StateMachine.SendEvent("tripleXp");
        protected override void CashbackInfoState() => _infoText.StateMachine.SendEvent("cashback");
        protected override void CashbackWizardInfoState() => _infoText.StateMachine.SendEvent("cashbackWizard");
        protected override void UltraBoostMeInfoState() => _infoText.StateMachine.SendEvent("ultraBoostMe");
        protected override void MegaBonusInfoState() => _infoText.StateMachine.SendEvent("megaBonus");

        protected override void InitializeComponents()
        {
            // The root is found first, and most nodes are searched under it. The reward value,
            // coins amount and duration texts are searched only inside the reward type node, and
            // the info text only inside its holder, so moving them elsewhere in the scene breaks
            // these lookups.
            _sceneRewardPopup = _sceneObject.FindById<ControlNode>("sceneRewardPopup");
            _bgHolder = _sceneRewardPopup.FindById<ContainerNode>("bgHolder");
            _rewardType = _sceneRewardPopup.FindById<ControlNode>("rewardType");
            _infoTextHolder = _sceneRewardPopup.FindById<ControlNode>("infoTextHolder");
            _infoText = _infoTextHolder.FindById<ControlNode>("infoText");
            _scrollbar = _sceneRewardPopup.FindById<ContainerNode>("scrollbar");
            _rewardValue = _rewardType.FindById<BitmapTextNode>("rewardValue");
            _coinsAmountTxt = _rewardType.FindById<BitmapTextNode>("coinsAmountTxt");
            _durationAmountTxt = _rewardType.FindById<BitmapTextNode>("durationAmountTxt");
            _coinsCollectVideo = _sceneRewardPopup.FindById<ControlNode>("coinsCollectVideo");
            _collectBtn = _sceneRewardPopup.FindById<ButtonNode>("collectBtn");
            _claimBtn = _sceneRewardPopup.FindById<ButtonNode>("claimBtn");
            _startBtn = _sceneRewardPopup.FindById<ButtonNode>("startBtn");
            _infoBtn = _sceneRewardPopup.FindById<ButtonNode>("infoBtn");
            _backBtn = _sceneRewardPopup.FindById<ButtonNode>("backBtn");
            // Base initialization runs only after every field above is set.
            base.InitializeComponents();
        }
    }
}

/*
 * Shows the popup that appears when an Infinity Challenge board is finished, along with the set of
 * downloaded images it uses. CompleteBoardDynamicAssets adds its own "completeLogo" key to the
 * asset names of its base. Initialize stores the reward, the asset set and a fixed table of six
 * board types, then places the images into their holders. InitializePopupState should be called
 * after that: it picks one of five title animations at random, writes the board name and coin
 * total, and switches the root to the challenge-completed state on the last board. Everything else
 * is a named event sent to a scene node's state machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Models;
using Slots.Common.Scene.Resources;
using Slots.Common.Utils;
using Random = System.Random;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardComplete
{
    /// <summary>
    /// Asset set for this popup; it adds one logo to whatever its base already downloads.
    /// </summary>
    public class CompleteBoardDynamicAssets : InfinityCommonDynamicAssetsBase
    {
        public WebImageNode CompleteLogo
        {
            // Looks the image up under the string that String() yields for the enum member. That
            // string is the key GetAllAssetNames reports.
            get { return GetAsset(AssetName.CompleteLogo); }
        }
        
        private enum AssetName
        {
            [Value("completeLogo")] CompleteLogo
        }

        /// <summary>
        /// Shared lookup for every AssetName member; GetAssetV3 comes from the base class.
        /// </summary>
        private WebImageNode GetAsset(AssetName name)
        {
            return GetAssetV3(name.String());
        }
        
        protected override string[] GetAllAssetNames()
        {
            string[] baseAssetNames = base.GetAllAssetNames();
            // Enum.GetValues lists every AssetName member, so adding a member with a [Value] key
            // is enough to have it requested.
            string[] thisAssetsArray = ((AssetName[])System.Enum.GetValues(typeof(AssetName))).
                Select(asset => asset.String()).ToArray();
            // Union puts this class's keys first and drops duplicates, so a key the base already
            // lists appears only once.
            string[] totalAssets = thisAssetsArray.Union(baseAssetNames).ToArray();
            return totalAssets;
        }

        public CompleteBoardDynamicAssets(Evtero.Game game, Slots.Common.API.IDynamicAssetsService assetsService) 
            : base(game, assetsService)
        {
        }
    }
    [SceneResource("InfinityCommon/BoardCompletePopup/sceneBoardCompletePopup.object")]
    public class InfinityChallengeBoardCompletePopup : InfinityChallengeBoardCompletePopupBase
    {
        public override event Action OkButtonClicked;

        /// <summary>
        /// Starts empty, so calling InitializePopupState before Initialize fails on the index
        /// lookup with ArgumentOutOfRangeException.
        /// </summary>
        private List<InfinityChallengeBoardType> _boardTypes = new List<InfinityChallengeBoardType>();
        /// <summary>
        /// May be null; AssignAssets then leaves all holders untouched.
        /// </summary>
        private CompleteBoardDynamicAssets _assets;

        protected ControlNode _sceneBoardCompletePopupRoot;
        protected ControlNode _boardCompletePopup;
        protected ContainerNode _bgHolder;
        protected ButtonNode _okBtn;
        protected BitmapTextNode _boardNameTxt;
        protected BitmapTextNode _challengeCompleteTxt;
        protected ControlNode _boardCompleteText;
        protected ContainerNode _boardCompleteHolder;
        protected ContainerNode _challengeCompleteHolder;
        protected ControlNode _rewardLine;
        protected ControlNode _coinsThrow;
        protected BitmapTextNode _rewardTxt;
        protected ContainerNode _benefitHolder;
        
        public override ContainerNode BenefitHolder
        {
            get { return _benefitHolder; }
        }

        protected override BitmapTextNode RewardTxt
        {
            get { return _rewardTxt; }
        }

        public override bool IsRewardLineEmpty { get; }
        
        public InfinityChallengeBoardCompletePopup(ContainerNode node) : base(node)
        {
        }
        
        public override void AttachBenefit(AbstractNode benefit)
        {            
        }    
       

        /// <summary>
        /// Reads Reward, so InitializeData (called from Initialize) must have run first, or this
        /// throws NullReferenceException.
        /// </summary>
        private void RenderCoinsReward()
        {
            RewardTxt.TextRenderer.Text = Reward.Coins.ToCommaSeparatedString();
        }
        
        private void ShowRandomTextTitle()
        {
            // Next(0, 5) returns 0 to 4, since the upper bound is excluded, so every case below
            // can occur and default is never reached. A new Random is seeded on each call.
            int randomIndex = new Random().Next(0, 5);
            switch (randomIndex)
            {
                case 0:
                    BoardCompleteText_CompletedTxt0();
                    break;
                case 1:
                    BoardCompleteText_CompletedTxt1();
                    break;
                case 2:
                    BoardCompleteText_CompletedTxt2();
                    break;
                case 3:
                    BoardCompleteText_CompletedTxt3();
                    break;
                case 4:
                    BoardCompleteText_CompletedTxt4();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Order matters here: the reward is stored before anything reads it, and AssignAssets runs
        /// last because it needs _assets. The list position is the board index: 0 is
        /// IsabellesEmpire and 5 is WaterRealm.
        /// </summary>
        public void Initialize(CompleteBoardDynamicAssets dynamicAssets, BoardReward reward)
        {
            InitializeData(reward);
            _assets = dynamicAssets;
            _boardTypes = new List<InfinityChallengeBoardType>()
            {
                InfinityChallengeBoardType.IsabellesEmpire,
                InfinityChallengeBoardType.TayannasTemple,
                InfinityChallengeBoardType.EarthRealm,
                InfinityChallengeBoardType.AirRealm,
                InfinityChallengeBoardType.FireRealm,
                InfinityChallengeBoardType.WaterRealm
            };
            
            AssignAssets();
        }
        
        /// <summary>
        /// boardIndex must lie in 0..5 to match the table built in Initialize. For example, 2 shows
        /// EarthRealm's String() form in upper case. Only the last board gets an event on the root
        /// here. Other boards send nothing to the root from this method.
        /// </summary>
        public override void InitializePopupState(int boardIndex, bool isLastBoard)
        {
            ShowRandomTextTitle();
            _boardNameTxt.TextRenderer.Text = _boardTypes[boardIndex].String().ToUpper();
            RenderCoinsReward();
            if (isLastBoard)
            {
                SceneBoardCompletePopupRoot_ChallengeCompleted();  
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The null-conditional call makes a click with no subscribers do nothing.
            _okBtn.Clicked += () =>
            {
                OkButtonClicked?.Invoke();
            };
        }
        
        /// <summary>
        /// Posts the same "throw" event as States.Throw, but returns a Task the caller can await.
        /// new CancellationToken() is a token that can never be cancelled, so the wait cannot be
        /// aborted from here.
        /// </summary>
        public override Task CoinsCollectVideo_ShowAsync()
        {
            return _coinsThrow.PostStateMachineEventAsync("throw", new CancellationToken());
        }

        /// <summary>
        /// Each holder receives one image: the challenge logo, the shared popup background and the
        /// shared popup logo.
        /// </summary>
        private void AssignAssets()
        {
            if (_assets == null)
            {
                return;
            }

            _assets.SetSingleChild(_assets.CompleteLogo, _challengeCompleteHolder);
            _assets.SetSingleChild(_assets.PopupBackground, _bgHolder);
            _assets.SetSingleChild(_assets.PopupLogo, _boardCompleteHolder);  
        }

        /// <summary>
        /// RewardWithBenefitState and RewardCoinsState switch the reward line between its benefit
        /// and no-benefit layouts.
        /// </summary>
        public override void RewardWithBenefitState()
        {
            RewardLine_Benefit();
        }

        public override void RewardCoinsState()
        {
            RewardLine_NoBenefit();
        }

        /// <summary>
        /// Each helper below sends one event from States to a single node's state machine; the
        /// method name is the node name plus the event name.
        /// </summary>
        public void SceneBoardCompletePopupRoot_BoardCompleted()
        {
        	_sceneBoardCompletePopupRoot.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.BoardCompleted);
        }
        public void SceneBoardCompletePopupRoot_ChallengeCompleted()
        {
        	_sceneBoardCompletePopupRoot.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.ChallengeCompleted);
        }
        public void BoardCompletePopup_Show()
        {
        	_boardCompletePopup.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.Show);
        }
        public void BoardCompletePopup_Hide()
        {
        	_boardCompletePopup.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.Hide);
        }
        public void OkBtn_Up()
        {
        	_okBtn.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.Up);
        }
        public void BoardCompleteText_CompletedTxt0()
        {
        	_boardCompleteText.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.CompletedTxt0);
        }
        public void BoardCompleteText_CompletedTxt1()
        {
        	_boardCompleteText.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.CompletedTxt1);
        }
        public void BoardCompleteText_CompletedTxt2()
        {
        	_boardCompleteText.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.CompletedTxt2);
        }
        public void BoardCompleteText_CompletedTxt3()
        {
        	_boardCompleteText.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.CompletedTxt3);
        }
        public void BoardCompleteText_CompletedTxt4()
        {
        	_boardCompleteText.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.CompletedTxt4);
        }
        public void RewardLine_NoBenefit()
        {
        	_rewardLine.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.NoBenefit);
        }
        public void RewardLine_Benefit()
        {
        	_rewardLine.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.Benefit);
        }
        public void CoinsThrow_Default()
        {
        	_coinsThrow.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.Default);
        }
        public void CoinsThrow_Throw()
        {
        	_coinsThrow.StateMachine.SendEvent(InfinityChallengeBoardCompletePopup.States.Throw);
        }
        
        /// <summary>
        /// Event names sent to the scene state machines. Throw is also posted as a string literal
        /// in CoinsCollectVideo_ShowAsync.
        /// </summary>
        public static class States
        {
        	public const string BoardCompleted = "board_completed";
        	public const string ChallengeCompleted = "challenge_completed";
        	public const string Show = "show";
        	public const string Hide = "hide";
        	public const string Up = "up";
        	public const string CompletedTxt0 = "completed_txt_0";
        	public const string CompletedTxt1 = "completed_txt_1";
        	public const string CompletedTxt2 = "completed_txt_2";
        	public const string CompletedTxt3 = "completed_txt_3";
        	public const string CompletedTxt4 = "completed_txt_4";
        	public const string NoBenefit = "no_benefit";
        	public const string Benefit = "benefit";
        	public const string Default = "default";
        	public const string Throw = "throw";
        }
        /// <summary>
        /// Lookups run top-down because each search starts from a node found earlier. The popup is
        /// searched under the root, most widgets under the popup, and rewardTxt and benefitHolder
        /// under rewardLine. So rewardLine must be resolved before them.
        /// </summary>
        protected override void InitializeComponents()
        {
        	_sceneBoardCompletePopupRoot = _sceneObject.FindById<ControlNode>("sceneBoardCompletePopupRoot");
        	_boardCompletePopup = _sceneBoardCompletePopupRoot.FindById<ControlNode>("boardCompletePopup");
        	_bgHolder = _boardCompletePopup.FindById<ContainerNode>("bgHolder");
        	_okBtn = _boardCompletePopup.FindById<ButtonNode>("OkBtn");
        	_boardNameTxt = _boardCompletePopup.FindById<BitmapTextNode>("boardNameTxt");
        	_challengeCompleteTxt = _boardCompletePopup.FindById<BitmapTextNode>("challengeCompleteTxt");
        	_boardCompleteText = _boardCompletePopup.FindById<ControlNode>("boardCompleteText");
        	_boardCompleteHolder = _boardCompletePopup.FindById<ContainerNode>("boardCompleteHolder");
        	_challengeCompleteHolder = _boardCompletePopup.FindById<ContainerNode>("challengeCompleteHolder");
        	_rewardLine = _boardCompletePopup.FindById<ControlNode>("rewardLine");
        	_coinsThrow = _boardCompletePopup.FindById<ControlNode>("coinsThrow");
        	_rewardTxt = _rewardLine.FindById<BitmapTextNode>("rewardTxt");
        	_benefitHolder = _rewardLine.FindById<ContainerNode>("benefitHolder");
        
            base.InitializeComponents();
        }
    }

    /// <summary>
    /// Shared base for board-complete popups. It holds the reward, fixes the landscape orientation
    /// and makes back navigation close the popup.
    /// </summary>
    public abstract class InfinityChallengeBoardCompletePopupBase : PopupV3<Evtero.Unit>, IInfinityChallengeBoardCompletePopup, IBoardGameCompletePopup
    {
        /// <summary>
        /// Must be called before anything reads Reward. The popup's Initialize does this as its
        /// first step.
        /// </summary>
        public void InitializeData(BoardReward reward)
        {
            Reward = reward;
        }

        /// <summary>
        /// Null until InitializeData is called.
        /// </summary>
        protected BoardReward Reward;
        protected Slots.Common.CoinsFormating.IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory;
        private CancellationTokenSource _tokenSourceLoadImage = new CancellationTokenSource();
        public abstract event Action OkButtonClicked;
        public abstract ContainerNode BenefitHolder { get; }
        public abstract void RewardWithBenefitState();
        public abstract void RewardCoinsState();
        protected abstract BitmapTextNode RewardTxt { get; }
        public abstract bool IsRewardLineEmpty { get; }
        public abstract Task CoinsCollectVideo_ShowAsync();
        public abstract void InitializePopupState(int boardIndex, bool isLastBoard);
        public abstract void AttachBenefit(AbstractNode benefit);

        public override OrientationInPortrait OrientationInPortrait
        {
            get { return OrientationInPortrait.Landscape; }
        }

        protected InfinityChallengeBoardCompletePopupBase(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// Returning true after Close tells the caller the back action was handled here.
        /// </summary>
        public override bool OnNavigateBack()
        {
            Close();
            return true;
        }

        /// <summary>
        /// The token source is cancelled only on an explicit dispose, not from a finalizer path.
        /// The base dispose runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tokenSourceLoadImage.Cancel();
            }

            base.Dispose(disposing);
        }
    }
}

/*
 * Base for a popup that shows an Infinity Challenge reward; subclasses supply the scene nodes and
 * the visual state for each reward type. Initialize stores the amount, spin option and type, fills
 * the amount texts, wraps the info text in a scroll area with a vertical bar, then applies the
 * mega or regular scene followed by the reward-type state. The collect, claim and start handlers
 * raise their event and then close the popup, which waits for the subclass close step before
 * calling Close. Initialize must run before any handler, because the handlers read the fields and
 * scroll nodes it sets up.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Components;
using Evtero.Renderers;
using Evtero.Scene;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Navigation;
using Slots.Common.Utils;
using XLog;
using Rectangle = Evtero.Rectangle;
using Size = Evtero.Size;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Reward
{
    public abstract class InfinityChallengeRewardPopupBase : PopupV3<Unit>, IInfinityChallengeRewardPopup
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(InfinityChallengeRewardPopupBase));
         /// <summary>
         /// The reward amount. SkipMission shows it as a plain number; every other type shows it
         /// through the shortened-number format and the duration template.
         /// </summary>
         private double _reward;
        private InfinityChallengeRewardType _infinityChallengeRewardType;
        private InfinityChallengeSpinOption _spinOption;

        protected abstract ContainerNode Scrollbar { get; }
        protected abstract BitmapTextNode RewardValue { get; }
        protected abstract BitmapTextNode CoinsAmountTxt { get;}
        protected abstract BitmapTextNode DurationAmountTxt { get;}
        protected abstract ControlNode InfoTextHolder { get; }
        protected abstract ContainerNode InfoText { get; }

        protected abstract Task ClosePopupAsync(InfinityChallengeRewardType rewardType);
        protected abstract void BoostModeInfoState();
        protected abstract void DoubleFriendsGiftsInfoState();
        protected abstract void ExpressLobbyBonusInfoState();
        protected abstract void QuadXpInfoState();
        protected abstract void SkipMissionCardInfoState();
        protected abstract void TripleXpInfoState();
        protected abstract void CashbackInfoState();
        protected abstract void CashbackWizardInfoState();
        protected abstract void UltraBoostMeInfoState();
        protected abstract void MegaBonusInfoState();

        protected abstract void RewardTypeCashback();
        protected abstract void RewardTypeCashbackWizard();
        protected abstract void RewardTypeUltraBoostMe();
        protected abstract void RewardTypeMegaBonus();
        protected abstract void SceneRewardPopupMega();
        protected abstract void SceneRewardPopupRegular();
        protected abstract void RewardTypeBoostMode();
        protected abstract void RewardTypeCoins();
        protected abstract void RewardTypeDoubleFriendsGifts();
        protected abstract void RewardTypeExpressLobbyBonus();
        protected abstract void RewardTypeQuadXp();
        protected abstract void RewardTypeSkipMissionCard();
        protected abstract void RewardTypeTripleXp();
        protected abstract void RewardTypeInfo();
        protected abstract Task CoinsCollectVideoShowAsync();


        public event Action CollectClicked;
        public event Action ClaimClicked;
        public event Action StartClicked;
        public event Action InfoClicked;
        public event Action BackClicked;

        public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

        private ScrollAreaNode _infoScrollArea;
        private SpriteContentScrollBarNode _infoScrollBar;

        protected InfinityChallengeRewardPopupBase(ContainerNode node) : base(node)
        {
        }

        public void Initialize(double reward, InfinityChallengeSpinOption spinOption,
            InfinityChallengeRewardType rewardType)
        {
            _reward = reward;
            _infinityChallengeRewardType = rewardType;
            _spinOption = spinOption;

            // For example, a SkipMission reward of 2 shows "2" and leaves the coin and duration
            // texts untouched.
            if (_infinityChallengeRewardType == InfinityChallengeRewardType.SkipMission)
            {
                RewardValue.TextRenderer.Text = _reward.ToString();
            }
            else
            {
                CoinsAmountTxt.TextRenderer.Text = _reward.ToShortenedString(4, ChallengesHelper.GetNumberFormat(_reward));
                // The text already in the node is the format template, so it must hold a {0}
                // placeholder; once formatted the placeholder is gone, and a second Initialize
                // leaves the text unchanged.
                DurationAmountTxt.TextRenderer.Text = string.Format(DurationAmountTxt.TextRenderer.Text, _reward);
            }
            
            // The scroll area must exist before the bar is built, because InitializeInfoScrollBar
            // sizes _infoScrollArea and attaches the bar to it.
            InitializeInfoScrollArea();
            InitializeInfoScrollBar();
            // Runs last, so the scene and reward-type states are applied to the final node tree.
            InitializeState();
        }

        /// <summary>
        /// Returns true without closing the popup or raising BackClicked.
        /// </summary>
        public override bool OnNavigateBack()
        {
            return true;
        }

        /// <summary>
        /// Waits for the subclass close step for the current reward type, then completes the popup
        /// with Unit.Nothing.
        /// </summary>
        public async void ClosePopup()
        {
            await ClosePopupAsync(_infinityChallengeRewardType);
            Close(Unit.Nothing);
        }

        /// <summary>
        /// The spin option picks the mega or regular scene first; the reward-type state then goes
        /// on top of that scene.
        /// </summary>
        private void InitializeState()
        {
            if (_spinOption == InfinityChallengeSpinOption.MegaReward)
            {
                SceneRewardPopupMega();
            }
            else
            {
                SceneRewardPopupRegular();
            }
            
            SetRewardType();
        }
        
        private void SetRewardType()
        {
            // Every listed type except Coins sets both its reward view and its info state; Coins
            // has no info state. An unlisted value only logs a warning and keeps whatever scene is
            // already set.
            switch (_infinityChallengeRewardType)
            {
                case InfinityChallengeRewardType.BoostMe:
                    RewardTypeBoostMode();
                    BoostModeInfoState();
                    break;
                case InfinityChallengeRewardType.Coins:
                    RewardTypeCoins();
                    break;
                case InfinityChallengeRewardType.DoubleGifts:
                    RewardTypeDoubleFriendsGifts();
                    DoubleFriendsGiftsInfoState();
                    break;
                case InfinityChallengeRewardType.ExpressBonus:
                    RewardTypeExpressLobbyBonus();
                    ExpressLobbyBonusInfoState();
                    break;
                case InfinityChallengeRewardType.QuadXp:
                    RewardTypeQuadXp();
                    QuadXpInfoState();
                    break;
                case InfinityChallengeRewardType.SkipMission:
                    RewardTypeSkipMissionCard();
                    SkipMissionCardInfoState();
                    break;
                case InfinityChallengeRewardType.TripleXp:
                    RewardTypeTripleXp();
                    TripleXpInfoState();
                    break;
                case InfinityChallengeRewardType.Cashback:
                    RewardTypeCashback();
                    CashbackInfoState();
                    break;
                case InfinityChallengeRewardType.CashbackWizard:
                    RewardTypeCashbackWizard();
                    CashbackWizardInfoState();
                    break;
                case InfinityChallengeRewardType.UltraBoostMe:
                    RewardTypeUltraBoostMe();
                    UltraBoostMeInfoState();
                    break;
                case InfinityChallengeRewardType.MegaBonus:
                    RewardTypeMegaBonus();
                    MegaBonusInfoState();
                    break;
                default:
                    Log.Warn($"Unknown reward type {_infinityChallengeRewardType}");
                    break;
            }
        }

        /// <summary>
        /// For Coins, the collect video finishes before CollectClicked fires; other types raise the
        /// event at once. ClosePopup is not awaited, so this method returns before the close
        /// completes.
        /// </summary>
        protected async void CollectButtonClicked()
        {
            if (_infinityChallengeRewardType == InfinityChallengeRewardType.Coins)
            {
                await CoinsCollectVideoShowAsync();
            }
            CollectClicked?.Invoke();
            ClosePopup();
        }

        protected void ClaimButtonClicked()
        {
            ClaimClicked?.Invoke();
            ClosePopup();
        }

        protected void StartButtonClicked()
        {
            StartClicked?.Invoke();
            ClosePopup();
        }

        /// <summary>
        /// Leaves the info view without closing: hides the info scroll bar, raises BackClicked and
        /// reapplies the reward-type state to restore the reward view.
        /// </summary>
        protected void OnBackButtonClicked()
        {
            _infoScrollBar.Hidden = true;
            BackClicked?.Invoke();
            SetRewardType();
        }

        /// <summary>
        /// Moves InfoTextHolder out of its parent into a new scroll area, which takes its place in
        /// that parent. The parent must be a ContainerNode, or the cast yields null and RemoveChild
        /// throws.
        /// </summary>
        private void InitializeInfoScrollArea()
        {
            var holderParent = InfoTextHolder.Parent as ContainerNode;
            holderParent.RemoveChild(InfoTextHolder);

            // The area starts at zero size with a touch region the size of the holder; its bounds
            // are set later in InitializeInfoScrollBar.
            _infoScrollArea = new ScrollAreaNode(Game, new Size(0, 0))
            {
                TouchableArea = new Rectangle(InfoTextHolder.BoundingRect.Size())
            };

            _infoScrollArea.AddContent(InfoTextHolder);
            holderParent.AddChild(_infoScrollArea);
        }


        /// <summary>
        /// Replaces the scene's Scrollbar node with a working vertical scroll bar that reuses the
        /// sprite sheet of Scrollbar's first child. That child must be a SpriteNode. The original
        /// node stays referenced and is disposed in Dispose.
        /// </summary>
        private void InitializeInfoScrollBar()
        {
            var parentNode = Scrollbar.Parent as ContainerNode;
            ((ContainerNode)Scrollbar.Parent).RemoveChild(Scrollbar);

            var childSprite = (Scrollbar.Children[0] as SpriteNode);
            var renderer = new SpriteRenderer
            {
                SpriteFrameSheet = childSprite.NormalSpriteRenderer.SpriteFrameSheet
            };
            _infoScrollBar = new SpriteContentScrollBarNode(Game, new FixedStrategy(), Direction.Vertical, renderer)
            {
                Style = ScrollBarStyle.Show,
                Hidden = true,
                BoundingRect = new Rectangle(renderer.SpriteFrameSheet
                    .FrameArray[renderer.Frame].Dimension)
            };

            parentNode.AddChild(_infoScrollBar);
            _infoScrollBar.BoundingRect = new Rectangle(Scrollbar.BoundingRect.Size());
            // The bar's parent is parentNode here, so this resets the parent's bounds to a
            // rectangle of its own size at the origin.
            _infoScrollBar.Parent.BoundingRect = new Rectangle(parentNode.BoundingRect.Size());

            // The view has zero width and the holder's height, so only vertical scrolling is set
            // up.
            _infoScrollArea.BoundingRect = new Rectangle(new Size(0, InfoTextHolder.BoundingRect.Size().Height));

            _infoScrollArea.VerticalBar = _infoScrollBar;
        }

        /// <summary>
        /// Sets the scroll range from the info text's height, using the holder's size as the
        /// visible area, then shows the bar. The sizes are copied into locals because SetParams
        /// takes them by ref.
        /// </summary>
        private void ReinitializeInfoScroll()
        {
            _infoScrollArea.ContentSize = new Size(0, InfoText.BoundingRect.Size().Height);
            var viewSize = InfoTextHolder.BoundingRect.Size();
            var contentSize = InfoText.BoundingRect.Size();
            _infoScrollArea.ScrollBehaviour.SetParams(ref viewSize, ref contentSize);
            _infoScrollBar.Hidden = false;
        }
        
        /// <summary>
        /// Scrollbar was detached from the scene when the replacement bar was built, so it is
        /// disposed here explicitly after the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Scrollbar.Dispose();
            }
        } 
    }
}

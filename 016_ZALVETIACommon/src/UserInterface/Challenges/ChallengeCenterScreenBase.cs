/*
 * Shows one challenge item at a time inside a scene holder and keeps the tab buttons and the tab
 * state machine in step with the selected tab. Calls must follow a set order: PostInitialize
 * supplies the tab state manager that InitializeData reads, and SetTabPannel uses the info stored
 * by InitializeData. SetChallengeSceneHolder gives the node where the active item is placed and
 * centers all items horizontally. A tab click clears all items, activates the chosen one, drives
 * the Tabs state machine and saves the choice.
 */
using System.Collections.Generic;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.UserCenter.TabStateManager;
using ZALVETIA.Common.UI.UserInterface.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges.Regular;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.Challenges;
using Slots.Common.CoinsFormating;
using Slots.Common.FeatureChecker;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public abstract class ChallengeCenterScreenBase : UiControl, IChallengesCenterScreen
    {
        /// <summary>
        /// Allowed active tabs; any other type is turned into Big by ActiveTabType.
        /// </summary>
        private readonly IList<ChallengeType> _regularChallengeType = new List<ChallengeType>
        {
            ChallengeType.Big,
            ChallengeType.MegaBig,
            ChallengeType.Powerball,
            ChallengeType.MegaQuest
        };

        public abstract ChallengeType DefaultType { get; }
        public abstract ControlNode Tabs { get; }

        public abstract IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory { get; }
        private readonly Dictionary<ChallengeType, ChallengeCenterItemBase> _challengeCenterItems =
            new Dictionary<ChallengeType, ChallengeCenterItemBase>();

        private ChallengeCenterInfo _challengeCenterInfo;

        protected IEventAggregator EventAggregator { get; }
        protected IChallengesImageManager ChallengesImageManager { get; private set; }
        protected IFeaturesChecker FeaturesChecker { get; private set; }
        
        private IUserCenterTabStateManager<ChallengeType> _userCenterTabStateManager;

        private bool _isActive;

        private ChallengeType _activeTabType;

        protected IChallengeCenterButtonsItem _tabButtons;

        /// <summary>
        /// For example, setting a type outside the regular list stores Big.
        /// </summary>
        private ChallengeType ActiveTabType
        {
            get => _activeTabType;
            set => _activeTabType = _regularChallengeType.Contains(value) ? value : ChallengeType.Big;
        }

        private ContainerNode _challengeSceneHolderNode;

        /// <summary>
        /// If no undisposed item exists for the active tab, only the flag changes. Otherwise the
        /// holder is emptied and, when activating, the item is put back in as the holder's only
        /// content.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;

                _challengeCenterItems.TryGetValue(_activeTabType, out var item);
                if (item == null || item.IsDisposed)
                {
                    return;
                }
                item.IsActive = value;

                _challengeSceneHolderNode?.RemoveAllChildren();

                if (value)
                {
                    SetActiveTabContent(item);
                }
            }
        }

        private void SetActiveTabContent(ChallengeCenterItemBase challengeCenterItem)
        {
            _challengeSceneHolderNode?.AddChild(challengeCenterItem);
        }

        AbstractNode IChallengesCenterScreen.Root => Root;

        protected ChallengeCenterScreenBase(AbstractNode rootNode, IEventAggregator eventAggregator) : base(rootNode)
        {
            EventAggregator = eventAggregator;
        }

        public void PostInitialize(IChallengesImageManager challengesImageManager, IUserCenterTabStateManager<ChallengeType> userCenterTabStateManager)
        {
            ChallengesImageManager = challengesImageManager;
            _userCenterTabStateManager = userCenterTabStateManager;
        }

        public void InitializeData(ChallengeCenterInfo challengeCenterInfo, IFeaturesChecker featuresChecker,
            Dictionary<ChallengeType, ChallengeCenterItemBase> challengeCenterItems)
        {
            // Restores the saved tab before any tab update.
            ActiveTabType = _userCenterTabStateManager.TabState;
            _challengeCenterInfo = challengeCenterInfo;
            FeaturesChecker = featuresChecker;

            // An item whose key is already present is kept and the new one ignored.
            foreach (var item in challengeCenterItems)
            {
                if (!_challengeCenterItems.ContainsKey(item.Key))
                {
                    _challengeCenterItems.Add(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Needs SetTabPannel to have run first, since TabsUpdate uses _tabButtons.
        /// </summary>
        public void SetActiveTab(ChallengeType challengeType)
        {
            TabButtonClicked(challengeType);
            TabsUpdate();
        }

        public void SetTabPannel(IChallengeCenterButtonsItem pannel)
        {
            _tabButtons = pannel;
            _tabButtons.InitializeData(_challengeCenterInfo.LockButtonInfo);
            _tabButtons.TabButtonClicked += TabButtonClicked;
            TabsUpdate();
        }

        public void SetChallengeSceneHolder(ContainerNode sceneHolder)
        {
            _challengeSceneHolderNode = sceneHolder;
            CenteredChallengeItem();
        }

        private void CenteredChallengeItem()
        {
            // The x position is (holder width − item width) × 0.5; a 1000-wide holder and an
            // 800-wide item give x = 100. Y is unchanged.
            var sceneSize = _challengeSceneHolderNode.BoundingRect.Size();
            foreach (var item in _challengeCenterItems)
            {
                var centeredXPosition = (sceneSize.Width - item.Value.SceneSize.Width) * 0.5;
                item.Value.TransformModel.Position = new Vector2D((float)centeredXPosition, item.Value.TransformModel.Position.Y);
            }
        }

        protected void TabsUpdate()
        {
            foreach (var item in _challengeCenterItems)
            {
                UpdateChallengeButton(item.Key);
            }
        }

        /// <summary>
        /// The raw type is posted and saved, while ActiveTabType may clamp it to Big for showing
        /// the item.
        /// </summary>
        protected void TabButtonClicked(ChallengeType type)
        {
            foreach (var item in _challengeCenterItems)
            {
                item.Value.IsActive = false;
            }
            Tabs.PostStateMachineEvent(type.ToString());
            ActiveTabType = type;
            IsActive = true;
            _userCenterTabStateManager.SaveTabState(type);
        }

        private void UpdateChallengeButton(ChallengeType type)
        {
            // An item is treated as completed when it is a ChallengeCompletedItem; only completed
            // items can show the coming soon state.
            var isCompletedItem = _challengeCenterItems[type] is ChallengeCompletedItem;
            _tabButtons.UpdateButtonState(type, ActiveTabType, isCompletedItem);
            // Keeps the Tabs state machine on the active tab unless that tab shows as coming soon.
            if (type == ActiveTabType && !_tabButtons.IsComingSoonButton(type))
            {
                Tabs.PostStateMachineEvent(type.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _challengeSceneHolderNode?.RemoveAllChildren();
                _tabButtons?.Dispose();
                foreach (var item in _challengeCenterItems)
                {
                    item.Value.Dispose();
                    // Each item's missions group is disposed along with the item.
                    item.Value.ChallengesMissionsGroup.Dispose();
                }
                _challengeCenterItems.Clear();
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * A landscape popup that hosts the challenge center. It gets the challenge screen and its tab
 * buttons from the controller's screen manager and places them into holders that subclasses
 * provide. InitializeData stores the controller, group and source, then runs the first build. Each
 * later ChallengeInfoUpdated from the controller runs the same build again under a lock. The popup
 * closes itself when a machine is opened, and on dispose it tears down the screen and
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.Challenges;
using Slots.Common.Events;
using Slots.Common.Helpers;
using XLog;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public abstract class ChallengeCenterPopupBase : PopupV3<Unit>,
        IListener<OpenMachineEvent>, IChallengesCenterPopup
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ChallengeCenterPopupBase));

        /// <summary>
        /// Serializes screen rebuilds; every build of the screen goes through this lock.
        /// </summary>
        private readonly LockWithCancellation _lockCreateChallengeScreen = new LockWithCancellation();

        private ChallengeCenterSource _source;

        private IChallengesController _challengesController;

        private bool _isQuestComplete;

        private IReadOnlyDictionary<ChallengeType, ChallengeInfo> _challengesInfo;

        private ChallengesGroup _challengesGroup;

        private IChallengesCenterScreen _challengesCenterScreen;

        protected abstract ControlNode CenterHolder { get; }

        protected abstract ControlNode ButtonHolder { get; }

        protected abstract ControlNode CompletedChallengeHolder { get; }

        protected IEventAggregator EventAggregator { get; }

        public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

        protected ChallengeCenterPopupBase(ContainerNode root, IEventAggregator eventAggregator) : base(root)
        {
            EventAggregator = eventAggregator;
            EventAggregator.AddListener(this);
        }

        public Task InitializeData(IChallengesController challengesController, ChallengesGroup challengesGroup,
            ChallengeCenterSource source)
        {
            _source = source;
            _challengesController = challengesController;
            _challengesGroup = challengesGroup;
            return TryToCreateChallengeCenterScreenAsync();
        }

        public abstract void InitializePrizeInfo(bool isQuestComplete,
            IReadOnlyDictionary<ChallengeType, ChallengeInfo> challengesInfo);

        public void SetActiveTab(ChallengeType challengeType)
        {
            _challengesCenterScreen.SetActiveTab(challengeType);
        }

        public abstract void PromoIndicatorActivate();

        /// <summary>
        /// Prize info is refreshed only while the quest is complete; otherwise _challengesInfo
        /// keeps its previous value, which is null before the first complete quest.
        /// </summary>
        private void UpdateData()
        {
            _isQuestComplete = _challengesController.ChallengesDataProvider.IsQuestComplete;
            if (_isQuestComplete)
            {
                _challengesInfo = _challengesController.ChallengesDataProvider.GetAvailableChallengesByGroup(_challengesGroup);
            }
        }

        /// <summary>
        /// Fired by the controller when data changes. The controller does not wait for the rebuild.
        /// </summary>
        private async void ChallengeInfoUpdated()
        {
            // Any failure is caught and logged so that it does not escape the async void handler.
            try
            {
                await TryToCreateChallengeCenterScreenAsync();
            }
            catch (Exception e)
            {
                Log.Error("Challenge screen re-create failed", e);
            }
        }

        /// <summary>
        /// The controller event is unhooked while the screen is rebuilt and hooked again only after
        /// a full build. An update during the build therefore cannot start a nested rebuild, and a
        /// failed build leaves the popup unsubscribed.
        /// </summary>
        private async Task TryToCreateChallengeCenterScreenAsync()
        {
            try
            {
                // The screen must exist before its holder, tab buttons and activation are set, so
                // these steps keep this order.
                using (await _lockCreateChallengeScreen.ExecuteWithCancellationAsync())
                {
                    _challengesController.ChallengeInfoUpdated -= ChallengeInfoUpdated;
                    UpdateData();
                    await CreateChallengeScreen();
                    _challengesCenterScreen.SetChallengeSceneHolder(CenterHolder);
                    var tabButtons =
                        await _challengesController.ChallengesScreenManager.GetButtonsItem(_challengesGroup,
                            ButtonType.Popup);
                    ButtonHolder.AddChild(tabButtons.CenterButton);
                    _challengesCenterScreen.IsActive = true;
                    InitializePrizeInfo(_isQuestComplete, _challengesInfo);
                    PromoIndicatorActivate();
                    _challengesController.ChallengeInfoUpdated += ChallengeInfoUpdated;
                }
            }
            catch (OperationCanceledException e)
            {
                Log.Error("Challenge screen re-create after end timer", e);
            }
        }

        private async Task CreateChallengeScreen()
        {
            if (_challengesCenterScreen != null)
            {
                // DestroyChallengeCenterScreen sets _challengesController to null, so it is saved
                // and put back to fetch the new screen.
                var challengesController = _challengesController;
                DestroyChallengeCenterScreen();
                _challengesController = challengesController;
            }

            _challengesCenterScreen = await _challengesController.ChallengesScreenManager.GetChallengesCenterScreenAsync(
                _challengesGroup, _source, true);
        }

        /// <summary>
        /// Tolerates a missing screen or controller, so Dispose works even if no build ever
        /// finished.
        /// </summary>
        private void DestroyChallengeCenterScreen()
        {
            if (_challengesCenterScreen != null)
            {
                _challengesCenterScreen.IsActive = false;
                _challengesCenterScreen = null;
            }

            // Button holder children are removed with DisableMonoInitialize mode, while the center
            // holder uses the default removal.
            ButtonHolder.RemoveAllChildren(ComponentRemoveMode.DisableMonoInitialize);
            CenterHolder.RemoveAllChildren();

            if (_challengesController != null)
            {
                _challengesController.ChallengeInfoUpdated -= ChallengeInfoUpdated;
                _challengesController.ChallengesScreenManager.DisposeChallengesCenterScreen();
                _challengesController = null;
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DestroyChallengeCenterScreen();
                EventAggregator.RemoveListener(this);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Any machine opening closes the popup.
        /// </summary>
        public void Handle(OpenMachineEvent message)
        {
            Close();
        }
    }
}

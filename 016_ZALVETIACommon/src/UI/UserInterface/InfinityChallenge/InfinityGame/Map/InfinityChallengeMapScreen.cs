/*
 * Shows the infinity challenge map: the remaining time, the total reward with its badges, and a
 * location control attached from outside. UpdateLocationsProgress stores the locations list.
 * CurrentLocation picks one location from that list, and UpdateMapLocation passes it to the
 * location control. The location's events and the close and tutorial clicks are raised again as
 * this screen's events. AttachLocation must run before GetBoardButton, which uses _location
 * without a null check, while UpdateMapLocation simply skips when no location is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map.Location;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Map
{
    /// <summary>
    /// The infinity challenge's map: the location being played (the first not completed, else the
    /// last) on the location item its factory attaches, the time left, the total reward and its
    /// special items' badges, the tutorial and close buttons, its music. Scene path and node names
    /// in the forms beside it (invented).
    /// </summary>
    [SceneResource("FourElementsInfinity/Map/sceneMap.object")]
    public class InfinityChallengeMapScreen : UiControl, IInfinityChallengeMapScreen
    {
        /// <summary>
        /// The attached location control's node is added here.
        /// </summary>
        protected ContainerNode _locationHolder;
        protected BitmapTextNode _timerTxt;
        protected BitmapTextNode _rewardTxt;
        protected ContainerNode _badgesHolder;
        protected ButtonNode _closeBtn;
        protected ButtonNode _tutorialBtn;
        protected ControlNode _bgSound;

        /// <summary>
        /// This stays null until AttachLocation is called.
        /// </summary>
        private ILocationUiControl _location;
        /// <summary>
        /// The list starts empty, so CurrentLocation yields null instead of failing before the
        /// first update.
        /// </summary>
        private IList<InfinityChallengeLocation> _locations = new List<InfinityChallengeLocation>();

        public event Action MapShowedCompletely;
        public event Action OnBoardClicked;
        public event Action TutorialButtonClicked;
        public event Action CloseButtonClicked;

        public InfinityChallengeMapScreen(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// The location item the map shows its boards on.
        /// </summary>
        public void AttachLocation(ILocationUiControl location)
        {
            _location = location;
            _locationHolder.AddChild(location.Node);
            // The location's map-shown and board-click events are re-raised as this screen's
            // events.
            location.MapShowed += () => MapShowedCompletely?.Invoke();
            location.OnBoardClicked += () => OnBoardClicked?.Invoke();
        }

        /// <summary>
        /// The time left is the challenge's end less now (none once it is over).
        /// </summary>
        public Task InitializeAsync(DateTime remainingTime, IList<InfinityChallengeLocation> locationsInfo)
        {
            // The argument is used as the end instant, and now in UTC is subtracted from it. An
            // end 2 days, 3 hours, 4 minutes and 5 seconds away shows "2:03:04:05". A past end is
            // clamped to zero and shows "0:00:00:00". The text is set only when this method is
            // called.
            var left = remainingTime - DateTime.UtcNow;
            _timerTxt.TextRenderer.Text = (left > TimeSpan.Zero ? left : TimeSpan.Zero).ToString(@"d\:hh\:mm\:ss");
            // This also stores the locations and refreshes the location control. Everything runs
            // synchronously and a completed task is returned.
            UpdateLocationsProgress(locationsInfo);
            return Task.CompletedTask;
        }

        public Task InitializeRewardAsync(InfinityReward totalReward, List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls)
        {
            // Coins are cast to long before formatting.
            _rewardTxt.TextRenderer.Text = ((long)totalReward.Coins).ToCommaSeparatedString();
            // Old badges are disposed before the new ones are added, so calling this again
            // replaces the badges instead of adding to them.
            _badgesHolder.RemoveAllChildren(ComponentRemoveMode.Dispose);
            foreach (var badge in itemBadgeUiControls)
            {
                _badgesHolder.AddChild(badge);
            }
            return Task.CompletedTask;
        }

        public void UpdateMapLocation()
        {
            // Nothing happens before a location is attached. With an empty list, null is passed
            // on.
            _location?.InitializeData(CurrentLocation);
        }

        public void UpdateLocationsProgress(IList<InfinityChallengeLocation> locationsInfo)
        {
            // A null list is stored as an empty one.
            _locations = locationsInfo ?? new List<InfinityChallengeLocation>();
            UpdateMapLocation();
        }

        /// <summary>
        /// The board's button on the location; with no board named, the board being played.
        /// </summary>
        public ButtonNode GetBoardButton(InfinityChallengeBoardType boardType = InfinityChallengeBoardType.Undefined)
        {
            // Undefined means the current location's board whose progress is InProgress. If there
            // is no such board or no location, the value stays Undefined and is passed on
            // unchanged.
            if (boardType == InfinityChallengeBoardType.Undefined)
            {
                boardType = CurrentLocation?.Boards.FirstOrDefault(b => b.Progress?.Status == InfinityChallengeStatus.InProgress)?.BoardType
                            ?? InfinityChallengeBoardType.Undefined;
            }
            return _location.GetBoardButton(boardType);
        }

        public void PlayMusic() => _bgSound.StateMachine.SendEvent(States.Play);

        public void StopMusic() => _bgSound.StateMachine.SendEvent(States.Mute);

        /// <summary>
        /// The current location is the first one not Completed, otherwise the last one. For
        /// example, [Completed, InProgress] gives the second, [Completed, Completed] gives the
        /// last, and an empty list gives null.
        /// </summary>
        private InfinityChallengeLocation CurrentLocation =>
            _locations.FirstOrDefault(l => l.Status != InfinityChallengeStatus.Completed) ?? _locations.LastOrDefault();

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _closeBtn.Clicked += () => CloseButtonClicked?.Invoke();
            _tutorialBtn.Clicked += () => TutorialButtonClicked?.Invoke();
        }

        protected override void InitializeComponents()
        {
            _locationHolder = _sceneObject.FindById<ContainerNode>("locationHolder");
            _timerTxt = _sceneObject.FindById<BitmapTextNode>("timerTxt");
            _rewardTxt = _sceneObject.FindById<BitmapTextNode>("rewardTxt");
            _badgesHolder = _sceneObject.FindById<ContainerNode>("badgesHolder");
            _closeBtn = _sceneObject.FindById<ButtonNode>("closeBtn");
            _tutorialBtn = _sceneObject.FindById<ButtonNode>("tutorialBtn");
            _bgSound = _sceneObject.FindById<ControlNode>("bgSound");
            base.InitializeComponents();
        }

        /// <summary>
        /// These are the event names sent to the background sound node's state machine.
        /// </summary>
        public static class States
        {
            public const string Play = "play";
            public const string Mute = "mute";
        }
    }
}

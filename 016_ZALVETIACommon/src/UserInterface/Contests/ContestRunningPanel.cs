/*
 * Drives the running-contest panel from two inputs. Update(ContestInfo) copies the contest's
 * figures into the panel: players, prize pool, duration, time to finish and the top five ranks.
 * Update(GameTime) counts the stored time left down each frame until it reaches zero. Both paths
 * share _timeLeft and _duration and redraw through ShowTimeLeft, so each contest update resets the
 * countdown to the contest's own value. ThresholdPassed fires only on an update where the player's
 * row first carries a prize.
 */
using System;
using System.Linq;
using System.Threading;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UserInterface.Contests.Data;
using Core.Cache;
using Core.Http;
using Evtero;
using Evtero.Content;
using Evtero.Utils;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.FeatureChecker;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Contests
{
    /// <summary>
    /// The contest panel while the user's contest runs: the players and the prize pool, the top of
    /// the leaderboard, and the time left, counted down on each update, with the bar that fills and
    /// reddens as the end comes.
    /// </summary>
    class ContestRunningPanel : ContestPanelState
    {
        /// <summary>
        /// Lines past the end of the rank list are set to empty text, so all five slots are always
        /// written.
        /// </summary>
        private const int LeaderboardLines = 5;

        private readonly ContestProgress _progress;
        private double _duration;
        private double _timeLeft;
        /// <summary>
        /// Prize state from the previous contest update, so the event fires only when it changes
        /// from false to true.
        /// </summary>
        private bool _inPrizePlaces;

        /// <summary>
        /// The user's place came into the prize places.
        /// </summary>
        public event Action ThresholdPassed;

        public ContestRunningPanel(SlotsGame game, IHierarchicContentManager contentManager, IContestPanelEventHandler eventHandler,
            IFeaturesChecker featuresChecker, IDeviceInfo deviceInfo, CacheManager cacheManager, HttpClientFactory httpClientFactory,
            IEventAggregator eventAggregator, Func<IUserAvatarProvider> userProfileAvatarProviderFunc, IContestsDataProvider dataProvider,
            IUiControlFactory uiControlFactory, IBenefitIconsUiControlFactory benefitIconsUiControlFactory, SoundManager soundManager)
            : base(eventHandler, uiControlFactory, benefitIconsUiControlFactory, soundManager)
        {
            Panel.SceneRoot_Default();
            _progress = new ContestProgress(Panel.ProgressBar.TransformModel);
        }

        public override void Update(ContestInfo contest, CancellationToken token = default(CancellationToken))
        {
            var dto = contest.Dto;
            Panel.PlayersCount = dto.PlayersCount.ToCommaSeparatedString();
            Panel.PrizePool = dto.PrizePool.ToCommaSeparatedString();
            _duration = dto.Duration;
            _timeLeft = dto.TimeToFinish;
            ShowTimeLeft();

            var rank = contest.Rank;
            for (var i = 0; i < LeaderboardLines; i++)
            {
                Panel.SetLineText(i < rank.Count ? $"{rank[i].Rank}. {rank[i].Name} {rank[i].Points.ToCommaSeparatedString()}" : string.Empty, i);
            }

            var player = rank.FirstOrDefault(r => r.IsPlayer);
            // A player missing from the rank list counts as outside the prize places.
            var inPrizePlaces = player != null && player.Prize > 0;
            if (inPrizePlaces && !_inPrizePlaces)
            {
                ThresholdPassed?.Invoke();
            }
            _inPrizePlaces = inPrizePlaces;
        }

        public override void Update(GameTime time)
        {
            if (_timeLeft <= 0)
            {
                return;
            }

            _timeLeft = Math.Max(0, _timeLeft - time.ElapsedTime.TotalSeconds);
            ShowTimeLeft();
        }

        private void ShowTimeLeft()
        {
            // Rounds up, so 0.2 seconds left still shows 00:00:01; hh shows only the hours part,
            // so whole days are not shown.
            Panel.Time = TimeSpan.FromSeconds(Math.Ceiling(_timeLeft)).ToString(@"hh\:mm\:ss");
            // Fraction elapsed: with a duration of 3600 and 900 left, the bar gets 0.75; a zero
            // duration shows it full.
            _progress.Update(_duration > 0 ? 1 - _timeLeft / _duration : 1);
        }
    }
}

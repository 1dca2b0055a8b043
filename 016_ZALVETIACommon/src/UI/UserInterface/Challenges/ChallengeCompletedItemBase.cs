using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Challenges;
using Slots.Common.Images;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;

namespace ZALVETIA.Common.UI.UserInterface.Challenges
{
    /// <summary>
    /// The challenge center's tab of a challenge type whose challenge is completed, or that has
    /// none now: the type's look, and the completed challenge's rewards and completion time.
    /// </summary>
    public abstract class ChallengeCompletedItemBase : ChallengeCenterItemBase
    {
        protected ChallengeCompletedItemBase(AbstractNode rootNode, IEventAggregator eventAggregator,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory)
            : base(rootNode, eventAggregator, benefitIconsUiControlFactory, specialItemsBadgeFactory)
        {
        }

        protected ChallengeType Type => ChallengeType;

        protected abstract BitmapTextNode Timer { get; }

        /// <summary>
        /// Loads the reward's images; null until the image manager is given.
        /// </summary>
        protected LoadImageHelper LoadImageHelper => _loadImageHelper ??= ChallengesImageManager?.GetLoadImageHelper();

        private LoadImageHelper _loadImageHelper;

        protected abstract void SetDefaultState();

        protected abstract void SetNoChallengeState();

        protected abstract void SetState();

        protected abstract void InitializeChallengeInfo();

        protected override Task ShowChallengeAsync()
        {
            if (ChallengeInfo == null)
            {
                SetNoChallengeState();
                return Task.CompletedTask;
            }
            SetDefaultState();
            SetState();
            InitializeChallengeInfo();
            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadImageHelper?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

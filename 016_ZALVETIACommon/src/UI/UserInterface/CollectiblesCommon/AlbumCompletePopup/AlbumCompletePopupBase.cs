using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.AlbumCompletePopup
{
    /// <summary>
    /// Shared contract for the album-complete popups: the album's reward and its bonus multiplier
    /// are shown; the collect button plays the coins animation, then closes the popup.
    /// </summary>
    public abstract class AlbumCompletePopupBase : PopupV3Layout<Unit>
    {
        protected AlbumCompletePopupBase(ContainerNode node) : base(node)
        {
        }

        public abstract void SetReward(double reward);

        /// <summary>Call after SetReward: the amount before the bonus is worked out from the reward.</summary>
        public abstract void SetMultiplier(double multiplier);

        protected abstract Task ShowCoinsAnimationAsync();

        protected async void CollectButtonOnClicked()
        {
            await ShowCoinsAnimationAsync();
            Close(Unit.Nothing);
        }
    }
}

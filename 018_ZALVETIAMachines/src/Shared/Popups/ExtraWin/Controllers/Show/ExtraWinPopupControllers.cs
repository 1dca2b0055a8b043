using System.Threading;
using System.Threading.Tasks;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers.Show
{
    /// <summary>
    /// Shows a spin's extra win of one type by its popup, through the machine's popup manager; a win of another type
    /// is not its own and is done at once. A machine's controller gives the popup (ShowPopupAsync).
    /// </summary>
    public abstract class ExtraWinPopupController : IExtraWinController
    {
        protected ExtraWinPopupController(ExtraWinType winType, IMachineOpenPopupManager popupManager)
        {
            WinType = winType;
            PopupManager = popupManager;
        }

        public ExtraWinType WinType { get; }

        protected IMachineOpenPopupManager PopupManager { get; }

        public Task ProcessExtraWinAsync(ExtraWinType winType, CancellationToken token)
        {
            return winType == WinType ? ShowPopupAsync(token) : Task.CompletedTask;
        }

        protected abstract Task ShowPopupAsync(CancellationToken token);
    }

    /// <summary>The big win's popup controller (the features checker is taken as its machines hand it; no rule reads it).</summary>
    public abstract class BigWinPopupController : ExtraWinPopupController
    {
        protected BigWinPopupController(ExtraWinType winType, IMachineOpenPopupManager popupManager, IFeaturesChecker featuresChecker)
            : base(winType, popupManager)
        {
        }
    }

    /// <summary>The mega win's popup controller (the features checker is taken as its machines hand it; no rule reads it).</summary>
    public abstract class MegaWinPopupController : ExtraWinPopupController
    {
        protected MegaWinPopupController(ExtraWinType winType, IMachineOpenPopupManager popupManager, IFeaturesChecker featuresChecker)
            : base(winType, popupManager)
        {
        }
    }

    /// <summary>The super win's popup controller.</summary>
    public abstract class SuperWinPopupController : ExtraWinPopupController
    {
        protected SuperWinPopupController(ExtraWinType winType, IMachineOpenPopupManager popupManager)
            : base(winType, popupManager)
        {
        }
    }
}

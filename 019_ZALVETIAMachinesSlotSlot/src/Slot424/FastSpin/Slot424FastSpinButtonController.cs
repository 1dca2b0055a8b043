/*
 * Extends the shared fast-spin button so it follows instant-win events. When an instant win
 * triggers, the button's spin state is stopped and the button is disabled. When the instant win
 * finishes, the button is re-enabled and set back to idle. Both handlers return early while the
 * condition resolved in the constructor holds, or before the base class reports its resources as
 * initialized.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using Slots.Common;
using Slots.Common.RemoteResource.Assets;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.FastSpin
{
    public class Slot424FastSpinButtonController :
        FastSpinButtonController,
        IListener<InstantWinEvents.Triggered>,
        IListener<InstantWinEvents.Finished>
    {
        /// <summary>
        /// Resolved once at construction and checked on every event; while it is satisfied,
        /// instant-win events leave the button untouched.
        /// </summary>
        private readonly ICondition _isAnyFreeSpins;

        public Slot424FastSpinButtonController(
            IConditionProvider conditionProvider,
            IGameSession gameSession,
            GameFeatureManager featureManager,
            FastSpinConfirmationController confirmationController,
            FastSpinDataProvider fastSpinDataProvider,
            IUiControlFactory controlFactory,
            IEventAggregator eventAggregator,
            IRemoteLazyAssetsCommander lazyAssetsCommander,
            IGameStateMachine<SpinResponse> stateMachine,
            ISlotStateProvider slotStateProvider
        )
            : base(
                gameSession,
                featureManager,
                confirmationController,
                fastSpinDataProvider,
                controlFactory,
                eventAggregator,
                lazyAssetsCommander,
                stateMachine,
                slotStateProvider
            )
        {
            // Looked up by the key "IsAnyFs", so the provider must know that key by the time this
            // controller is created.
            _isAnyFreeSpins = conditionProvider.GetCondition<ICondition>("IsAnyFs");
        }

        public void Handle(InstantWinEvents.Triggered message)
        {
            if (_isAnyFreeSpins.IsSatisfied() || !ResourcesInitialized)
            {
                return;
            }

            // The stop happens before the disable; Finished reverses this, enabling first and then
            // returning to idle.
            StopSpinButtonClicked();
            DisabledButton();
        }

        public void Handle(InstantWinEvents.Finished message)
        {
            if (_isAnyFreeSpins.IsSatisfied() || !ResourcesInitialized)
            {
                return;
            }
            EnabledButton();
            IdleSpinButton();
        }
    }
}

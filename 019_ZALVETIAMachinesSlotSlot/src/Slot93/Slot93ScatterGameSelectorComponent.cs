/*
 * Scatter game selector that runs on the free-fall state machine. GetStateMachineInternal fetches
 * and caches that machine. Subscribe adds a handler so that entering respin recovery retries the
 * scatter popup with the recovered response, and Unsubscribe removes it. PrepareSlot stops all
 * anticipation animations on every column, using the environment and column count cached in Load.
 * The popup is a Slot93ScatterPopup with four buttons named by item_{0}.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V3;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;
using ReelsEngine.BaseGame.GameStateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    // new ScatterGameSelector.V3 approach
    internal class Slot93ScatterGameSelectorComponent : CompatibleScatterGameSelectorComponent
    {
        private int _slotColumns;
        private GameEnvironment _gameEnvironment;

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _gameEnvironment = context.GameEnvironment;
            _slotColumns = context.SlotParams.SlotColumns;
        }

        /// <summary>
        /// Null until GetStateMachineInternal has run. While it is null, Subscribe and Unsubscribe
        /// leave the respin hook alone.
        /// </summary>
        private FreeFallGameStateMachine<SpinResponse> _stateMachine;

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // Assignment and return happen in one expression, so the cached field and the caller
            // always get the same instance.
            return _stateMachine = ((GameEnvironment)MachineEnvironment).GetGameStateMachine<FreeFallGameStateMachine<SpinResponse>>();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (_stateMachine != null)
            {
                _stateMachine.RespinRecovery.ParamedEntered += OnReSpinRecovered;
            }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            if (_stateMachine != null)
            {
                _stateMachine.RespinRecovery.ParamedEntered -= OnReSpinRecovered;
            }
        }

        private void OnReSpinRecovered(SpinResponse current, SpinResponse previous)
        {
            // Only the current response is used, and the previous one is ignored.
            TryShowPopup(current);
        }

        protected override void PrepareSlot()
        {
            foreach (IReelAnimationActivator anticipator in _gameEnvironment.AnticipatorActivator)
            {
                for (int i = 0; i < _slotColumns; i++)
                {
                    anticipator.Stop(i, 0, 0, 0);
                }
            }
        }

        protected override ScatterGameSelectorPopup CreateScatterPopup()
        {
            return MachineEnvironment.SlotUiControlFactory.CreateAndInitialize<Slot93ScatterPopup>();
        }

        protected override ScatterPopupConfigurationDto GetPopupConfiguration()
        {
            // Four buttons in total; Slot93ScatterPopup dims the three that were not picked.
            return new ScatterPopupConfigurationDto
            {
                ButtonCount = 4,
                ButtonNamePattern = "item_{0}"
            };
        }
    }
}

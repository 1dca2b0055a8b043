using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    /// <summary>
    /// Shows machine 158's fields of the response's mode (its free spins' mode: 0 the one field, 1 two, 2 four) through
    /// its slot switcher, as the slot opens, as free spins play and as they end, and tells the engines' count
    /// (EnginesSwitched) whenever the mode changes.
    /// </summary>
    internal class Slot158FreeSpinsSwitcherComponent : SlotComponent
    {
        private static readonly int[] EngineCounts = { 1, 2, 4 };

        private Slot158SlotSwitcher _switcher;
        private int _mode = -1;

        public override void Initialize()
        {
            base.Initialize();
            var environment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _switcher = new Slot158SlotSwitcher(environment.SlotScene as SceneObject, environment.MultiReelEngines);
            _switcher.Initialize();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntered += OnFreeSpin;
            GameStateMachine.FreeSpin.ParamedEntered += OnFreeSpin;
            GameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndOfFreeSpins;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnFreeSpin;
                GameStateMachine.FreeSpin.ParamedEntered -= OnFreeSpin;
                GameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndOfFreeSpins;
            }

            base.Unsubscribe();
        }

        private void OnFreeSpin(SpinResponse current, SpinResponse previous)
        {
            var isFreeSpins = current.FreeSpins.Count > 0;
            Switch(isFreeSpins ? current.freeSpinModeId : 0, isFreeSpins);
        }

        private void OnEndOfFreeSpins(SpinResponse current, SpinResponse previous)
        {
            Switch(0, false);
        }

        private void Switch(int mode, bool isFreeSpins)
        {
            if (mode == _mode)
            {
                return;
            }

            _mode = mode;
            _switcher.Switch(mode);
            MachineEnvironment.EventAggregator.SendMessage(new Slot158Events.EnginesSwitched(EngineCounts[mode], isFreeSpins));
        }
    }
}

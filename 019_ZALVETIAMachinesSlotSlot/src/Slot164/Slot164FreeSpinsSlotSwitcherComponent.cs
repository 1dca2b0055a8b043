using System;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot164
{
    /// <summary>
    /// Machine 164's slots' switch: the regular spins' slot (engine 0) plays outside free spins; in them (from their start,
    /// or a game opened in them) the free spins' slots the wheel opened (the answer's first game zone, as the wheel sets
    /// it: two to four of engines 1 to 4) play and the others rest. The engines in play are the shared storage's active
    /// engines, which the game state machine reads.
    /// </summary>
    internal class Slot164FreeSpinsSlotSwitcherComponent : SlotComponent
    {
        private const int RegularEngineIndex = 0;

        private readonly Slot164SharedDataStorage _sharedDataStorage;
        private MultiReelEngines _multiReelEngines;

        public Slot164FreeSpinsSlotSwitcherComponent(Slot164SharedDataStorage sharedDataStorage)
        {
            _sharedDataStorage = sharedDataStorage;
        }

        public override void Initialize()
        {
            base.Initialize();
            _multiReelEngines = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines;
            GameStateMachine.InitGame.ParamedEntered += OnGameStart;
            MachineEnvironment.SlotState.StartFreeSpins += OnFreeSpinsStart;
            MachineEnvironment.SlotState.StopFreeSpins += OnFreeSpinsEnd;
            SwitchSlots(0);
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnGameStart;
            }

            if (MachineEnvironment.SlotState != null)
            {
                MachineEnvironment.SlotState.StartFreeSpins -= OnFreeSpinsStart;
                MachineEnvironment.SlotState.StopFreeSpins -= OnFreeSpinsEnd;
            }

            base.Unsubscribe();
        }

        private void OnGameStart(SpinResponse current, SpinResponse previous)
        {
            SwitchSlots(current.CurrentFreeSpins > 0 ? GetSlotsCount(current) : 0);
        }

        private void OnFreeSpinsStart(SpinResponse current)
        {
            SwitchSlots(GetSlotsCount(current));
        }

        private void OnFreeSpinsEnd(SpinResponse current)
        {
            SwitchSlots(0);
        }

        private static int GetSlotsCount(SpinResponse response)
        {
            var zones = response?.ActiveGameZones;
            return zones != null && zones.Count > 0
                ? Math.Max(1, Math.Min(zones[0], Slot164SlotParams.FreeSpinsSlotsCount))
                : Slot164SlotParams.FreeSpinsSlotsCount;
        }

        /// <summary>No free spins' slot: the regular one plays; else the free spins' first slots, as many as given.</summary>
        private void SwitchSlots(int freeSpinsSlotsCount)
        {
            _sharedDataStorage.ActiveEngines.Clear();
            if (freeSpinsSlotsCount == 0)
                _sharedDataStorage.ActiveEngines.Add(RegularEngineIndex);
            else
                _sharedDataStorage.ActiveEngines.AddRange(Enumerable.Range(RegularEngineIndex + 1, freeSpinsSlotsCount));

            for (var engine = 0; engine < _multiReelEngines.ReelEngines.Count; engine++)
            {
                _multiReelEngines.ReelEngines[engine].Active = _sharedDataStorage.ActiveEngines.Contains(engine);
            }
        }
    }
}

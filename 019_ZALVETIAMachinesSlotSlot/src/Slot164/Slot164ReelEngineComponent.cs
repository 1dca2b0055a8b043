using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot164
{
    /// <summary>
    /// Machine 164's reel engines, one an engine: in free spins the wild reels the wheel gave (the wild reels' table's row
    /// of the free spins' mode's sector, the wheel's id modulo its eight sectors) play their wild animation on each free
    /// spins' slot in play once it stops (the animation's name, "wild", is invented).
    /// </summary>
    public class Slot164ReelEngineComponent : MultiEngineReelEngineComponent
    {
        private const int WheelSectorsCount = 8;
        private const string WildAnimation = "wild";

        private readonly List<List<int>> _wildReelsTable;
        private List<int> _wildReels = new List<int>();

        public Slot164ReelEngineComponent(List<List<int>> wildReelsTable)
        {
            _wildReelsTable = wildReelsTable;
        }

        public override void Initialize()
        {
            base.Initialize();
            GameStateMachine.FreeSpin.ParamedEntered += OnFreeSpin;
            GameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndOfFreeSpins;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.FreeSpin.ParamedEntered -= OnFreeSpin;
                GameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndOfFreeSpins;
            }
            base.Unsubscribe();
        }

        protected override ZALVETIA.Machines.Core.ReelEngine CreateReelEngine(int index, MultiEngineMachineEnvironment environment)
        {
            var engine = base.CreateReelEngine(index, environment);
            if (index > 0)
            {
                engine.SlotsStoped += () => PlayWildReels(engine);
            }
            return engine;
        }

        private void OnFreeSpin(SpinResponse current, SpinResponse previous)
        {
            var sector = current.freeSpinModeId % WheelSectorsCount;
            _wildReels = current.freeSpinModeId >= 0 && sector < _wildReelsTable.Count ? _wildReelsTable[sector] : new List<int>();
        }

        private void OnEndOfFreeSpins(SpinResponse current, SpinResponse previous)
        {
            _wildReels = new List<int>();
        }

        private void PlayWildReels(ZALVETIA.Machines.Core.ReelEngine engine)
        {
            if (!engine.Active)
            {
                return;
            }

            foreach (var reel in _wildReels)
            {
                for (var row = 0; row < engine.ReelConfig.LineCount; row++)
                {
                    var entity = engine.GetStopedEntity(reel, row);
                    if (entity != null)
                    {
                        engine.StartAnimation(entity, WildAnimation);
                    }
                }
            }
        }
    }
}

using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot101.MysteryWilds
{
    /// <summary>
    /// A mystery icon of machine 101 that turns wild: as the reels stop, each cell showing it gets its wild drawn over it,
    /// playing the wild's animation, and the reels' deceleration, which 101's footer holds back while a mystery icon
    /// shows, is sent; the wilds drawn go as the next spin is asked.
    /// </summary>
    internal abstract class Slot101MysteryWildsComponent : EnvironmentComponent
    {
        private readonly int _mysteryIconId;
        private readonly int _wildIconId;
        private ReelEngine _reelEngine;

        protected Slot101MysteryWildsComponent(int mysteryIconId, int wildIconId)
        {
            _mysteryIconId = mysteryIconId;
            _wildIconId = wildIconId;
        }

        public override void Initialize()
        {
            base.Initialize();
            _reelEngine = MachineEnvironment.ReelEngine;
            _reelEngine.SlotsStoped += OnSlotsStopped;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedEntering += OnRequest;
        }

        public override void Unsubscribe()
        {
            if (_reelEngine != null)
            {
                _reelEngine.SlotsStoped -= OnSlotsStopped;
            }
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntering -= OnRequest;
            }
            base.Unsubscribe();
        }

        private void OnRequest(SpinResponse current, SpinResponse previous)
        {
            _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
        }

        private void OnSlotsStopped()
        {
            var viewReels = MachineEnvironment.ResponseWrapper.SpinResult?.viewReels;
            if (viewReels == null || !viewReels.Any(reel => reel.Contains(_mysteryIconId)))
            {
                return;
            }

            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    if (viewReels[reel][line] == _mysteryIconId)
                    {
                        _reelEngine.SubstituteEntity(reel, line, _mysteryIconId, _wildIconId, true);
                    }
                }
            }

            MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();
        }
    }

    /// <summary>The crab: mystery icon 14 turning into wild 16 (the pairing is invented).</summary>
    internal class Slot101CrabWildsComponent : Slot101MysteryWildsComponent
    {
        public Slot101CrabWildsComponent() : base(Slot101Constants.MysteryIconIds[0], Slot101Constants.W1)
        {
        }
    }

    /// <summary>The whale: mystery icon 15 turning into wild 17 (the pairing is invented).</summary>
    internal class Slot101WhaleWildsComponent : Slot101MysteryWildsComponent
    {
        public Slot101WhaleWildsComponent() : base(Slot101Constants.MysteryIconIds[1], Slot101Constants.W2)
        {
        }
    }
}

using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.MultiEngine.StateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot178;
using ZALVETIA.Machines.Slot.Slot.Slot178.Animation;
using ZALVETIA.Machines.Slot.Slot.Slot178.Scatter;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 178 (on 137's builder, whose anim reel engine its own extends): 137's
    /// engines and re-spins on its re-spins' state machine (a scatter goes on to the re-spins), its anim reel engine, its
    /// scatter pick's popups, its free spins' background and its big and mega wins, skipped on a scatter.
    /// </summary>
    public class Slot178Builder : Slot137Builder
    {
        public Slot178Builder(ISlotConfigManager slotConfigManager) : base(slotConfigManager)
        {
        }

        protected override Slot137AnimReelEngineComponent CreateAnimReelEngine()
        {
            return new Slot178AnimReelEngineComponent(RespinDetector, AnimEngineIndex, RegularEngineIndex, Slot178Constants.SelectScatterMiniGameIds);
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new CustomMultiEngineGameStateMachineComponent<Slot178RespinStateMachine<SpinResponse>>(AnimEngineIndex));
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new Slot178MegaWinComponent());
            _components.Add(new Slot178BigWinComponent());
        }

        protected override void BuildScatterGameComponent()
        {
            _components.Add(new Slot178ScatterGameSelectorComponent(Slot178Constants.SelectScatterMiniGameIds));
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new Slot178FreeSpinsBgComponent());
        }
    }
}

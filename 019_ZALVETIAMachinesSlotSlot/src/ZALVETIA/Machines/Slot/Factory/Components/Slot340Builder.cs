using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds Slot340 from its module (in the form of 222's and 451's builders): the
    /// multi-engine game state machine's set without the common wild activator, its default reel engine first, and its
    /// fake reels updated as the game starts (their free spins' recovery update stands on the generic state machine that
    /// its free spins take, which no file of 340 registers).
    /// </summary>
    public class Slot340Builder : MultiEngineGameStateMachineIocBuilder<Slot340BuilderModule>
    {
        public Slot340Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            Bootstrapper.RemoveComponent<CommonWildActivatorComponent>();
            Bootstrapper
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>();
        }
    }
}

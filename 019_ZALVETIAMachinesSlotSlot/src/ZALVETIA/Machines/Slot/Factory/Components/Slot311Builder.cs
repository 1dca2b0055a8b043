using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot311.Modules;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Slot 311 builder: 424's components on its module (Slot311BuilderModule), with 311's fake reels made as the game
    /// loads and again as each spin is asked for (its recovery's update 424's builder adds).
    /// </summary>
    public class Slot311Builder : Slot424Builder<Slot311BuilderModule>
    {
        public Slot311Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();

            Bootstrapper
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot311FakeReelsMakeRequestUpdateComponent>();
        }
    }
}

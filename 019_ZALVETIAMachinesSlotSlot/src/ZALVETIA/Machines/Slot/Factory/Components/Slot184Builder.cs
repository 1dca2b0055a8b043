using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Slot.Slot184;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 184 (in the form of 147's and 177's builders): one slot whose four
    /// progressive jackpots' panel and good fortune read its custom config (loaded before the components are built).
    /// </summary>
    public class Slot184Builder : DynamicGameStateMachineBuilder
    {
        private readonly ISlotConfigManager _slotConfigManager;
        private Slot184CustomGameConfig _slotConfig;

        public Slot184Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot184SlotParams();
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot184CustomGameConfig>(subGameId);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new Slot184JackpotComponent(_slotConfig));
        }

        /// <summary>Its good fortune wraps the spin animations' stops, so it comes after them (as 147's builder adds its own).</summary>
        protected override void BuildSpinAnimationComponents()
        {
            base.BuildSpinAnimationComponents();
            _components.Add(new Slot184GoodFortuneComponent(_slotConfig));
        }
    }
}

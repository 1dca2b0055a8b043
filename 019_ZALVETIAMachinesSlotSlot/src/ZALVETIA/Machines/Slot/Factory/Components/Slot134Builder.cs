using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Slot.Slot134;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Assembles the Slot134 game (in the form of 177's, which stands on 134's wheel and wild): its substitute wild,
    /// its wheel of fortune as the scatter, and its free spins' sticky wilds: the collectable mode's, with its prizes'
    /// header, and the other modes' plain ones. _slotConfig is null until BuildCustomGameConfig runs, and the wheel
    /// reads it.
    /// </summary>
    public class Slot134Builder : DynamicGameStateMachineBuilder
    {
        private readonly ISlotConfigManager _slotConfigManager;
        private Slot134Config _slotConfig;

        public Slot134Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot134SlotParams();
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot134Config>(subGameId);
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new Slot134SubstituteWildComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            var wheel = new Slot134WheelOfFortuneBonus(EventAggregator, _slotConfig);
            wheel.WithBonusId(Slot134Constants.WheelOfFortuneIconId);
            _components.Add(new Slot134WheelOfFortuneComponent(wheel));
            _components.Add(new Slot134CollectableComponent(new Slot134CollectableHelper(Slot134Constants.WildIconId)));
            _components.Add(new Slot134StickyWildComponent(new Slot134StickyWildHelper(Slot134Constants.WildIconId)));
        }
    }
}

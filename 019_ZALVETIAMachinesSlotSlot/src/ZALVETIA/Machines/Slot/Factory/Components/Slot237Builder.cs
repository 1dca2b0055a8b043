using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Slot.Slot237;
using ZALVETIA.Machines.Slot.SlotCommon.Slot237;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot237 game components: the game state machine's set, with its big and mega wins (Slot240's,
    /// which also celebrate what its bonus won as the slot leaves it) and its key indicator on its own config. Its
    /// progressive chests wait on a multi-engine environment, which their flights take and this builder makes not.
    /// </summary>
    public class Slot237Builder : CommonGameStateMachineBuilder
    {
        private readonly ISlotConfigManager _slotConfigManager;
        private Slot237Config _slotConfig;

        public Slot237Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot237Config>(subGameId);
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new Slot237MegaWinComponent());
            _components.Add(new Slot237BigWinComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            _components.Add(new Slot237KeyProgressionIndicatorComponent(_slotConfig));
        }
    }
}

using System.Linq;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator
{
    /// <summary>
    /// The icon enumerators of a multi-engine slot that each start on their part of the
    /// start's view: the start's view (row by row, as the server gives it) goes through the modifiers in their order,
    /// then each engine's enumerator takes the cells of its place.
    /// </summary>
    public class MultiEngineModifiableIconEnumeratorComponent : MultiEngineIconEnumeratorComponent
    {
        private readonly IViewReelsModifier[] _modifiers;

        public MultiEngineModifiableIconEnumeratorComponent(params IViewReelsModifier[] modifiers)
        {
            _modifiers = modifiers;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            var initialReels = MachineEnvironment.ResponseWrapper?.REStartGameResponse?.InitialReels;
            if (initialReels == null || initialReels.Count == 0)
                return;

            var rows = initialReels.Select(row => row.ToList()).ToList();
            foreach (var modifier in _modifiers)
                rows.ApplyModifier(modifier);
            var viewReels = rows.Transpose();
            var mappings = _multiEnvironment.MultiSlotParams.ReelMappings;
            for (var engine = 0; engine < _multiEnvironment.EnginesCount; engine++)
                _multiEnvironment.MultiIconEnumerators[engine].SetInitialReels(mappings[engine].ExtractSubViewReels(viewReels));
        }
    }
}

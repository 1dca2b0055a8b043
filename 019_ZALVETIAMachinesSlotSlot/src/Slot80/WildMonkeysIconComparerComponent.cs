/*
 * Installs WildMonkeysIconDrawOrderComparer as the icon draw order comparer; the context kept in
 * Load is used in Initialize, so Load must come first.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysIconComparerComponent : SlotComponent
    {
        LoadContext _context;
        public override void Load(LoadContext context)
        {
            _context = context;
        }

        public override void Initialize()
        {
            _context.GameEnvironment.IconRenderObject.IconDrawOrderComparer = new WildMonkeysIconDrawOrderComparer();
        }
    }
}

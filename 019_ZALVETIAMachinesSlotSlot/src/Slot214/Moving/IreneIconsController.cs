using Evtero.Scene.V3;
using ZALVETIA.Machines.Slot.Slot.Slot182.Bugs;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Moving
{
    /// <summary>The second walking character's icons: they walk as the first's, under her own name convention.</summary>
    internal class IreneIconsController : SherlockIconsController
    {
        public IreneIconsController(AbstractNode scene, IMovableIconsNameConvention nameConvention)
            : base(scene, nameConvention)
        {
        }
    }
}

using System;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot62
{
    /// <summary>
    /// Machine 62's anticipations: the config's, and the re-spins' one, which its re-spin action plan plays as
    /// anticipation 2 on every reel after a stopped one (frames "reel_{reel}_anticipation_2", as the others are named).
    /// </summary>
    internal class Slot62AnticipatorsActivatorComponent : AnticipatorsActivatorComponent
    {
        private const int ReSpinAnticipation = 2;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            if (_anticipationIcons.Length <= ReSpinAnticipation)
            {
                Array.Resize(ref _anticipationIcons, ReSpinAnticipation + 1);
            }
        }
    }
}

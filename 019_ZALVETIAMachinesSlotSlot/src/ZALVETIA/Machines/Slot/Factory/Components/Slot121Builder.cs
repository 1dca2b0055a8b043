using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 121: the default component set on the game state machine (a scatter pay listens to it),
    /// with the machine's scatter icons (GetScatterIcons) in its parameters, so its spins' scatter animations
    /// know them.
    /// </summary>
    public class Slot121Builder : CommonGameStateMachineBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            var parameters = (DefaultGraphicsSlotParams)base.GetSlotParameters();
            parameters.ScatterIcons = GetScatterIcons().ConvertAll(icon => new IconDescr(icon));
            return parameters;
        }

        /// <summary>The scatter icon of machine 121: icon 0.</summary>
        protected virtual List<int> GetScatterIcons()
        {
            return new List<int>() { 0 };
        }
    }
}

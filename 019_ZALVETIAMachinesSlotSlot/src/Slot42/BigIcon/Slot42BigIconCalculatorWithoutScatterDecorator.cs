using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Components.BigIcon;
using ZALVETIA.Machines.Slot.Components.BigIcon.Calculator;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot42.BigIcon
{
    /// <summary>
    /// Decorator that reports big icons only when none of the icons is a scatter.
    /// </summary>
    public class Slot42BigIconCalculatorWithoutScatterDecorator : IBigIconCalculator
    {
        private readonly IGraphicsSlotParams _graphicsSlotParams;
        private readonly IBigIconCalculator _decoreeCalculator;

        public Slot42BigIconCalculatorWithoutScatterDecorator(IGraphicsSlotParams graphicsSlotParams,
            IBigIconCalculator decoreeCalculator)
        {
            _graphicsSlotParams = graphicsSlotParams;
            _decoreeCalculator = decoreeCalculator;
        }

        public IEnumerable<BigIconDto> GetIcons()
        {
            return _decoreeCalculator.GetIcons();
        }

        public bool IsBigIcons()
        {
            // The inner calculator must report big icons as well. The scatter id
            // list is rebuilt for each icon, and GetIcons calls the inner calculator again each
            // time.
            return _decoreeCalculator.IsBigIcons() &&
                   GetIcons().All(i => !_graphicsSlotParams.ScatterIcons.Select(s => s.IconIndex).Contains(i.Id));
        }
    }
}

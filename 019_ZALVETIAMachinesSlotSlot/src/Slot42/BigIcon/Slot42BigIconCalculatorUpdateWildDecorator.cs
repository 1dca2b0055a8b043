/*
 * Passes another big-icon calculator's results through, but every icon whose id equals WildIconId
 * gets the next id up; IsBigIcons is forwarded unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Components.BigIcon;
using ZALVETIA.Machines.Slot.Components.BigIcon.Calculator;

namespace ZALVETIA.Machines.Slot.Slot.Slot42.BigIcon
{
    public class Slot42BigIconCalculatorUpdateWildDecorator : IBigIconCalculator
    {
        private const int WildIconId = 2;

        private readonly IBigIconCalculator _decoreeCalculator;
        
        public Slot42BigIconCalculatorUpdateWildDecorator(IBigIconCalculator decoreeCalculator)
        {
            _decoreeCalculator = decoreeCalculator;
        }

        public IEnumerable<BigIconDto> GetIcons()
        {
            // ToList enumerates the inner sequence once, so the loop changes the same objects that
            // are returned. Example: ids 1, 2, 5 come back as 1, 3, 5.
            var source = _decoreeCalculator.GetIcons().ToList();

            foreach (var icon in source)
            {
                if (icon.Id == WildIconId)
                {
                    icon.Id = icon.Id + 1;
                }
            }

            return source;
        }

        public bool IsBigIcons()
        {
            return _decoreeCalculator.IsBigIcons();
        }
    }
}

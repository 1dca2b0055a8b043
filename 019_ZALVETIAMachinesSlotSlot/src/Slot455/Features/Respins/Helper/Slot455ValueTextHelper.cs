/*
 * Formats a scatter value for display. Multiplier values go through the given format string, so
 * "x{0}" with 3 gives "x3"; other types use plain ToString.
 */
using ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Helper;

public static class Slot455ValueTextHelper
{
    public static string GetValueText(Slot455ScatterType type, int value, string multiplierFormat)
    {
        if (type == Slot455ScatterType.Multiplier)
        {
            return string.Format(multiplierFormat, value);
        }

        return value.ToString();
    }
}

namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    /// <summary>
    /// The values machine 137's family's cash icons show: the bet times the icon's place among the cash icons, from one
    /// (the multipliers are invented: no file gives them).
    /// </summary>
    public class Slot137IconsValueProvider
    {
        public double GetValue(int cashIconIndex, double bet)
        {
            return bet * (cashIconIndex + 1);
        }
    }
}

using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    /// <summary>A wheel of fortune's settings: the bet multiples its coins sectors pay.</summary>
    public interface IWheelOfFortuneConfig
    {
        IEnumerable<float> CoinsMultipliers { get; }
    }
}

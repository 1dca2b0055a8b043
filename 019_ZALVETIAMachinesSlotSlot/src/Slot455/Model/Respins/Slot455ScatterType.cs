namespace ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins
{
    /// <summary>
    /// Scatter 的类型。
    /// </summary>
    public enum Slot455ScatterType
    {
        /// <summary>
        /// 倍数效果。
        /// </summary>
        Multiplier = 0,

        /// <summary>
        /// 免费旋转效果。
        /// </summary>
        FreeSpins = 1,
    }
}

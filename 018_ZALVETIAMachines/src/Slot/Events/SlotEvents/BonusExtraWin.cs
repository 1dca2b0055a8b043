namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>The bonus won an extra win of this kind (the server's win type name).</summary>
        public class BonusExtraWin
        {
            public BonusExtraWin(string winType)
            {
                WinType = winType;
            }

            public string WinType { get; }
        }
    }
}

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Conditions
{
    /// <summary>
    /// The machine's condition names, so its registrar and their users agree on the keys.
    /// </summary>
    public class Slot367ConditionConstants
    {
        public const string IsRespinUpgrade = "IsRespinUpgrade";
        public const string IsLeftRespinMode = "IsLeftRespinMode";
        public const string IsRightRespinMode = "IsRightRespinMode";
    }
}

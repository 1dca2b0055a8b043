namespace ZALVETIA.Machines.Slot.Slot.Slot408.Conditions
{
    /// <summary>The machine's conditions' names, as its registrar registers them and its action providers ask for them.</summary>
    public class Slot408ConditionConstants
    {
        public const string IsFreeSpinMode = "IsFreeSpinMode";
        public const string IsJackpotAnticipation = "IsJackpotAnticipation";
    }
}

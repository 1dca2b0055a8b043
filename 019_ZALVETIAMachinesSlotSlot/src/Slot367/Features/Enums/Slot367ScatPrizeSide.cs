namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums
{
    /// <summary>The bowl (left or right) a scatter's prize goes to.</summary>
    public enum Slot367ScatPrizeSide
    {
        LeftPrize,
        RightPrize
    }
}

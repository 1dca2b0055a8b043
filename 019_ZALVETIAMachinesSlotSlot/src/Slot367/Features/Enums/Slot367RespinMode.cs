namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums
{
    /// <summary>The re-spins a spin began: by the left lion, the right lion, both, or both pots.</summary>
    public enum Slot367RespinMode
    {
        None,
        LeftLion,
        RightLion,
        BothLions,
        BothPots
    }
}

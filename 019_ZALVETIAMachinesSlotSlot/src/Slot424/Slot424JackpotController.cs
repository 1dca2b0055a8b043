namespace ZALVETIA.Machines.Slot.Slot.Slot424
{
    /// <summary>
    /// The machine's jackpot controller, which its jackpot module registers for its scope. No file calls a member of it
    /// or hands it anything, so it holds nothing more.
    /// </summary>
    public class Slot424JackpotController
    {
    }
}

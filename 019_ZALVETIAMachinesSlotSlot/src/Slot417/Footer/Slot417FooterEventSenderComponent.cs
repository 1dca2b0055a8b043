using ZALVETIA.Machines.Slot.Slot.Slot455.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Footer
{
    /// <summary>
    /// Tells the footer what the game state machine does with a spin, but no win while the re-spins run (their win is
    /// told as they end), as 455's sender does.
    /// </summary>
    public class Slot417FooterEventSenderComponent : Slot455FooterEventSenderComponent
    {
    }
}

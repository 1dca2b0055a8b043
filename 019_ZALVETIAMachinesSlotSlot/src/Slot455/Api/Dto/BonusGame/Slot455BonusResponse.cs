namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.BonusGame
{
    /// <summary>
    /// The server's answer to a pick of the bonus game (this machine plays none: its conditions call
    /// no bonus, and nothing reads the answer).
    /// </summary>
    public class Slot455BonusResponse
    {
    }
}

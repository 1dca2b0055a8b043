namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping
{
    /// <summary>
    /// A jackpot's id to the name of its popup's type ("mini", "grand"...).
    /// </summary>
    public interface IJackpotPopupTypeMapping
    {
        string GetType(int jackpotId);
    }
}

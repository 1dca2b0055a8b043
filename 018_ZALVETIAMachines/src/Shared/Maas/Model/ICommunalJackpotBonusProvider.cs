namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// A start model with the communal jackpots' bonus.
    /// </summary>
    public interface ICommunalJackpotBonusProvider
    {
        CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; }
    }
}

using ZALVETIA.Machines.Managers;

namespace ZALVETIA.Machines.Shared.Managers
{
    /// <summary>
    /// The slot's bet manager (the bet chosen and its value), as the machines' features read it.
    /// </summary>
    public interface IBetManagerProvider
    {
        GameFeatureManager BetManager { get; }
    }
}

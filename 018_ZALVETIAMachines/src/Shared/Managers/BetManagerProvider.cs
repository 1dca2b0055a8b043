using ZALVETIA.Machines.Managers;

namespace ZALVETIA.Machines.Shared.Managers
{
    /// <summary>
    /// The slot's bet manager as its scope gives it (read by the machines' features: 414's re-spins'
    /// flows and sticky icons' processor, whose module registers it).
    /// </summary>
    public class BetManagerProvider : IBetManagerProvider
    {
        public BetManagerProvider(GameFeatureManager betManager)
        {
            BetManager = betManager;
        }

        public GameFeatureManager BetManager { get; }
    }
}

using System.Linq;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot408.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Landing
{
    /// <summary>
    /// The landing of the scatters that lead to the machine's social jackpot (the one it anticipates on its last reel), on
    /// its one engine: each scatter plays its landing while the three that pay can still land (counted
    /// at most one a reel); the count is invented.
    /// </summary>
    public class Slot408JackpotLandingComponent : ParametricLandingAnimationComponent<ParametricLandingAnimator>
    {
        private const int EngineIndex = 0;
        private const int ScattersToWin = 3;

        public Slot408JackpotLandingComponent(Slot408IconsConfig iconsConfig)
            : base(EngineIndex, false, ScattersToWin, new[] { 1, 1, 1, 1, 1 }, iconsConfig.ScatterIcons.ToArray())
        {
        }
    }
}

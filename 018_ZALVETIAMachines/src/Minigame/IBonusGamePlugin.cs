/*
 * A bonus game that plugs into a machine as a plugin and also takes part in back navigation.
 */
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Navigation;

namespace ZALVETIA.Machines.Minigame
{
    public interface IBonusGamePlugin : IPlugin, INavigationBackSupport
    {
        void Initialize();
        void Deinitialize();
    }
}

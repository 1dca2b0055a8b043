/*
 * Registers three response converters. Spin and start game responses go through the Slot93
 * providers, which rewrite icon 12 runs with IconConverter. Scatter mini game messages use the
 * shared scatter provider.
 */
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    public class Slot93ResponseProviderFactory : ProviderFactory
    {
        public Slot93ResponseProviderFactory()
        {
            Register<SpinGameResponse, SpinResponse>(new Slot93SpinResponseProvider());
            Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new Slot93StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}

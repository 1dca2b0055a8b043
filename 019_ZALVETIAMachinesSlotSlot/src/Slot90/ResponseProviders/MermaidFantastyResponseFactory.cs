/*
 * Registers the converters this slot uses to turn server spin, start-game and scatter mini-game
 * messages into engine responses. Spin and start-game use this slot's own providers, and scatter
 * uses the shared one.
 */
using Slots.Common.API.Model.Machine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;

namespace ZALVETIA.Machines.Slot.Slot.Slot90.ResponseProviders
{
    public class MermaidFantastyResponseFactory : ProviderFactory
    {
        public MermaidFantastyResponseFactory()
        {
            Register<SpinGameResponse, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>(
                new MermaidFantastySpinResponseProvider());
            Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(
                new MermaidFantastyStartGameResponseProvider());
            Register<ScatterMiniGameMessage, ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse>(
                new ScatterGameResponseProvider());
        }
    }
}

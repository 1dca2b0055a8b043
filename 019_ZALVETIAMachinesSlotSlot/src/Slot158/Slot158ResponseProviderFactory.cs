/*
 * Registers the three response converters for this machine, each keyed by the incoming message
 * type and the engine-side response type it produces.
 */
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    internal class Slot158ResponseProviderFactory : ProviderFactory
    {
        public Slot158ResponseProviderFactory()
        {
            Register<SpinGameResponse, SpinResponse>(new SpinResponseProvider());
            // Both namespaces define StartGameResponse, so the pair is spelled out in full.
            Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new Slot158StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}

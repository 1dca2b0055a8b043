/*
 * Registers the three converters that turn server messages into engine responses for this slot:
 * spin results, scatter mini-game messages and the start-game response. Only the start-game
 * converter receives the slot config, which it uses to filter reels.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot182;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Response
{
    internal class Slot182ResponseProviderFactory : ProviderFactory
    {
        public Slot182ResponseProviderFactory(Slot182Config slotConfig)
        {
            Register<SpinGameResponse, SpinResponse>(new SpinResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
            // Both namespaces define a type named StartGameResponse, so the server type and the
            // engine type are written out in full.
            Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(
                new Slot182StartGameResponseProvider(slotConfig));
        }
    }
}

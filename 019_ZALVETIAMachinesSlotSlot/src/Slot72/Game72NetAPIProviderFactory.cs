/*
 * Sets up a provider factory for game 72 that, in its constructor, registers one provider for each
 * pairing of a server model message (spin, start game, scatter mini-game) with a reel response
 * type.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using StartGameResponseProvider = ZALVETIA.Machines.Slot.ReelNetAPI.Providers.StartGameResponseProvider;

namespace ZALVETIA.Machines.Slot.Slot.Slot72 {
    internal class Game72NetAPIProviderFactory : ProviderFactory {
        public Game72NetAPIProviderFactory() {
            Register<Slots.Common.API.Model.Machine.SpinGameResponse, SpinResponse>(new SpinResponseProvider());
            Register<Slots.Common.API.Model.Machine.StartGameResponse, StartGameResponse>(new StartGameResponseProvider());
            Register<Slots.Common.API.Model.Machine.ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}

/*
 * Sets up how Slot213 network messages become engine responses. Spin responses go through a
 * converter built with the slot config, while start-game and scatter mini-game messages use the
 * shared providers.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213;
using ZALVETIA.Machines.Slot.Slot.Slot213;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    class Game213NetApiProviderFactory : ProviderFactory
    {
        public Game213NetApiProviderFactory(Slot213Config slotConfig)
        {
            Register<SpinGameResponse, SpinResponse>(new Slot213SpinResponseProvider(slotConfig));
            Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}

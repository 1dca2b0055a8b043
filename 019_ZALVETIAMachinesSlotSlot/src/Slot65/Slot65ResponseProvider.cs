/*
 * Converts server responses for this machine. In the start-game initial reels and in each spin's
 * view reels, icons 13 and 14 are replaced with random ids from 8 to 11 before the reels engine
 * uses them. The factory registers these two converters plus the common scatter converter, keyed
 * by source and target types.
 */
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    public class Slot65StartGameResponseProvider : StartGameResponseProvider
    {
        public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.API.Model.Machine.StartGameResponse response)
        {
            var res = base.ConvertObject(response);
            // One pass per id; IconConverter skips a null reel list.
            IconConverter.ConvertIcons(res.InitialReels, 13);
            IconConverter.ConvertIcons(res.InitialReels, 14);
            return res;
        }
    }

    public class Slot65SpinResponseProvider : SpinResponseProvider
    {
        // Change Lock/Substitute icons to other icons
        public override SpinResponse ConvertObject(SpinGameResponse response)
        {
            var res = base.ConvertObject(response);
            IconConverter.ConvertIcons(res.ViewReels, 13);
            IconConverter.ConvertIcons(res.ViewReels, 14);
            return res;
        }
    }

    public class Slot65ResponseProviderFactory : ProviderFactory
    {
        public Slot65ResponseProviderFactory()
        {
            Register<SpinGameResponse, SpinResponse>(new Slot65SpinResponseProvider());
            Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new Slot65StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}

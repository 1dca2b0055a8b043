/*
 * Registers one provider for each pair of server message and reel-engine response types, all in
 * the constructor.
 */
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
	internal class Game68NetAPIProviderFactory : ProviderFactory
	{
		public Game68NetAPIProviderFactory()
		{
			Register<SpinGameResponse, SpinResponse>(new Game68SpinResponseProvider());
		    // Both namespaces define StartGameResponse, so the names are written out in full.
		    Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(
		        new StartGameResponseProvider());
		    Register<ScatterMiniGameMessage, ScatterResponse>(
		        new ScatterGameResponseProvider());
        }
	}
}

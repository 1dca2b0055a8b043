/*
 * Registers three converters that map server API message types to reel engine types. Start game
 * responses go through the Slot111-specific provider.
 */
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;


namespace ZALVETIA.Machines.Slot.Slot.Slot111
{
	internal class Game111NetAPIProviderFactory : ProviderFactory
	{
		public Game111NetAPIProviderFactory()
		{
			Register<SpinGameResponse, SpinResponse>(new SpinResponseProvider());
			Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new Slot111StartGameResponseProvider());
			Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
		}
	}
}

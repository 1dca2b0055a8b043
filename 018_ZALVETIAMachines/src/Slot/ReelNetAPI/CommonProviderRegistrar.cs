using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;

namespace ZALVETIA.Machines.Slot.ReelNetAPI
{
    /// <summary>
    /// Registers the converters of the server's start, spin and scatter answers into the reels engine's
    /// responses; a machine replaces one by overriding its step.
    /// </summary>
    public class CommonProviderRegistrar : IProviderRegistrar
    {
        public void RegisterProviders(IProviderFactory providerFactory)
        {
            RegisterStartGameProvider(providerFactory);
            RegisterSpinProvider(providerFactory);
            RegisterScatterGameProvider(providerFactory);
        }

        protected virtual void RegisterStartGameProvider(IProviderFactory factory)
        {
            factory.Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(
                new StartGameResponseProvider());
        }

        protected virtual void RegisterSpinProvider(IProviderFactory factory)
        {
            factory.Register<SpinGameResponse, SpinResponse>(new SpinResponseProvider());
        }

        protected virtual void RegisterScatterGameProvider(IProviderFactory factory)
        {
            factory.Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}

using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.ReelNetAPI
{
    /// <summary>
    /// The provider factory of a machine that talks to the server's common net API: the common start,
    /// spin and scatter converters, registered when it is made. It is the machines' core's factory too: a
    /// converter is kept once, whichever of the two interfaces registers or asks for it.
    /// </summary>
    public class NetAPIProviderFactory : ProviderFactory, Core.ReelNetAPI.IProviderFactory
    {
        public NetAPIProviderFactory()
        {
            new CommonProviderRegistrar().RegisterProviders(this);
        }

        public void Register<TIn, TOut>(Core.ReelNetAPI.IProvider<TIn, TOut> provider)
        {
            base.Register<TIn, TOut>(provider);
        }

        Core.ReelNetAPI.IProvider<Tin, Tout> Core.ReelNetAPI.IProviderFactory.GetProvider<Tin, Tout>()
        {
            var provider = GetProvider<Tin, Tout>();
            return provider as Core.ReelNetAPI.IProvider<Tin, Tout> ?? new CoreProvider<Tin, Tout>(provider);
        }

        /// <summary>A reels engine's converter as the core's.</summary>
        private sealed class CoreProvider<Tin, Tout> : Core.ReelNetAPI.IProvider<Tin, Tout>
        {
            private readonly IProvider<Tin, Tout> _provider;

            public CoreProvider(IProvider<Tin, Tout> provider)
            {
                _provider = provider;
            }

            public Tout ConvertObject(Tin obj) => _provider.ConvertObject(obj);

            public void Map(Tin source, Tout target) => _provider.Map(source, target);
        }
    }
}

/*
 * Hooks 376's own converters for the spin and start answers into the provider factory, and takes
 * every other converter from 424's registrar. 376's two route providers are registered first for
 * 424's spin and start response-to-model pairs. 424's registrar then registers its whole set
 * through a wrapping factory that drops any registration whose input is one of those two response
 * types. That way 424's own spin and start converters never reach the real factory, and 376's stay
 * the only ones for those answers.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot376.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot376.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Providers
{
    /// <summary>Slot376's answers' converters: 424's, its start and spin answers read by 376's route providers.</summary>
    public class Slot376MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot424MaasProviderRegistrar _registrar;
        private readonly Slot376MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot376StartGameRouteProvider _startGameRouteProvider;

        public Slot376MaasProviderRegistrar(Slot424MaasProviderRegistrar registrar, Slot376MaasSpinRouteProvider spinRouteProvider,
            Slot376StartGameRouteProvider startGameRouteProvider)
        {
            _registrar = registrar;
            _spinRouteProvider = spinRouteProvider;
            _startGameRouteProvider = startGameRouteProvider;
        }

        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot424MaasSpinResponse, Slot424MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot424MaasStartGameResponse, Slot424MaasStartGameModel>(_startGameRouteProvider);
            // Passing providerFactory here directly would also register 424's own converters for
            // the two response types handled above.
            _registrar.RegisterProviders(new WithoutOwn(providerFactory));
        }

        /// <summary>A provider factory given every converter but the start and spin answers'.</summary>
        private sealed class WithoutOwn : IProviderFactory
        {
            private readonly IProviderFactory _factory;

            public WithoutOwn(IProviderFactory factory)
            {
                _factory = factory;
            }

            public void Register<TIn, TOut>(IProvider<TIn, TOut> provider)
            {
                // The filter looks at the input type only and compares it exactly. A registration
                // from either response type is dropped whatever its output model, while a subclass
                // of either response passes through.
                if (typeof(TIn) != typeof(Slot424MaasSpinResponse) && typeof(TIn) != typeof(Slot424MaasStartGameResponse))
                    _factory.Register(provider);
            }

            /// <summary>
            /// Lookups and Clear are not filtered, so asking for the spin pair returns the 376
            /// provider registered before the wrapping.
            /// </summary>
            public IProvider<TIn, TOut> GetProvider<TIn, TOut>() => _factory.GetProvider<TIn, TOut>();

            public void Clear() => _factory.Clear();
        }
    }
}

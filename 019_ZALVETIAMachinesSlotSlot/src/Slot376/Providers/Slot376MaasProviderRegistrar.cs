using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot376.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Providers
{
    /// <summary>Slot376's answers' converters: 424's, its spin answer read by 376's route provider.</summary>
    public class Slot376MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot424MaasProviderRegistrar _registrar;
        private readonly Slot376MaasSpinRouteProvider _spinRouteProvider;

        public Slot376MaasProviderRegistrar(Slot424MaasProviderRegistrar registrar, Slot376MaasSpinRouteProvider spinRouteProvider)
        {
            _registrar = registrar;
            _spinRouteProvider = spinRouteProvider;
        }

        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot424MaasSpinResponse, Slot424MaasSpinModel>(_spinRouteProvider);
            _registrar.RegisterProviders(new WithoutSpin(providerFactory));
        }

        /// <summary>A provider factory given every converter but the spin answer's.</summary>
        private sealed class WithoutSpin : IProviderFactory
        {
            private readonly IProviderFactory _factory;

            public WithoutSpin(IProviderFactory factory)
            {
                _factory = factory;
            }

            public void Register<TIn, TOut>(IProvider<TIn, TOut> provider)
            {
                if (typeof(TIn) != typeof(Slot424MaasSpinResponse))
                    _factory.Register(provider);
            }

            public IProvider<TIn, TOut> GetProvider<TIn, TOut>() => _factory.GetProvider<TIn, TOut>();

            public void Clear() => _factory.Clear();
        }
    }
}

using Autofac;
using InAppPurchases;
using InAppPurchases.GooglePlay;
using Melretix.Payments;
using Slots.Common.Config;
using Slots.Common.PaymentsV2.NPS;
using Telrania.Http;
using Telrania.Serialization;

namespace BrivaRix.Android
{
    /// <summary>
    /// The Google Play edition's payments: the payment service over the Play Store's billing (launched
    /// from the main activity), its payments kept on the device and verified at the payments gateway
    /// (servers:payments_gateway_url), told to the edition's purchase observer. A payment service is
    /// made for each lifetime scope, with the observer of that scope.
    /// </summary>
    public class GooglePlayPaymentsModule : Module
    {
        private readonly MainActivity _activity;

        public GooglePlayPaymentsModule(MainActivity activity)
        {
            _activity = activity;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new GooglePlayBillingService(new BillingActivity(_activity))).SingleInstance();
            builder.RegisterType<GooglePlayPurchaseService>().As<IPurchaseService<GooglePlayPurchase>>().SingleInstance();
            builder.RegisterType<PaymentContext<GooglePlayPurchase, PaymentExtra>>().SingleInstance();
            builder.RegisterType<PaymentFactory<GooglePlayPurchase, PaymentExtra>>().As<IPaymentFactory<GooglePlayPurchase, PaymentExtra>>().SingleInstance();
            builder.RegisterType<PaymentStorage<GooglePlayPurchase, PaymentExtra>>().As<IPaymentStorage<GooglePlayPurchase, PaymentExtra>>().SingleInstance();
            builder.Register(c => new GooglePlayPaymentVerifier(new UpdateTransactionApiService(
                    PaymentsServicesConfiguration.GetGoogleUpdateTransactionServiceUrl(c.Resolve<IDynamicConfig>().GetValueSafe<string>("servers:payments_gateway_url")),
                    c.Resolve<IHttpService>(), c.Resolve<IDtoFormatter>())))
                .As<IPaymentVerifier<GooglePlayPurchase, PaymentExtra>>().SingleInstance();
            builder.Register(c => new PaymentService<GooglePlayPurchase, PaymentExtra>(c.Resolve<IPurchaseService<GooglePlayPurchase>>(),
                    c.Resolve<PaymentContext<GooglePlayPurchase, PaymentExtra>>(), c.Resolve<IPaymentFactory<GooglePlayPurchase, PaymentExtra>>(),
                    c.Resolve<IPaymentStorage<GooglePlayPurchase, PaymentExtra>>(), c.Resolve<IPaymentVerifier<GooglePlayPurchase, PaymentExtra>>(),
                    c.Resolve<IGooglePlayPurchaseObserver>()))
                .As<IPaymentService<PaymentExtra>>().InstancePerLifetimeScope();
        }
    }
}

using Autofac;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Screen;
using ZALVETIA.Common.Model.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory
{
    /// <summary>
    /// The chase's screens in the program's container: its screen factory, its progress screens'
    /// factory, and a tooltip controller of each chase's tooltip that the factory asks for (by a
    /// Func, a new one each popup). The running chase comes from the dynamic config
    /// (ChaseAvailabilityProvider); the Aztec dig chase's popup walks from the progress the session's
    /// AztecDigChaseProgressManager last kept. The factories check the features (FeaturesChecker, from the
    /// dynamic config) and take the program's control factory as their resource manager.
    /// </summary>
    public class ChallengeChaseModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ChallengeChaseScreenFactory>().As<IChallengeChaseScreenFactory>().SingleInstance();
            builder.RegisterType<ChaseProgressScreenFactory>().As<IChaseProgressScreenFactory>().SingleInstance();
            builder.RegisterGeneric(typeof(ChallengeChaseTooltipController<>));
            builder.RegisterType<ChaseAvailabilityProvider>().As<IChaseAvailabilityProvider>().SingleInstance();
            builder.RegisterType<AztecDigChaseProgressManager>().As<IAztecDigChaseProgressManager>().SingleInstance();
            builder.RegisterType<FeaturesChecker>().As<IFeaturesChecker>().SingleInstance();
            builder.Register(c => (IResourceManager)c.Resolve<IUiControlFactory>()).SingleInstance();
        }
    }
}

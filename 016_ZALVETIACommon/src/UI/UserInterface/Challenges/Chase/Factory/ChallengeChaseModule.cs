using Autofac;
using ZALVETIA.Common.Model.Challenges.Chase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory
{
    /// <summary>
    /// The chase's screens in the program's container: its screen factory, its progress screens'
    /// factory, and a tooltip controller of each chase's tooltip that the factory asks for (by a
    /// Func, a new one each popup). The running chase comes from the dynamic config
    /// (ChaseAvailabilityProvider).
    /// </summary>
    public class ChallengeChaseModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ChallengeChaseScreenFactory>().As<IChallengeChaseScreenFactory>().SingleInstance();
            builder.RegisterType<ChaseProgressScreenFactory>().As<IChaseProgressScreenFactory>().SingleInstance();
            builder.RegisterGeneric(typeof(ChallengeChaseTooltipController<>));
            builder.RegisterType<ChaseAvailabilityProvider>().As<IChaseAvailabilityProvider>().SingleInstance();
        }
    }
}

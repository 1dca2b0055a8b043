using System.Text.RegularExpressions;
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// The machines' mini games, each registered as its own type (MiniGame{id}, or with its name after the number, made with the bonus's start
    /// parameters and the services its constructor takes), and the host that plays them on a machine's bonus; each
    /// older video slot that the container makes is joined to the host (its bonus requests).
    /// </summary>
    public class MiniGamesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(typeof(BonusGameHost).Assembly)
                .Where(t => !t.IsAbstract && typeof(IBonusGamePlugin).IsAssignableFrom(t) && Regex.IsMatch(t.Name, @"^MiniGame\d+[A-Za-z]*$"))
                .ExternallyOwned();
            builder.RegisterType<BonusGameHost>().SingleInstance().AutoActivate();
        }

        protected override void AttachToComponentRegistration(IComponentRegistryBuilder componentRegistry, IComponentRegistration registration)
        {
            if (typeof(ISlotPlugin).IsAssignableFrom(registration.Activator.LimitType))
            {
                registration.ConfigurePipeline(pipeline => pipeline.Use(PipelinePhase.Activation, (context, next) =>
                {
                    next(context);
                    context.Resolve<BonusGameHost>().Attach((ISlotPlugin)context.Instance);
                }));
            }
        }
    }
}

using System.Text.RegularExpressions;
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// The machines' mini games, each registered as its own type (MiniGame{id}, or with its name after the number, or in its machine's folder, made with the bonus's start
    /// parameters and the services its constructor takes), and the host that plays them on a machine's bonus; each
    /// older video slot that the container makes is joined to the host (its bonus requests).
    /// </summary>
    public class MiniGamesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(typeof(BonusGameHost).Assembly)
                .Where(t => !t.IsAbstract && typeof(IBonusGamePlugin).IsAssignableFrom(t) && (Regex.IsMatch(t.Name, @"^MiniGame\d+[A-Za-z]*$") || InMachineFolder(t, @"MiniGame\d+") && t.GetConstructors().Length > 0))
                .ExternallyOwned();
            builder.RegisterType<BonusGameHost>().SingleInstance().AutoActivate();
        }

        /// <summary>
        /// Whether the type is a mini game of a machine's own folder (MiniGame{id}, or its MiniGame folder: 30's, 35's; 222's Minigame222) not
        /// named after its number (a name after the number is found by it, the rest of such a name a part, as 164's MiniGame164Part1).
        /// </summary>
        internal static bool InMachineFolder(System.Type type, string folder) =>
            !Regex.IsMatch(type.Name, @"^MiniGame\d") && Regex.IsMatch(type.Namespace ?? "", $@"\.{folder}(\.MiniGame)?$", RegexOptions.IgnoreCase);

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

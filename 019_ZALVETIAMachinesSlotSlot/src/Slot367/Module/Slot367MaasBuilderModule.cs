using Autofac;
using ZALVETIA.Machines.Slot.Slot.Slot367.Components;
using ZALVETIA.Machines.Slot.Slot.Slot414.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Module
{
    /// <summary>
    /// Slot367's game module: machine 414 is built on this machine's parts (its icons',
    /// params' and progression configs, re-spins' modes, sticky icons, routes and answers) and its builder adds the same
    /// components, so the module is 414's, with this machine's social jackpot and background. No file holds this
    /// machine's own config, params, conditions or workers: it takes 414's, which read 367's config sections.
    /// </summary>
    public class Slot367MaasBuilderModule : Slot414MaasBuilderModule
    {
        /// <summary>The social jackpot's name, as the builder adds its component.</summary>
        protected override string SocialJackpot => "Slot367MegaJackpot";

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.Register(c => new Slot367CustomBackgroundComponent()).InstancePerLifetimeScope();
        }
    }
}

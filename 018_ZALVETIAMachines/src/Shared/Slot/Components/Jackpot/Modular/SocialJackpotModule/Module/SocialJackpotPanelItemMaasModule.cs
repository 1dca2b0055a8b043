using Autofac;
using Autofac.Core;
using Slots.Common.API.Model.SocialJackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Data;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module
{
    /// <summary>
    /// One social jackpot of a MAAS machine's panel: its pool (from the MAAS start), its amount in the panel, and its
    /// item's controller (the won amount and anticipation), each also under the jackpot's dependency name, by which
    /// the machine's parts and its builder's social jackpot component ask for them. The item's structure and the
    /// instance's name (the server's social jackpot's) change nothing here: the stand-in keeps no social jackpots.
    /// </summary>
    public class SocialJackpotPanelItemMaasModule : Autofac.Module
    {
        private readonly NamedJackpot _type;
        private readonly string _dependencyConstant;

        public SocialJackpotPanelItemMaasModule(NamedJackpot type, string dependencyConstant, JackpotItemStructureType jackpotItemType, string instanceId)
        {
            _type = type;
            _dependencyConstant = dependencyConstant;
        }

        protected override void Load(ContainerBuilder builder)
        {
            var type = new TypedParameter(typeof(NamedJackpot), _type);
            var data = ResolvedParameter.ForNamed<ISocialJackpotDataProvider>(_dependencyConstant);
            builder.RegisterType<MaasSocialJackpotDataProvider>().Named<ISocialJackpotDataProvider>(_dependencyConstant).InstancePerLifetimeScope();
            builder.RegisterType<SocialJackpotElementDataCalculator>().WithParameter(type).WithParameter(data)
                .As<IJackpotElementDataCalculator>().InstancePerLifetimeScope();
            builder.RegisterType<SocialJackpotItemController>().WithParameter(type).WithParameter(data)
                .AsSelf().As<ISocialJackpotItemController>().As<ISocialJackpotItemAnticipationController>()
                .Named<SocialJackpotItemController>(_dependencyConstant)
                .Named<ISocialJackpotItemController>(_dependencyConstant)
                .Named<ISocialJackpotItemAnticipationController>(_dependencyConstant)
                .InstancePerLifetimeScope();
        }
    }
}

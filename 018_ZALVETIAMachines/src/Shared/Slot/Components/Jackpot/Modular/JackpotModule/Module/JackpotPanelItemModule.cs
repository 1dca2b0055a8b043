using Autofac;
using Slots.Common.API.Model.SocialJackpot;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Item.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Data;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module
{
    /// <summary>
    /// One jackpot of a machine's panel. Its amount is the machine's calculator's for it (a local or MAAS source: the
    /// machine's module registers it), the start's multiplier for it times the bet (the local statistics' and slot data's
    /// sources, which no module gives a calculator: made here) or the social jackpots' pool for it (the social data source,
    /// made here). The panel shows every item as it is updated; an item whose update behaviour is Independent or
    /// OnJackpotDataModelUpdate is also shown again on its own as its amount changes (its behaviour registered here).
    /// No file tells what the item's structure changes: it changes nothing.
    /// </summary>
    public class JackpotPanelItemModule : Autofac.Module
    {
        private readonly NamedJackpot _type;
        private readonly JackpotDataSource _dataSource;
        private readonly JackpotUpdateBehavior _jackpotUpdateBehavior;

        public JackpotPanelItemModule(NamedJackpot type, JackpotDataSource dataSource, JackpotItemStructureType jackpotItemType = JackpotItemStructureType.Safe,
            JackpotUpdateBehavior jackpotUpdateBehavior = JackpotUpdateBehavior.Default)
        {
            _type = type;
            _dataSource = dataSource;
            _jackpotUpdateBehavior = jackpotUpdateBehavior;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterInstance(new JackpotPanelItemBehavior(_type, _jackpotUpdateBehavior));
            if (_dataSource == JackpotDataSource.SocialJackpot)
            {
                builder.Register(c => new SocialJackpotElementDataCalculator(_type, c.Resolve<ISocialJackpotDataProvider>()))
                    .As<IJackpotElementDataCalculator>().InstancePerLifetimeScope();
            }
            else if (_dataSource is JackpotDataSource.LocalStatistics or JackpotDataSource.SlotDataSource)
            {
                builder.Register(c => new StartGameJackpotElementDataCalculator(_type, c.Resolve<IStartGameResponseProvider>(),
                        c.Resolve<IJackpotTypeToIdMappingConfig>(), c.Resolve<GameFeatureManager>()))
                    .As<IJackpotElementDataCalculator>().InstancePerLifetimeScope();
            }
        }
    }
}

/*
 * Autofac module that registers the common jackpot popup module, the auto-closing jackpot popup
 * controller and a personal jackpot type mapping. It also registers one Slot451JackpotPopupModule
 * for each popup name given to the constructor.
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Popups.PersonalJackpot.Mapping;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot
{
    public class Slot451PersonalJackpotPopupModule : Autofac.Module
    {
        private readonly List<string> _jackpotPopupNames;


        public Slot451PersonalJackpotPopupModule(params string[] jackpotPopupNames)
        {
            // The names are copied into a new list, so later changes to the passed array do not
            // affect registration.
            _jackpotPopupNames = new List<string>(jackpotPopupNames);
        }


        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<JackpotPopupCommonModule>();

            builder.RegisterType<Slot451JackpotPopupControllerAutoCloseWithButton>()
                   .ExternallyOwned();

            builder.RegisterType<DefaultPersonalJackpotPopupTypeMapping>()
                   .As<IJackpotPopupTypeMapping>()
                   .InstancePerLifetimeScope();

            // No names means no per-popup modules are registered; a name given twice registers its
            // module twice.
            foreach (var popupName in _jackpotPopupNames)
            {
                builder.RegisterModule(new Slot451JackpotPopupModule(popupName));
            }
        }
    }
}

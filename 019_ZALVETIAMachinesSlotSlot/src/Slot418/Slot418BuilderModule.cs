using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States.Processors;
using ZALVETIA.Machines.Core.MoneyService;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Core.Containers;
using ZALVETIA.Machines.Shared.Core.Containers.DI;
using ZALVETIA.Machines.Shared.FreeSpins.FreeSpinChoice;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Maas.Response;
using ZALVETIA.Machines.Shared.Maas.Response.ProviderConfigurationContainer;
using ZALVETIA.Machines.Shared.ServiceDataClasses.FreeSpins;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Processors;
using ZALVETIA.Machines.Slot.Actions.GameMachines;
using ZALVETIA.Machines.Slot.Components.BetData;
using ZALVETIA.Machines.Slot.Components.BonusData;
using ZALVETIA.Machines.Slot.Components.Buttons;
using ZALVETIA.Machines.Slot.Components.FGData;
using ZALVETIA.Machines.Slot.Components.FreeSpinButtonData;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.LevelNumber;
using ZALVETIA.Machines.Slot.Components.Meters;
using ZALVETIA.Machines.Slot.Components.PaytableData;
using ZALVETIA.Machines.Slot.Components.PrizeMeter;
using ZALVETIA.Machines.Slot.Components.WinCalculator;
using ZALVETIA.Machines.Slot.Components.WinData;
using ZALVETIA.Machines.Slot.Components.WLC.Slot;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot401.ActionProvider;
using ZALVETIA.Machines.Slot.Slot.Slot401.Features;
using ZALVETIA.Machines.Slot.Slot.Slot401.Module;
using ZALVETIA.Machines.Slot.Slot.Slot401.Popups;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot418;

/// <summary>
/// Reuses the Slot401 builder module and changes only the jackpot dependency id.
/// </summary>
public class Slot418BuilderModule : Slot401MaasBuilderModule
{
    protected override string SetJackpotDependencyId()
    {
        // This id selects the jackpot dependency for this machine, so it must match the id the
        // jackpot is registered under.
        return "Slot418MegaJackpot";
    }
}

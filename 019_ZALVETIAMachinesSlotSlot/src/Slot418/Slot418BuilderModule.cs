/*
 * Sets up the Slot418 game by reusing every registration of Slot401MaasBuilderModule. The only
 * change is the jackpot dependency id string returned by the override below.
 */
using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Maas.Response;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot401.Module;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot418;

public class Slot418BuilderModule : Slot401MaasBuilderModule
{
    /// <summary>
    /// Called by the base module. It returns a fixed id that replaces the one the Slot401 module
    /// would otherwise supply.
    /// </summary>
    protected override string SetJackpotDependencyId()
    {
        return "Slot418MegaJackpot";
    }
}

/*
 * Stops a Slot411 regular spin exactly as Slot377's regular stop provider does, since the class
 * declares no members beyond its constructor and overrides nothing. It gives the container a type
 * of Slot411's own, built from the same services the base needs, so any change to how the stop
 * behaves belongs in the base or in an override added here.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Anticipation;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using Evtero;
using Evtero.Scene.V3;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;
using ZALVETIA.Machines.Slot.Slot.Slot377.ActionProviders;

namespace ZALVETIA.Machines.Slot.Slot.Slot411.ActionProviders
{
    /// <summary>
    /// Slot411's regular spin's stop, as its module registers it in 377's place (with the regular spins' reel sound):
    /// 377's, no file giving 411's more.
    /// </summary>
    public class Slot411RegularStopActionProvider : Slot377RegularStopActionProvider
    {
        /// <summary>
        /// Takes fifteen services and passes each to the base in the same order, keeping no field
        /// of its own, so a change to the base constructor's parameters must be made here too. The
        /// configuration and anticipation come from Slot417's main config and anticipator holder,
        /// not a Slot411 type, so settings for this stop are read from there.
        /// </summary>
        public Slot411RegularStopActionProvider(IReelSoundModel soundModel, IMultiReelEngine multiReelEngine,
            IResponseProvider<SpinResponse> responseProvider, IList<ILandingAnimator> landingAnimators, ISlotStateProvider slotStateProvider,
            IMultiEngineResponseHolder responseHolder, IReelEngineHelper reelEngineHelper, IAwardZoneController awardZoneController,
            AwardZoneDataProvider awardZoneDataProvider, Slot417MainConfig mainConfig, Slot417AnticipatorHolder anticipatorHolder,
            IAnticipationConfig anticipationConfig, ISlotFastSpinConditionProvider fastSpinConditionProvider, ISlotSceneProvider slotSceneProvider,
            IConditionProvider conditionProvider)
            : base(soundModel, multiReelEngine, responseProvider, landingAnimators, slotStateProvider, responseHolder, reelEngineHelper,
                awardZoneController, awardZoneDataProvider, mainConfig, anticipatorHolder, anticipationConfig, fastSpinConditionProvider,
                slotSceneProvider, conditionProvider)
        {
        }
    }
}

/*
 * Builds the anticipation effect for one reel as a single composite anticipator. It creates a UI
 * control, places it at the reel's slot position inside the "anticipators_0" scene container, and
 * pairs it with that container. It then adds one acceleration anticipator for each engine index
 * the reel maps to, plus a sound anticipator for the "anticipationStart" sound. Both scene lookups
 * are deferred behind Lazy, so the scenes are searched only when the first anticipator is built,
 * and the results are then reused.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Anticipation.Ui;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Utils;
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Anticipation
{
    public class Slot417AnticipatorFactory : IReelAnticipatorFactory
    {
        private const string AnticipationContainerId = "anticipators_0";

        private readonly IAnticipationConfig _anticipationConfig;
        private readonly IReelEngineHelper _reelEngineHelper;
        private readonly ISlotUiControlFactory _controlFactory;
        /// <summary>
        /// Resolved by id on the first CreateAsync call and cached for every later one.
        /// </summary>
        private readonly Lazy<ContainerNode> _regularAnticipatorHolder;
        private readonly Lazy<SoundPlayerNode> _anticipationSound;

        public Slot417AnticipatorFactory(IAnticipationConfig anticipationConfig, ISlotSceneProvider slotSceneProvider, ISlotUiControlFactory controlFactory, IReelEngineHelper reelEngineHelper)
        {
            _anticipationConfig = anticipationConfig;
            _controlFactory = controlFactory;
            _reelEngineHelper = reelEngineHelper;
            _regularAnticipatorHolder = new Lazy<ContainerNode>(() => slotSceneProvider.SlotScene.FindById<ContainerNode>(AnticipationContainerId));
            // The sound comes from the control node "anticipationStart" in the sound scene, not
            // the slot scene.
            _anticipationSound = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>("anticipationStart").GetSound());
        }

        /// <summary>
        /// The order is: UI control, then engine accelerators, then sound, all gathered into one
        /// list that the composite receives.
        /// </summary>
        public async Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token)
        {
            // Throws before anything is created when the token is already cancelled.
            token.ThrowIfCancellationRequested();
            var anticipators = new List<IReelAnticipator>();

            // If the token cancels during creation, the exception propagates before the control is
            // positioned or added to the container.
            var anticipator = await _controlFactory.CreateAndInitializeAsync<Slot417AnticipatorUiControl>(token).WithCancellation(token);
            anticipator.TransformModel.Position = _reelEngineHelper.GetEngine(result.ReelIndex).ReelConfig.SlotPosition;
            _regularAnticipatorHolder.Value.AddChild(anticipator);
            anticipators.Add(new DisposeReelAnticipator<Slot417AnticipatorUiControl>(_regularAnticipatorHolder.Value, anticipator));
           
            // One reel index can map to several engines, and each one gets its own accelerator
            // using the configured spin speed and acceleration duration.
            _reelEngineHelper.GetEngineIndexes(result.ReelIndex).ForEach(engineIndex => anticipators.Add(new ReelAccelerateAnticipator(_reelEngineHelper.GetEngine(engineIndex), 
                    0,
                    _anticipationConfig.SpinSpeed,
                    _anticipationConfig.AccelerationDuration)));
            
            anticipators.Add(new AccelerateSoundReelAnticipator(_anticipationSound.Value));
            return new CompositeReelAnticipator(anticipators);
        }
    }
}

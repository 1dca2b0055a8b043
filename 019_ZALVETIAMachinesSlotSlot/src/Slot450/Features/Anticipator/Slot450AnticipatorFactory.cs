/*
 * Builds a composite anticipator for the single reel named by an anticipation result, made of a UI
 * overlay placed over that reel, an acceleration of that reel and a sound. The overlay container
 * and the sound node are looked up by id in the slot and sound scenes on first use through Lazy,
 * so both scenes must hold those nodes before the first CreateAsync call. The active reel engine
 * is resolved again on each call, so switching the active engine between calls changes which
 * engine is accelerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Anticipator.Ui;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Utils.Machines;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Anticipator
{
    public class Slot450AnticipatorFactory : IReelAnticipatorFactory
    {
        private const string AnticipationContainerId = "anticipators_0"; 

        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly Lazy<ContainerNode> _regularAnticipatorHolder;
        private readonly Lazy<SoundPlayerNode> _anticipationSound;

        public Slot450AnticipatorFactory(ISlotSceneProvider slotSceneProvider,
                                         ISlotUiControlFactory controlFactory,
                                         IMultiReelEngine multiReelEngine,
                                         IAnticipationConfig anticipationConfig)
        {
            _controlFactory = controlFactory;
            _multiReelEngine = multiReelEngine;
            _anticipationConfig = anticipationConfig;
            _regularAnticipatorHolder =
                new Lazy<ContainerNode>(() => slotSceneProvider.SlotScene.FindById<ContainerNode>(AnticipationContainerId));
            _anticipationSound = new Lazy<SoundPlayerNode>(() =>
                slotSceneProvider.SoundScene.FindById<ControlNode>("anticipationStart").GetSound());
        }

        public async Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token)
        {
            // Checked before any await, so a cancelled token creates no overlay and adds nothing
            // to the holder.
            token.ThrowIfCancellationRequested();
            var anticipators = new List<IReelAnticipator>();

            var uiAnticipation = await _controlFactory.CreateAndInitializeAsync<Slot450AnticipatorUiControl>(token).WithCancellation(token);
            // The overlay moves right by one symbol width per reel index; with a symbol width of
            // 200 and reel index 3 its x is 600, and y stays 0.
            uiAnticipation.TransformModel.Position = new Vector2D(GetReelEngine().ReelConfig.SymbolSize.X * result.ReelIndex, 0);
            _regularAnticipatorHolder.Value.AddChild(uiAnticipation);
            // The overlay joins the composite through a wrapper handed the same holder it was just
            // added to.
            anticipators.Add(new DisposeReelAnticipator<Slot450AnticipatorUiControl>(_regularAnticipatorHolder.Value, uiAnticipation));

            // Speed and acceleration duration are read from the injected config on each call and
            // apply to the same reel index as the overlay.
            anticipators.Add(new ReelAccelerateAnticipator(GetReelEngine(), result.ReelIndex, _anticipationConfig.SpinSpeed, _anticipationConfig.AccelerationDuration));

            anticipators.Add(new AccelerateSoundReelAnticipator(_anticipationSound.Value));

            return new CompositeReelAnticipator(anticipators);
        }

        /// <summary>
        /// First throws when no engine is Active, so CreateAsync needs at least one active engine.
        /// </summary>
        private Core.IReelEngine GetReelEngine() =>
            _multiReelEngine.ReelEngines.First(x => x.Active);
    }
}

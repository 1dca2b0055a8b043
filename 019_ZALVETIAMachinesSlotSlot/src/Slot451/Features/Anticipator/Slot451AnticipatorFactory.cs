/*
 * Builds the anticipation effect for one reel. It places a UI overlay at that reel, speeds up that
 * reel on the active engine and plays the anticipation sound, then combines all three into one
 * CompositeReelAnticipator. Scene lookups for the overlay container and the sound are deferred by
 * Lazy until the first CreateAsync call and then cached. Both scenes must therefore be loaded by
 * the time anticipation first runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Anticipator.Ui;
using ZALVETIA.Machines.Slot.Scene;
using Evtero;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Anticipator
{
    public class Slot451AnticipatorFactory : IReelAnticipatorFactory
    {
        private const string AnticipationContainerId = "anticipators_0";

        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly Lazy<ContainerNode> _regularAnticipatorHolder;

        private readonly Lazy<SoundPlayerNode> _anticipationSound;

        public Slot451AnticipatorFactory(ISlotSceneProvider slotSceneProvider, ISlotUiControlFactory controlFactory,
            IMultiReelEngine multiReelEngine, IAnticipationConfig anticipationConfig)
        {
            _controlFactory = controlFactory;
            _multiReelEngine = multiReelEngine;
            _anticipationConfig = anticipationConfig;

            _regularAnticipatorHolder =
                new Lazy<ContainerNode>(() => slotSceneProvider.SlotScene.FindById<ContainerNode>(AnticipationContainerId));

            _anticipationSound = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>("anticipationStart").GetSound());
        }

        public async Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token)
        {
            // Checks cancellation before any UI is created, so a cancelled call adds nothing to
            // the scene.
            token.ThrowIfCancellationRequested();

            var anticipators = new List<IReelAnticipator>();

            var regularAnticipatorUiControl = await _controlFactory.CreateAndInitializeAsync<Slot451AnticipatorUiControl>(token).WithCancellation(token);
            // X offset is symbol width times reel index. With a symbol width of 200, reel 3 sits
            // at x 600 inside the container.
            regularAnticipatorUiControl.TransformModel.Position = new Vector2D(GetReelEngine().ReelConfig.SymbolSize.X * result.ReelIndex, 0);

            // The control is attached here, and the DisposeReelAnticipator wrapper is given the
            // same holder and control.
            _regularAnticipatorHolder.Value.AddChild(regularAnticipatorUiControl);
            anticipators.Add(new DisposeReelAnticipator<Slot451AnticipatorUiControl>(_regularAnticipatorHolder.Value,
                regularAnticipatorUiControl));

            // Uses the config's SpinSpeed and AccelerationDuration for the reel at
            // result.ReelIndex.
            anticipators.Add(new ReelAccelerateAnticipator(GetReelEngine(), result.ReelIndex, _anticipationConfig.SpinSpeed,
                _anticipationConfig.AccelerationDuration));

            anticipators.Add(new AccelerateSoundReelAnticipator(_anticipationSound.Value));

            return new CompositeReelAnticipator(anticipators);
        }

        /// <summary>
        /// Returns the first engine with Active set, in ReelEngines order. When several are active,
        /// as in a mode with two engines, only the first is used. First throws
        /// InvalidOperationException if no engine is active.
        /// </summary>
        private IReelEngine GetReelEngine()
        {
            return _multiReelEngine.ReelEngines.First(x => x.Active);
        }
    }
}

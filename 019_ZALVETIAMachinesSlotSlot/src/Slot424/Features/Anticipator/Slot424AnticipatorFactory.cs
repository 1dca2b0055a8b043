/*
 * Builds the anticipation effect for one reel. It creates and initializes a new UI control,
 * offsets it horizontally by the reel index, and adds it to a scene container. It then pairs the
 * control with a sound anticipator and returns both wrapped in one composite. The container and
 * the sound node are looked up lazily, so the scenes must be loaded by the time CreateAsync first
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Anticipator.Ui;
using ZALVETIA.Machines.Slot.Slot.Slot424.StickyIcons;
using Slots.Common.Utils.Machines;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Evtero;
using Evtero.Scene.V3;

using ReelsEngine.V2ToV3Migration;
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Anticipator
{
    public class Slot424AnticipatorFactory : IReelAnticipatorFactory
    {
        private const string AnticipationContainerId = "anticipators_bg_0";

        private readonly IDynamicReelEnginesProvider _dynamicReelEnginesProvider;
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly Lazy<ContainerNode> _regularAnticipatorHolder;
        private readonly Lazy<SoundPlayerNode> _anticipationSound;
        private readonly Slot424ReelOffsetProvider _reelOffsetProvider;

        public Slot424AnticipatorFactory(IDynamicReelEnginesProvider dynamicReelEnginesProvider,
            ISlotSceneProvider slotSceneProvider, ISlotUiControlFactory controlFactory,
            IMultiReelEngine multiReelEngine, IAnticipationConfig anticipationConfig, Slot424ReelOffsetProvider reelOffsetProvider)
        {
            _dynamicReelEnginesProvider = dynamicReelEnginesProvider;
            _controlFactory = controlFactory;
            _multiReelEngine = multiReelEngine;
            _anticipationConfig = anticipationConfig;
            _reelOffsetProvider = reelOffsetProvider;
            // Lazy, so the container is found in the scene on the first CreateAsync call rather
            // than when the factory is built, and is then reused for every reel.
            _regularAnticipatorHolder = new Lazy<ContainerNode>(
                () => slotSceneProvider.SlotScene.FindById<ContainerNode>(AnticipationContainerId)
            );
            // Resolved once and then shared, so every anticipator this factory creates uses the
            // same sound node.
            _anticipationSound = new Lazy<SoundPlayerNode>(() =>
                slotSceneProvider.SoundScene.FindById<ControlNode>("anticipationStart").GetSound()
            );
        }

        public async Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token)
        {
            // Checked before any control is created, so an already-cancelled call allocates
            // nothing.
            token.ThrowIfCancellationRequested();
            var anticipators = new List<IReelAnticipator>();

            var ui = await _controlFactory.CreateAndInitializeAsync<Slot424AnticipatorUiControl>(token)
                .WithCancellation(token);
            // The x position is the per-reel offset times the reel index, and y is always 0; for
            // example, an offset of 200 puts reel 2's control at x = 400.
            ui.TransformModel.Position = new Vector2D(_reelOffsetProvider.GetSlotReelOffset() * result.ReelIndex,
                0);
            _regularAnticipatorHolder.Value.AddChild(ui);
            // The control just added to the holder is handed to this wrapper together with that
            // holder, and the composite below drives it alongside the sound.
            anticipators.Add(new DisposeReelAnticipator<Slot424AnticipatorUiControl>(_regularAnticipatorHolder.Value,
                ui));

            anticipators.Add(new AccelerateSoundReelAnticipator(_anticipationSound.Value));

            return new CompositeReelAnticipator(anticipators);
        }
    }
}

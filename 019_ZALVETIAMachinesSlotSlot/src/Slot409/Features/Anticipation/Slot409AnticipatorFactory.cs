/*
 * Creates the per-reel anticipation effect for this slot. If the anticipated icons share any id
 * with the configured list, it loads a UI control and places it over the anticipated reel in a
 * shared container. It then pairs that control with a sound accelerator in a composite; otherwise
 * it returns a null anticipator. Scene lookups are lazy, so they run on first use rather than at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using Evtero;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.Anticipation
{
    public class Slot409AnticipatorFactory : IReelAnticipatorFactory
    {
        private readonly IList<int> _anticipationIconIds;

        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IMultiReelEngine _multiReelEngine;

        private readonly Lazy<SoundPlayerNode> _specialSoundContainer;
        private readonly Lazy<ContainerNode> _anticipationContainer;


        public Slot409AnticipatorFactory(ISlotSceneProvider sceneProvider,
            IList<int> anticipationIconIds,
            ISlotUiControlFactory controlFactory,
            IMultiReelEngine multiReelEngine)
        {
            _anticipationIconIds = anticipationIconIds;

            _controlFactory = controlFactory;
            _multiReelEngine = multiReelEngine;

            // Deferred so the scene need not be loaded when the factory is built. Each lookup then
            // resolves once and is reused for every anticipator.
            _anticipationContainer = new Lazy<ContainerNode>(
                () => sceneProvider.SlotScene.FindById<ContainerNode>("anticipators_bg_0"));

            _specialSoundContainer = new Lazy<SoundPlayerNode>(
                () => sceneProvider.SoundScene.FindById<ControlNode>("anticipationStart").ExtractSound());
        }

        public async Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token)
        {
            // Cancellation is checked before any work, so a cancelled token creates nothing.
            token.ThrowIfCancellationRequested();

            var anticipators = new List<IReelAnticipator>();

            if (!_anticipationIconIds.HasIntersection(result.AnticipatedIcons))
            {
                return new NullReelAnticipator();
            }

            var uiControl = await _controlFactory.CreateAndInitializeAsync<Slot409AnticipatorUiControl>(token)
                .WithCancellation(token);

            // The X offset is the symbol width of the active engine times the reel index: width
            // 200 on reel 3 gives x 600. Y stays 0.
            uiControl.TransformModel.Position = new Vector2D(
                _multiReelEngine.ReelEngines[_multiReelEngine.GetActiveEngineIndex()].ReelConfig.SymbolSize.X *
                result.ReelIndex, 0);

            _anticipationContainer.Value.AddChild(uiControl);

            // Added after the control is parented, so the dispose anticipator receives the
            // container that now holds it.
            anticipators.Add(new DisposeReelAnticipator<Slot409AnticipatorUiControl>(_anticipationContainer.Value,
                uiControl));

            anticipators.Add(new AccelerateSoundReelAnticipator(_specialSoundContainer.Value));

            return new CompositeReelAnticipator(anticipators);
        }
    }
}

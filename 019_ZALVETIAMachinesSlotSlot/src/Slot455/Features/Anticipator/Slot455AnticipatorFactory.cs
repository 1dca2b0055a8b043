/*
 * Builds the anticipation effect for one reel as a composite of three parts: a UI control placed
 * over the reel in the anticipator container, a speed-up of that reel on the active reel engine,
 * and the anticipation sound. The scene container and the sound node are looked up lazily on the
 * first CreateAsync call, so the scenes must be loaded by then. Each lookup is reused after that.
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
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Anticipator.Ui;
using Evtero;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Anticipator
{
    public class Slot455AnticipatorFactory : IReelAnticipatorFactory
    {
        private const string AnticipationContainerId = "anticipators_0";
        
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly Lazy<ContainerNode> _regularAnticipatorHolder;
        private readonly Lazy<SoundPlayerNode> _anticipationSound;

        public Slot455AnticipatorFactory(ISlotSceneProvider slotSceneProvider, ISlotUiControlFactory controlFactory,
            IMultiReelEngine multiReelEngine, IAnticipationConfig anticipationConfig)
        {
            _controlFactory = controlFactory;
            _multiReelEngine = multiReelEngine;
            _anticipationConfig = anticipationConfig;

            _regularAnticipatorHolder =
                new Lazy<ContainerNode>(() => slotSceneProvider.SlotScene.FindById<ContainerNode>(AnticipationContainerId));
            
            _anticipationSound = new Lazy<SoundPlayerNode>(()
                => slotSceneProvider.SoundScene.FindById<ControlNode>("anticipationStart").GetSound());
        }

        public async Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token)
        {
            // Stops before any control is created if the token is already cancelled.
            token.ThrowIfCancellationRequested();

            List<IReelAnticipator> anticipators = new List<IReelAnticipator>();
            
            Slot455AnticipatorUiControl anticipationController =
                await _controlFactory.CreateAndInitializeAsync<Slot455AnticipatorUiControl>(token).WithCancellation(token);
            // Moves the control one symbol width to the right per reel. With a symbol width of 200
            // and reel index 3, x is 600.
            anticipationController.TransformModel.Position = new Vector2D(GetReelEngine().ReelConfig.SymbolSize.X * result.ReelIndex, 0);
            _regularAnticipatorHolder.Value.AddChild(anticipationController);
            anticipators.Add(new DisposeReelAnticipator<Slot455AnticipatorUiControl>(_regularAnticipatorHolder.Value, anticipationController));
            
            // Uses the configured SpinSpeed and AccelerationDuration on the same reel index.
            // Slot455AnticipationConfig sets these to 230 and 100 by default.
            anticipators.Add(new ReelAccelerateAnticipator(GetReelEngine(), result.ReelIndex, _anticipationConfig.SpinSpeed, _anticipationConfig.AccelerationDuration));
            
            anticipators.Add(new AccelerateSoundReelAnticipator(_anticipationSound.Value));

            return new CompositeReelAnticipator(anticipators);
        }
        
        /// <summary>
        /// Picks the first active engine on each call, so whichever engine is active at creation
        /// time sets the symbol width and the reel that is accelerated. If no engine is active,
        /// First throws InvalidOperationException.
        /// </summary>
        private IReelEngine GetReelEngine()
        {
            return _multiReelEngine.ReelEngines.First(x => x.Active);
        }
    }
}

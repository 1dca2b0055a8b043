/*
 * Creates the anticipator for one reel. When the result's anticipated icons share none of the
 * configured anticipation icon ids, it returns a no-op anticipator. Otherwise it combines a reel
 * acceleration on that reel with the anticipation start sound. Results are produced synchronously
 * and wrapped in completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot408.Providers;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using Slots.Common.Utils;
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Anticipation
{
    public class Slot408AnticipatorFactory : IReelAnticipatorFactory
    {
        private readonly ISlot408EngineProvider _engineProvider;
        private readonly IList<int> _anticipationIconIds;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly Lazy<SoundPlayerNode> _anticipationSound;
        
        private const string AnticipationSoundId = "anticipationStart";
        
        public Slot408AnticipatorFactory(IList<int> anticipationIconIds,
            IAnticipationConfig anticipationConfig,
            ISlot408EngineProvider engineProvider,
            ISlotSceneProvider sceneProvider)
        {
            _anticipationIconIds = anticipationIconIds;
            _anticipationConfig = anticipationConfig;
            _engineProvider = engineProvider;
            // The sound node is looked up in the sound scene on first use and then reused by every
            // anticipator this factory creates.
            _anticipationSound = new Lazy<SoundPlayerNode>(() => sceneProvider.SoundScene.FindById<ControlNode>(AnticipationSoundId).GetSound());
        }

        public Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, System.Threading.CancellationToken token)
        {
            // A cancelled token throws before any check or allocation.
            token.ThrowIfCancellationRequested();

            var anticipators = new List<IReelAnticipator>();

            if (!_anticipationIconIds.HasIntersection(result.AnticipatedIcons))
            {
                return Task.FromResult<IReelAnticipator>(new NullReelAnticipator());
            }

            // The reel speeds up to the anticipation config's spin speed over its acceleration
            // duration. The sound anticipator is added after it in the composite.
            anticipators.Add(new ReelAccelerateAnticipator(
                _engineProvider.GetEngine(),
                result.ReelIndex,
                _anticipationConfig.SpinSpeed,
                _anticipationConfig.AccelerationDuration));
            
            anticipators.Add(new AccelerateSoundReelAnticipator(_anticipationSound.Value));
            
            return Task.FromResult<IReelAnticipator>(new CompositeReelAnticipator(anticipators));
        }
    }
}

/*
 * Removes watermarks as reels stop. On each reel stop it reads the current spin response's view
 * reels. For every row from index 2 onward on that reel that holds a watermark icon id, it asks
 * the watermark engine to remove the watermark at that reel and row. Initialize subscribes to the
 * event and Unsubscribe detaches the handler.
 */
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot270.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation
{
    public class Slot421FakeReelsAnimationComponent : SlotComponent
    {
        /// <summary>
        /// Rows 0 and 1 are never checked: on a five-row reel, only rows 2, 3 and 4 can lose a
        /// watermark.
        /// </summary>
        private const int LineIndexMin = 2;
        private readonly IReelEngine _reelEngine;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IWatermarkIconsConfig _watermarkConfig;
        private readonly ISlot421WatermarkEngineController<Slot270.Slot270WaterItem> _watermarkEngineController;

        public Slot421FakeReelsAnimationComponent(IReelEngine reelEngine,
            IResponseProvider<SpinResponse> responseProvider,
            ISlot421WatermarkEngineController<Slot270.Slot270WaterItem> watermarkEngineController,
            IWatermarkIconsConfig watermarkConfig)
        {
            _reelEngine = reelEngine;
            _responseProvider = responseProvider;
            _watermarkEngineController = watermarkEngineController;
            _watermarkConfig = watermarkConfig;
        }

        public override void Initialize()
        {
            _reelEngine.ReelStoped += OnReelStopped;
            base.Initialize();
        }

        public override void Unsubscribe()
        {
            // Only detaches the handler added in Initialize; the base class is not called.
            _reelEngine.ReelStoped -= OnReelStopped;
        }

        private void OnReelStopped(int reelIndex)
        {
            // Quick pre-check that also guards against a missing response, so the indexing below
            // runs only when view reels exist.
            if (!ReelContainsWatermarkIcons(reelIndex))
            {
                return;
            }

            var reel = _responseProvider.Current.ViewReels[reelIndex];
            
            for (var index = LineIndexMin; index < reel.Count; index++)
            {
                var iconId = _responseProvider.Current.ViewReels[reelIndex][index];
                
                if (!_watermarkConfig.WatermarkIcons.Contains(iconId))
                {
                    continue;
                }
                
                // The point is (reel, row). Engine is null until the watermark controller's
                // Initialize runs, so that must happen before the first reel stops.
                _watermarkEngineController.Engine.RemoveWatermark(new Evtero.Point(reelIndex, index));
            }
        }
        
        private bool ReelContainsWatermarkIcons(int reelIndex)
        {
            // A null response, null view reels or an empty list all yield false; reelIndex is
            // assumed to be in range.
            if (_responseProvider.Current?.ViewReels == null || _responseProvider.Current.ViewReels.IsNullOrEmpty())
            {
                return false;
            }

            return _responseProvider.Current.ViewReels[reelIndex]
                .Any(p => _watermarkConfig.WatermarkIcons.Contains(p));
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// Where an engine of a multi-engine slot lies on the response's view: the rectangle of its
    /// reels (X, Width) and rows (Y, Height), the size of the view it is read from, the win lines
    /// it shows and when it plays (always, where no detector is given).
    /// </summary>
    public class MultiEngineReelMapping
    {
        public MultiEngineReelMapping(Rectangle bounds, Size viewReelsSize)
            : this(bounds, viewReelsSize, WinLinesMapping.Wrong)
        {
        }

        public MultiEngineReelMapping(Rectangle bounds, Size viewReelsSize, WinLinesMapping winLinesMapping,
            IActivityEngineDetector activityDetector = null)
        {
            Bounds = bounds;
            ViewReelsSize = viewReelsSize;
            WinLinesMapping = winLinesMapping;
            ActivityDetector = activityDetector;
        }

        public Rectangle Bounds { get; }

        public Size ViewReelsSize { get; }

        public WinLinesMapping WinLinesMapping { get; }

        public IActivityEngineDetector ActivityDetector { get; }

        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous = null)
        {
            return ActivityDetector == null || ActivityDetector.IsActive(viewReels, current, previous);
        }

        /// <summary>The engine's part of a view given reel by reel (viewReels[reel][row]).</summary>
        public List<List<int>> ExtractSubViewReels(List<List<int>> viewReels)
        {
            return viewReels.Skip(Bounds.X).Take(Bounds.Width)
                .Select(reel => reel.Skip(Bounds.Y).Take(Bounds.Height).ToList())
                .ToList();
        }
    }
}

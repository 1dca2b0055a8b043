using System;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>
    /// A win line's animation repeated for as long as its longest icon video plays: the video's duration over the
    /// line's cycle, rounded up, and once at least.
    /// </summary>
    public class VideoDurationAction : RepeatInterval
    {
        public VideoDurationAction(IconVideo video, AbstractIntervalAction lineAction, float lineCycle)
            : base(lineAction, Math.Max(1, (int)Math.Ceiling(video.Duration / lineCycle)))
        {
            Video = video;
        }

        public IconVideo Video { get; }
    }
}

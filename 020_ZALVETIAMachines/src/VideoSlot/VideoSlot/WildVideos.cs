using System;
using Evtero.Scene.V1;
using Evtero.Video;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>
    /// The two videos of an expanding wild on a reel: the expansion (first), then the full reel wild
    /// (second), played one after the other.
    /// </summary>
    internal class WildVideos : IDisposable
    {
        public VideoSceneObject firstWild;
        public VideoSceneObject secondWild;

        public WildVideos(ref VideoSceneObject first, ref VideoSceneObject second)
        {
            firstWild = first;
            secondWild = second;
        }

        /// <summary>Both videos, in milliseconds.</summary>
        public float Duration => DurationOf(firstWild) + DurationOf(secondWild);

        /// <summary>Hides both videos until played; gives itself back.</summary>
        public WildVideos Init()
        {
            Visible(false);
            return this;
        }

        /// <summary>Shows and starts the expansion; when it is done, the full reel wild takes its place.</summary>
        public void Play()
        {
            firstWild.VideoPlayer.Done -= OnFirstDone;
            firstWild.VideoPlayer.Done += OnFirstDone;
            secondWild.Visible = false;
            firstWild.Visible = true;
            firstWild.VideoPlayer.Start();
        }

        public void Stop()
        {
            firstWild.VideoPlayer.Done -= OnFirstDone;
            firstWild.VideoPlayer.Stop();
            secondWild.VideoPlayer.Stop();
        }

        public void Visible(bool visible)
        {
            firstWild.Visible = visible;
            secondWild.Visible = visible;
        }

        public void Dispose()
        {
            Stop();
            firstWild.Dispose();
            secondWild.Dispose();
        }

        private void OnFirstDone()
        {
            firstWild.VideoPlayer.Done -= OnFirstDone;
            firstWild.Visible = false;
            secondWild.Visible = true;
            secondWild.VideoPlayer.Start();
        }

        private static float DurationOf(VideoSceneObject video)
        {
            VideoDescription description = video.VideoPlayer?.VideoDescription;
            if (description == null || description.FrameRate <= 0)
            {
                return 0;
            }
            return description.TotalFrames / description.FrameRate * 1000f;
        }
    }
}

/*
 * Maps a frame format to an effect type, then configures an effect instance with a frame.
 */
using System;

using Evtero.Graphics.Effects;

namespace Evtero.Video
{
    public interface IVideoFrameEffectBinder
    {
        Type VideoFormat2EffectType(VideoFrameFormat format);

        void SetupEffect(Effect effect, AbstractVideoFrame frame);
    }
}

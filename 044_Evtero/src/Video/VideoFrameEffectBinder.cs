/*
 * Maps frame formats to effect interfaces and passes a frame's textures to an effect.
 */
using Evtero.Graphics.Effects;
using System;

namespace Evtero.Video {
    public class VideoFrameEffectBinder : IVideoFrameEffectBinder {
        public static IVideoFrameEffectBinder DefaultBinder = new VideoFrameEffectBinder();

        public Type VideoFormat2EffectType(VideoFrameFormat format) {
            // Formats not listed here give null.
            switch(format) {
                case VideoFrameFormat.Yuv:
                    return typeof(IYuvConversion);
                case VideoFrameFormat.ExternalRgb:
                    return typeof(IExternalTexture);
                case VideoFrameFormat.Yuv420BiPlanar:
                    return typeof(IYuv420BiPlanar);
            }

            return null;
        }

        public void SetupEffect(Effect effect, AbstractVideoFrame frame) {
            // The effect's interface mask decides each branch. The frame is then cast, so a frame
            // of the wrong class throws InvalidCastException.
            if((effect.ImplementedInterfacesMask & YuvConversion.InterfaceMask) != 0) {
                var yuvEffect = (IYuvConversion) effect;
                var yuvFrame = (VideoFrameYuv) frame;
                // The UV scale is passed by reference to the frame's own field.
                yuvEffect.SetYuvParameters(yuvFrame.UTexture, yuvFrame.VTexture, yuvFrame.ATexture, ref yuvFrame.UvCoordinateScale);
            }

            if((effect.ImplementedInterfacesMask & Yuv420BiPlanar.InterfaceMask) != 0) {
                var yuvEffect = (IYuv420BiPlanar) effect;
                var yuvFrame = (VideoFrameYuv420BiPlanar) frame;
                yuvEffect.UvTexture = yuvFrame.UVTexture;
            }
        }
    }
}

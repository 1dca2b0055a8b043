using System.Numerics;

namespace Evtero.Video {
    public class VideoPlayerFrame : AbstractVideoFrame {
        /// <summary>
        /// Позиция и размер кадра в <see cref="AbstractVideoFrame.FrameTexture"/>.
        /// </summary>
        public Rectangle SourceRect;
        /// <summary>
        /// Полный размер кадра.
        /// </summary>
        public Size Bounds;
        /// <summary>
        /// Разрешение текущего видеопотока.
        /// </summary>
        public Size Resolution;
    }
}

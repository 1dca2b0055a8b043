using System;
using Evtero.Graphics;

namespace Evtero.Images
{
    /// <summary>
    /// Decoding choices for an image: whether to fit it to OutSize, keeping its aspect or not.
    /// </summary>
    public struct ImageOption : IEquatable<ImageOption>
    {
        public Option.Scale Scale;
        public Size OutSize;

        /// <summary>
        /// The pixel format the decoded image should have, where the decoder can choose;
        /// Unknown leaves it to the decoder.
        /// </summary>
        public SurfaceFormat PrefferedFormat;

        /// <summary>
        /// Decode as stored.
        /// </summary>
        public static readonly ImageOption DefaultImageOption = new ImageOption();

        public bool Equals(ImageOption other) =>
            Scale == other.Scale && OutSize.Equals(other.OutSize) && PrefferedFormat == other.PrefferedFormat;

        public override bool Equals(object obj) => obj is ImageOption other && Equals(other);

        public override int GetHashCode() => ((int)Scale * 397) ^ OutSize.GetHashCode();
    }

    public static class Option
    {
        [Flags]
        public enum Scale
        {
            None = 0,

            /// <summary>
            /// Decode to OutSize.
            /// </summary>
            FitOutSize = 0x1,

            /// <summary>
            /// With FitOutSize: shrink OutSize so that the image keeps its aspect ratio.
            /// </summary>
            KeepAspectRatio = 0x2
        }
    }
}

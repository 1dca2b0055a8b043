/*
 * Sdf effect settings in three layers: face, outline and under layer. Each layer has an enable
 * flag, contrast, dilate, dissolve, a color and a texture, and the under layer also has an offset.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface ISdf
    {
        Boolean EnableFace { get; set; }

        Single FaceContrast { get; set; }

        Single FaceDilate { get; set; }

        Single FaceDissolve { get; set; }

        Boolean EnableOutline { get; set; }

        Single OutlineContrast { get; set; }

        Single OutlineDilate { get; set; }

        Single OutlineDissolve { get; set; }

        /// <summary>
        /// SdfParameters holds the same contrast, dilate, dissolve, offset and color values as
        /// plain fields, without the enable flags and textures.
        /// </summary>
        Boolean EnableUnderLayer { get; set; }

        Single UnderLayerContrast { get; set; }

        Single UnderLayerDilate { get; set; }

        Single UnderLayerDissolve { get; set; }

        Vector2D UnderLayerOffset { get; set; }

        ColorF FaceColor { get; set; }

        ColorF OutlineColor { get; set; }

        ColorF UnderLayerColor { get; set; }

        Texture2D FaceTexture { get; set; }

        Texture2D OutlineTexture { get; set; }

        Texture2D UnderLayerTexture { get; set; }
    }
}

/*
 * Draws a strikethrough over a text node by animation. The nine-patch line is first placed so that
 * a span of the measured text width plus an offset is centered in the text renderer's width. Its
 * width then grows linearly from zero to that span over the given duration, driven by the game's
 * frame pulse.
 */
using ZALVETIA.Common.Model.Utils;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Utils;
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Helpers
{
    public static class TextCrossoutHelper
    {
        const int _startProgress = 0;

        public static async Task DrawCrossoutLine(BitmapTextNode text, NinePatchNode crossout,
            float animationDuration = 500.0f, int crossoutLineOffset = 10)
        {
            var framePulse = crossout.Game.FramePulse;
            var textlength = (int)text.TextLineRenderer.TextBounds.Width;

            crossout.TransformModel.Position = new Vector2D(
                (text.TextRenderer.Size.Width - textlength - crossoutLineOffset) / 2,
                crossout.TransformModel.Position.Y
                );

            using (var animator = new Animator(framePulse))
            {
                // For text 200 wide and an offset of 10, the line ends 210 wide, starting at X =
                // (renderer width - 210) / 2.
                await animator.InterpolateAsync(animationDuration, _startProgress, (textlength + crossoutLineOffset),
                    length =>
                    {
                        crossout.SpriteRenderer.Size.Width = length;
                    },
                    MathHelper.LinearInterpolation
                    );
            }
        }
    }
}

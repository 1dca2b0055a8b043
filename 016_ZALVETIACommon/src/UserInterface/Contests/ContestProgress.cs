/*
 * Shows contest progress on a transform: the horizontal scale follows the progress, and the color
 * shifts from the starting color toward a fixed color.
 */
using Evtero;
using Evtero.Models;

namespace ZALVETIA.Common.UserInterface.Contests
{
    public class ContestProgress
    {
        private readonly TransformModel _model;
        private readonly Color _initialColor;

        private static readonly Color ProgressRedColor = new Color(255, 61, 26);

        public ContestProgress(TransformModel model)
        {
            _model = model;
            _initialColor = model.Color;
        }

        public void Update(double progress)
        {
            // The X scale is set to progress and Y is kept, so 0.5 halves the width. The color is
            // interpolated by the same fraction.
            _model.Scale = new Vector2D((float)progress, _model.Scale.Y);
            _model.Color = Color.LinearInterpolation(_initialColor, ProgressRedColor, (float)progress);
        }
    }
}

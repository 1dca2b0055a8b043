using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using ZALVETIA.Common.Model.SceneBehaviors;

namespace ZALVETIA.Common.UI.Model.SceneBehaviors
{
    /// <summary>
    /// Places a popup built of layout nodes in the middle of the screen.
    /// </summary>
    public class CenterOnScreenLayoutBehavior : CenterOnScreenBehavior
    {
        public CenterOnScreenLayoutBehavior(IScreenManager screenManager)
            : base(screenManager)
        {
        }
    }

    /// <summary>
    /// Turns a popup built of layout nodes that stays landscape on a portrait screen.
    /// </summary>
    public class ChangeOrientationLayoutBehavior : ChangeOrientationBehavior
    {
        public ChangeOrientationLayoutBehavior(IScreenManager screenManager)
            : base(screenManager)
        {
        }
    }

    /// <summary>
    /// Scales a popup built of layout nodes down, keeping its proportions, until it fits the
    /// screen; one that fits keeps its size.
    /// </summary>
    public class ScalableLayoutBehavior : System.IDisposable
    {
        private readonly IScreenManager _screenManager;

        public ScalableLayoutBehavior(IScreenManager screenManager)
        {
            _screenManager = screenManager;
        }

        public void AttachTo(AbstractNode target)
        {
            Rectangle screen = _screenManager.CoordinateSystem;
            Rectangle bounds = target.BoundingRect;
            float scale = 1f;
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                scale = System.Math.Min(1f, System.Math.Min((float)screen.Width / bounds.Width, (float)screen.Height / bounds.Height));
            }
            target.TransformModel.Scale = new Vector2D(scale, scale);
        }

        public void Dispose()
        {
        }
    }
}

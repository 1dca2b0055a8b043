/*
 * Centres a node on the screen once, at attach time, so later screen or size changes don't move
 * it.
 */
using System;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.Model.SceneBehaviors
{
    /// <summary>
    /// Places the scene it is attached to in the middle of the screen's coordinate system.
    /// </summary>
    public class CenterOnScreenBehavior : IDisposable
    {
        private readonly IScreenManager _screenManager;

        public CenterOnScreenBehavior(IScreenManager screenManager)
        {
            _screenManager = screenManager;
        }

        public void AttachTo(AbstractNode target)
        {
            // The node's bounds are scaled before centring. For example, on a 1000x600 screen at
            // (0,0), a 200x100 node with scale 2 takes 400x200. Its position becomes (300, 200),
            // leaving an equal margin on each side.
            Rectangle screen = _screenManager.CoordinateSystem;
            Vector2D scale = target.TransformModel.Scale;
            target.TransformModel.Position = new Vector2D(
                screen.X + (screen.Width - target.BoundingRect.Width * scale.X) / 2f,
                screen.Y + (screen.Height - target.BoundingRect.Height * scale.Y) / 2f);
        }

        public void Dispose()
        {
        }
    }
}

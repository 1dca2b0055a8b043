/*
 * A scene root that draws its children in the plugin's own coordinate system and maps touches into
 * it. The constructor records the device's projection planes at that moment as the base system and
 * takes the target system from Utils.CoordinateSystem. Draw switches to the target projection
 * around the base draw and then restores the base. The event filter rescales each touch from base
 * to target coordinates.
 */
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Events.Filters;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Input;
using Evtero.Scene.V2;
using Slots.Common;

namespace ZALVETIA.Machines
{
    public class PluginScene : SceneObject
    {
        Evtero.RectangleF _baseCoordinateSystem;
        readonly Evtero.RectangleF _coorinateSystem;
        readonly PluginSceneEventFilter _eventFilter;

        public PluginScene(SlotsGame game) : base(game)
        {
            _baseCoordinateSystem = Game.RenderContext.DeviceContext.ProjectionState.Description.Planes;
            _coorinateSystem = Evtero.Rectangle.ToRectangleF(Utils.CoordinateSystem);

            _eventFilter = new PluginSceneEventFilter(TranslateTouch);
            EventFilters.Add(_eventFilter);
        }

        private Evtero.Input.Touch TranslateTouch(Evtero.Input.Touch touch)
        {
            var p = touch.Location;
            // Scales each axis by target size over base size, truncates to int and adds the target
            // origin. With base width 1024, target width 2048 and target X 0, touch X 100 becomes
            // 200.
            p.X = (int)((p.X * _coorinateSystem.Width) / _baseCoordinateSystem.Width) + (int)_coorinateSystem.X;
            p.Y = (int)((p.Y * _coorinateSystem.Height) / _baseCoordinateSystem.Height) + (int)_coorinateSystem.Y;
            // The device type is replaced with its default, and every other touch field carries
            // over.
            return new Evtero.Input.Touch(
                default(TouchDeviceType), touch.IsPrimary, touch.TouchId, p, touch.Time);
        }

        public override void Draw(RenderContext renderContext)
        {
            // Flushes batched draws so they render under the projection that was active when they
            // were queued.
            renderContext.BatchStateManager.Flush();
            Game.RenderContext.DeviceContext.ProjectionState = new ProjectionState(new ProjectionDescription()
            {
                Planes = _coorinateSystem,
            });

            base.Draw(renderContext);

            // Flushes this scene's draws under the target projection, then restores the base so
            // that later drawing uses it.
            renderContext.BatchStateManager.Flush();
            Game.RenderContext.DeviceContext.ProjectionState = new ProjectionState(new ProjectionDescription()
            {
                Planes = _baseCoordinateSystem,
            });
        }
    }
}

/*
 * On scene load, adds the offset to the scene's current position and multiplies its current scale
 * by the factor, keeping what the scene already had.
 */
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>Moves the slot's scene by the machine's offset and scales it by its scale (none unless given).</summary>
    public class ScaleComponent : SlotComponent
    {
        private readonly Vector2D _offset;
        private readonly Vector2D _scale;

        /// <summary>
        /// A factor of (1, 1) keeps the scene's size, so only the offset applies.
        /// </summary>
        public ScaleComponent(Vector2D offset) : this(offset, new Vector2D(1f, 1f))
        {
        }

        public ScaleComponent(Vector2D offset, Vector2D scale)
        {
            _offset = offset;
            _scale = scale;
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            var model = scene.GetTransformModel();
            // For example, position (10, 0) with offset (5, -3) gives (15, -3).
            model.Position = new Vector2D(model.Position.X + _offset.X, model.Position.Y + _offset.Y);
            // For example, scale (2, 1) with factor (0.5, 1) gives (1, 1).
            model.Scale = new Vector2D(model.Scale.X * _scale.X, model.Scale.Y * _scale.Y);
        }
    }
}

/*
 * A blinking caret: a filled rectangle child whose visibility is driven by a repeating
 * true-to-false interpolation stepped on every FramePulse. BlinkTime is the interpolation's
 * duration, so it sets the blink period. Width is set through the property map, and Height is set
 * by DefaultCursor from the text's base offset.
 */
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Graphics.Primitives;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    public class DefaultCursorView : ControlNode
    {
        private readonly PrimitiveRendererNode<FilledRectangle, PrimitiveRender<FilledRectangle>> _primitiveRendererNode;
        private readonly InterpolateIntervalAction<bool> _action;
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        
        public override PropertyMap GetPropertyMap()
        {
            return DefaultCursorView.PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<DefaultCursorView, int>("BlinkTime", (o, v) => o.BlinkTime = v, o => o.BlinkTime, (int?)0);
            // Width is exposed as an int and truncated on read. Height has no entry and is set in
            // code.
            map.Register<DefaultCursorView, int>("Width", (o, v) => o.Width = v, o => (int)o.Width, (int?)0);
            return AbstractNode.RegisterProperties(map);
        }

        public DefaultCursorView(Game game, int capacity = 0)
            : base(game, capacity)
        {
            _primitiveRendererNode = new PrimitiveRendererNode<FilledRectangle, PrimitiveRender<FilledRectangle>>(Game);
            // The rectangle starts at zero size, so nothing shows until Width and Height are given
            // values.
            _primitiveRendererNode.Primitive = new FilledRectangle(0, 0);
            AddChild(_primitiveRendererNode);

            _action = new InterpolateIntervalAction<bool>();
            _action.StartValue = true;
            _action.EndValue = false;
            _action.DurationInMilliseconds = BlinkTime;
            // Each interpolated value switches the rectangle's visibility. The caret node itself
            // stays visible, so its owner can still hide the whole caret.
            _action.ValueChange += (v) => _primitiveRendererNode.Visible = v;
            _action.InterpolateFunction = MathHelper.LinearBoolInterpolationDelegate;

            var repeat = new RepeatInterval(_action, 0);
            repeat.Begin();
            // The repeat is advanced by the frame time each pulse, so the blink runs from
            // construction on, without being started separately.
            FramePulse.FramePulsate += msd => repeat.Step(msd);
        }

        public int BlinkTime
        {
            // Reads and writes the action's duration directly, so a change takes effect on the
            // running blink.
            get =>  (int)_action.DurationInMilliseconds;
            set => _action.DurationInMilliseconds = value;
        }

        public float Width
        {
            get => _primitiveRendererNode.Primitive.Width;
            set => _primitiveRendererNode.Primitive.Width = value;
        }

        public float Height
        {
            get => _primitiveRendererNode.Primitive.Height;
            set => _primitiveRendererNode.Primitive.Height = value;
        }
    }
}

/*
 * Base for scroll bar widgets whose position and touch size follow a NumericBar. The constructor
 * creates the bar from the given strategy and subscribes to its ValueChange, so each value change
 * moves the bar along its Direction, resizes its touchable area to the page size and, in AutoHide
 * style, shows or hides it. Scroll parameters are exposed through the property map, mostly by
 * forwarding to the NumericBar. After initialization a Permanent bar is shown and Invalidate
 * recomputes the virtual content from the node and parent bounds.
 */
using Evtero.Utils;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene;
using Evtero.Events;
using Evtero.Components;

namespace Evtero.Scene.V3.Widgets
{
    public abstract class AbstractScrollBarNode : AbstractScrollNode
    {
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap() { return PropertyMap; }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // Direction and Style are stored as ints in the map and cast to and from their enums.
            map.Register<AbstractScrollBarNode, int>("Direction",
                (o, v) => o.Direction = (Direction)v,
                o => (int)o.Direction,
                (int)Direction.Horizontal);
            // Strategy is set by index into the default strategy collection and read back as the
            // current strategy's IntType.
            map.Register<AbstractScrollBarNode, int>("Strategy",
                (o, v) => o.NumericBar.Strategy = BarStrategyCollection.DefaultStrategyCollection[v],
                o => o.NumericBar.Strategy.IntType,
                (int)BarStrategies.Blocked);
            map.Register<AbstractScrollBarNode, int>("Style",
                (o, v) => o.Style = (ScrollBarStyle)v,
                o => (int)o.Style,
                (int)ScrollBarStyle.Auto);
            // These entries forward straight to the NumericBar, so they rely on the bar created in
            // the constructor.
            map.Register<AbstractScrollBarNode, float>("ContentPosition",
                (o, v) => o.NumericBar.ContentPosition = v,
                o => o.NumericBar.ContentPosition,
                0.0f);
            map.Register<AbstractScrollBarNode, int>("PageSize",
                (o, v) => o.NumericBar.PageSize = v,
                o => o.NumericBar.PageSize,
                0);
            map.Register<AbstractScrollBarNode, int>("ContentSize",
                (o, v) => o.NumericBar.ContentSize = v,
                o => o.NumericBar.ContentSize,
                0);
            map.Register<AbstractScrollBarNode, int>("MinDefaultVirtPageSize",
                (o, v) => o.NumericBar.MinDefaultVirtualPageSize = v,
                o => o.NumericBar.MinDefaultVirtualPageSize,
                0);
            map.Register<AbstractScrollBarNode, int>("VirtualContentSize",
                (o, v) => o.NumericBar.VirtualContentSize = v,
                o => o.NumericBar.VirtualContentSize,
                0);
            return WidgetNode.RegisterProperties(map);
        }

        protected AbstractScrollBarNode(Game game, AbstractBarStrategy strategy, Direction direction) : base(game)
        {
            // The bar must exist before any property touches NumericBar; setting it subscribes
            // ValueChange.
            NumericBar = new NumericBar(strategy);
            Direction = direction;

            // OnValueChange in AutoHide style and the Permanent case at initialization both call
            // into this hide behavior.
            HideBehavior = new ColorAlphaScrollBarHideBehavior(this, TransformModel, FramePulse);
        }

        #region Properties

        public sealed override ScrollBarHideBehavior HideBehavior { get; set; }
        public sealed override Direction Direction { get; set; }
        private NumericBar _numericBar;
        public sealed override NumericBar NumericBar
        {
            get { return _numericBar; }
            set
            {
                // Unsubscribing from the old bar before subscribing to the new one keeps only the
                // current bar driving this node.
                if (_numericBar != null) _numericBar.ValueChange -= OnValueChange;
                _numericBar = value;
                if (value != null) value.ValueChange += OnValueChange;
            }
        }
        public sealed override ScrollBarStyle Style { get; set; }

        #endregion

        /// <summary>
        /// Event is invoked by the 'NumericBar'.
        /// </summary>
        protected virtual void OnValueChange(float position, int pageSize, int contentSize)
        {
            // Only the coordinate along the bar's axis changes. Example: horizontal, position 120
            // and pageSize 40 put the bar at x 120 with its y unchanged and a touchable width of
            // 40.
            switch (Direction)
            {
                case Direction.Horizontal:
                    TransformModel.Position = new Vector2D(position, TransformModel.Position.Y);
                    TouchableArea.Width = pageSize;
                    break;
                case Direction.Vertical:
                    TransformModel.Position = new Vector2D(TransformModel.Position.X, position);
                    TouchableArea.Height = pageSize;
                    break;
            }

            // Auto style is left to Show and Hide, and Permanent is shown at initialization.
            if (Style == ScrollBarStyle.AutoHide)
            {
                if (NumericBar.HasScrollingContent())
                {
                    HideBehavior.Show();
                }
                else
                {
                    HideBehavior.Hide();
                }
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (Style == ScrollBarStyle.Permanent)
            {
                HideBehavior.Show();
            }

            // Invalidate returns early while the node has no parent.
            Invalidate();
        }

        protected override async System.Threading.Tasks.Task OnInitializeAsync()
        {
            await base.OnInitializeAsync();

            if (Style == ScrollBarStyle.Permanent)
            {
                HideBehavior.Show();
            }

            Invalidate();
        }
    }
}

/*
 * Draws a background sprite under a scrollbar child and keeps a touch area and that background in
 * step with the bar's numeric value. The constructor adds the given scrollbar as a child and
 * subscribes to its visibility and value events. Direction, Style and NumericBar read and write
 * straight through to that scrollbar, so this node holds no copy of them. On each value change the
 * touchable area takes the page's span and offset, and the background takes the content length,
 * along the current direction. A static property map exposes scrollbar, numeric-bar and background
 * settings by name, and BackgroundSpriteName is read only during initialization to load the
 * background sheet.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    /// <summary>
    /// A widget that combines a content scrollbar and a background sprite
    /// 
    /// Suitable for Sliders
    /// </summary>
    public abstract class AbstractScrollBarNode2 : AbstractScrollNode
    {
        /// <summary>
        /// Drawn behind the children in Draw; its width or height is overwritten from the content
        /// size on every value change.
        /// </summary>
        public readonly AbstractSpriteRenderer BackgroundSpriteRenderer;
        public readonly IContentManager ContentManager;

        /// <summary>
        /// Every forwarded property and most property-map entries dereference this child, and the
        /// constructor uses it right away, so it must be non-null.
        /// </summary>
        public readonly AbstractScrollBarNode ScrollBar;

        /// <summary>
        /// The backgound offset
        /// </summary>
        public Vector2D BackgroundPosition;

        /// <summary>
        /// the background spritename
        /// </summary>
        public string BackgroundSpriteName;

        /// <summary>
        /// The scrollbar's NumericBar must already exist, because its ValueChange event is hooked
        /// here.
        /// </summary>
        protected AbstractScrollBarNode2(Game game, IContentManager contentManager, AbstractScrollBarNode scrollBar, AbstractSpriteRenderer backgroundSpriteRenderer)
            : base(game)
        {
            ScrollBar = scrollBar;
            BackgroundSpriteRenderer = backgroundSpriteRenderer;
            ContentManager = contentManager;

            // HideBehavior is a sealed auto-property, so this virtual set inside the constructor
            // can only hit the backing field and never a subclass override.
            HideBehavior = new ColorAlphaScrollBarHideBehavior(this, TransformModel, FramePulse);

            // add the scrollbar
            AddChild(ScrollBar);

            ScrollBar.VisibleChanged += OnScrollBarVisibleChanged;

            // hook the numeric value changes
            ScrollBar.NumericBar.ValueChange += OnValueChange;
        }

        /// <summary>
        /// The setter moves the ValueChange subscription from the old bar to the new one, so only
        /// the current bar drives OnValueChange; null is accepted on either side.
        /// </summary>
        public override NumericBar NumericBar
        {
            get { return ScrollBar.NumericBar; }
            set
            {
                // Unhooking first keeps a replaced bar from still resizing the touch area and
                // background.
                if (ScrollBar.NumericBar != null) ScrollBar.NumericBar.ValueChange -= OnValueChange;
                ScrollBar.NumericBar = value;
                if (value != null) value.ValueChange += OnValueChange;
            }
        }

        public override Direction Direction
        {
            get { return ScrollBar.Direction; }
            set
            {
                ScrollBar.Direction = value;
            }
        }

        public sealed override ScrollBarHideBehavior HideBehavior
        {
            get;
            set;
        }

        public override ScrollBarStyle Style
        {
            get { return ScrollBar.Style; }
            set { ScrollBar.Style = value; }
        }

        /// <summary>
        /// Acts only when the scrollbar's visibility and this node's differ. For example, the bar
        /// turning visible while this node is hidden calls Show, and matching states do nothing.
        /// </summary>
        private void OnScrollBarVisibleChanged(GameComponent scrollBar)
        {
            if (scrollBar.Visible && !Visible)
            {
                HideBehavior.Show();
            }
            else if (!scrollBar.Visible && Visible)
            {
                HideBehavior.Hide();
            }
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Built once by RegisterProperties and shared by every instance; GetPropertyMap returns
        /// this same map.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        /// <summary>
        /// Each entry is a name, a setter, a getter and a default, and the map then also receives
        /// the entries added by WidgetNode.RegisterProperties.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<AbstractScrollBarNode2, int>(
                "Direction",
                (o, v) => o.ScrollBar.Direction = (Direction)v,
                (o) => (int)o.ScrollBar.Direction,
                (int)Direction.Horizontal);

            // The setter uses the int as an index into DefaultStrategyCollection, while the getter
            // returns the current strategy's IntType.
            map.Register<AbstractScrollBarNode2, int>(
                            "Strategy",
                            (o, v) => o.ScrollBar.NumericBar.Strategy = BarStrategyCollection.DefaultStrategyCollection[v],
                            (o) => o.ScrollBar.NumericBar.Strategy.IntType,
                            0);

            map.Register<AbstractScrollBarNode2, int>(
                "Style",
                (o, v) => o.ScrollBar.Style = (ScrollBarStyle)v,
                (o) => (int)o.ScrollBar.Style,
                0);

            // px in content bound space
            map.Register<AbstractScrollBarNode2, float>(
                "ContentPosition",
                (o, v) => o.ScrollBar.NumericBar.ContentPosition = v,
                (o) => o.ScrollBar.NumericBar.ContentPosition,
                0);

            // px in scrollbar size
            map.Register<AbstractScrollBarNode2, int>(
                "PageSize",
                (o, v) => o.ScrollBar.NumericBar.PageSize = v,
                (o) => o.ScrollBar.NumericBar.PageSize,
                0);

            map.Register<AbstractScrollBarNode2, int>(
                            "ContentSize",
                            (o, v) => o.ScrollBar.NumericBar.ContentSize = v,
                            (o) => o.ScrollBar.NumericBar.ContentSize,
                            0);

            map.Register<AbstractScrollBarNode2, int>(
                            "MinDefaultVirtPageSize",
                            (o, v) => o.ScrollBar.NumericBar.MinDefaultVirtualPageSize = v,
                            (o) => o.ScrollBar.NumericBar.MinDefaultVirtualPageSize,
                            0);

            map.Register<AbstractScrollBarNode2, int>(
                            "VirtualContentSize",
                            (o, v) => o.ScrollBar.NumericBar.VirtualContentSize = v,
                            (o) => o.ScrollBar.NumericBar.VirtualContentSize,
                            0);

            // Both accessors hard-cast the scrollbar, so they throw InvalidCastException unless it
            // is a SpriteContentScrollBarNode.
            map.Register<AbstractScrollBarNode2, string>(
                "SpriteName",
                (o, v) => ((SpriteContentScrollBarNode)o.ScrollBar).SpriteName = v,
                (o) => ((SpriteContentScrollBarNode)o.ScrollBar).SpriteName,
                null);

            // Applies only when the scrollbar is a SpriteScrollBarNode; for any other type the
            // setter does nothing and the getter reports 0.
            map.Register<AbstractScrollBarNode2, int>(
                            "StretchMode",
                            (o, v) =>
                            {
                                if (o.ScrollBar is SpriteScrollBarNode node) node.SpriteRenderer.StretchMode = (StretchMode)v;
                            },
                            (o) =>
                            {

                                return o.ScrollBar is SpriteScrollBarNode node ? (int)node.SpriteRenderer.StretchMode : 0;
                            },
                            0);

            map.Register<AbstractScrollBarNode2, int>(
                            "StretchDirection",
                            (o, v) =>
                            {
                                if (o.ScrollBar is SpriteScrollBarNode node) node.SpriteRenderer.StretchDirection = (StretchDirection)v;
                            },
                            (o) =>
                            {

                                return o.ScrollBar is SpriteScrollBarNode node ? (int)node.SpriteRenderer.StretchDirection : 0;
                            },
                            0);

            // Applies only to a TileScrollBarNode; otherwise writes are dropped and reads return
            // Vector2D.Zero.
            map.Register<AbstractScrollBarNode2, Vector2D>(
                            "Offset",
                            (o, v) =>
                            {
                                if (o.ScrollBar is TileScrollBarNode node) node.SpriteRenderer.Offset = v;
                            },
                            (o) =>
                            {

                                return o.ScrollBar is TileScrollBarNode node ? node.SpriteRenderer.Offset : Vector2D.Zero;
                            },
                            new Vector2D(0, 0));

            map.Register<AbstractScrollBarNode2, int>(
                            "BackgroundHAlignment",
                            (o, v) => o.BackgroundSpriteRenderer.HorizontalAlignment = (HAlignment)v,
                            (o) => (int)o.BackgroundSpriteRenderer.HorizontalAlignment,
                            0);

            map.Register<AbstractScrollBarNode2, int>(
                "BackgroundVAlignment",
                (o, v) => o.BackgroundSpriteRenderer.VerticalAlignment = (VAlignment)v,
                    (o) => (int)o.BackgroundSpriteRenderer.VerticalAlignment,
                    0);

            map.Register<AbstractScrollBarNode2, Size>(
                "BackgroundSize",
                (o, v) => o.BackgroundSpriteRenderer.Size = v,
                (o) => o.BackgroundSpriteRenderer.Size,
                new Size(0, 0));

            // Stored on this node and added to the world position in Draw, so it shifts only the
            // background, not the scrollbar.
            map.Register<AbstractScrollBarNode2, Vector2D>(
            "BackgroundPosition",
                (o, v) => o.BackgroundPosition = v,
                (o) => o.BackgroundPosition,
                new Vector2D(0, 0));

            // Only read by the initialize methods; changing it later does not reload the sheet in
            // this code.
            map.Register<AbstractScrollBarNode2, string>(
                            "BackgroundSpriteName",
                            (o, v) => o.BackgroundSpriteName = v,
                            (o) => o.BackgroundSpriteName,
                null);

            return WidgetNode.RegisterProperties(map);
        }

        /// <summary>
        /// The background is drawn first and the children after it, so the scrollbar lies on top.
        /// With world position (100, 20) and BackgroundPosition (4, 0), the background is drawn at
        /// (104, 20) with the node's own origin, transform and color.
        /// </summary>
        public override void Draw(RenderContext renderContext)
        {
            BackgroundSpriteRenderer.Draw(
                TransformModel.WorldTransform.Position + BackgroundPosition,
                TransformModel.WorldTransform.Origin,
                TransformModel.WorldTransform.Transform,
                TransformModel.WorldColor,
                renderContext.QuadBatch);

            // draw childs
            base.Draw(renderContext);
        }

        /// <summary>
        /// Here the base initializes before the background sheet is loaded synchronously, and
        /// Invalidate runs after both.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            if (!string.IsNullOrEmpty(BackgroundSpriteName))
            {
                BackgroundSpriteRenderer.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(BackgroundSpriteName);
            }

            Invalidate();
        }

        /// <summary>
        /// The async path loads the background before awaiting the base, which is the reverse of
        /// OnInitialize.
        /// </summary>
        protected override async Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(BackgroundSpriteName))
            {
                BackgroundSpriteRenderer.SpriteFrameSheet = await ContentManager.LoadAsync<SpriteFrameSheet>(BackgroundSpriteName);
            }

            await base.OnInitializeAsync();
            Invalidate();
        }

        /// <summary>
        /// For Horizontal with position 37.8, pageSize 50 and contentSize 200, the touch area
        /// becomes X 37 and Width 50, and the background width becomes 200. Vertical fills Y,
        /// Height and background height the same way, and any other direction changes nothing.
        /// </summary>
        private void OnValueChange(float position, int pageSize, int contentSize)
        {
            switch (Direction)
            {
                case Direction.Horizontal:
                    TouchableArea.Width = pageSize;
                    // The cast truncates toward zero, so fractional scroll positions drop their
                    // fraction.
                    TouchableArea.X = (int)position;
                    BackgroundSpriteRenderer.Size.Width = (int)contentSize;
                    break;

                case Direction.Vertical:

                    TouchableArea.Height = pageSize;
                    TouchableArea.Y = (int)position;
                    BackgroundSpriteRenderer.Size.Height = (int)contentSize;
                    break;
            }
        }
    }
}

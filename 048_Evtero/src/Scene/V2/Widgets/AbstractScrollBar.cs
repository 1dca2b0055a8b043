/*
 * Shows a scroll bar for a scrolling region. UpdateSize stores the viewport and content sizes,
 * measures the track from the parent's bounding rectangle and passes all three to the subclass
 * through UpdateScrollBarParams. Moving the bar as content scrolls is left to the subclass's
 * UpdatePosition. Visibility goes through the hide behavior created in the constructor, and under
 * Auto the bar shows only while content is longer than the viewport along Direction.
 */
using System;
using Evtero.Graphics;
using Evtero.Graphics.Effects;

namespace Evtero.Scene.V2.Widgets
{
    public abstract class AbstractScrollBar : SceneObject, IScrollBar
    {
        /// <summary>
        /// Last viewport and content sizes given to UpdateSize, kept so Update and
        /// HasScrollingContent need no arguments; both stay default until the first UpdateSize
        /// call.
        /// </summary>
        private Size _viewPortSize;

        private Size _contentSize;

        public readonly Direction Direction;

        public ScrollBarStyle Style;

        public ScrollBarHideBehavior HideBehavior;

        public abstract void UpdatePosition(in Vector2D contentPosition);

        protected abstract void UpdateScrollBarParams(in Size scrollSliderSize, in Size contentSize, in Size viewPortSize);

        protected AbstractScrollBar(Game game, Direction direction) : base(game)
        {
            Direction = direction;
            HideBehavior = new ColorAlphaScrollBarHideBehavior(this, TransformModel, FramePulse);
            RenderStates.Effect = new VertexColor(RenderSupport);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A bar with no bounds of its own takes the parent's whole rectangle, so Parent must
            // be set before initialization.
            if (Rectangle.IsValueEmpty(ref BoundingRect))
                BoundingRect = Parent.BoundingRect;
            // Always shows the bar once here; Show and Hide below act only under Auto, so they
            // never hide an Always bar.
            if (Style == ScrollBarStyle.Always)
                HideBehavior.Show();
        }

        public void Show()
        {
            // A Show call while the content fits inside the viewport does nothing.
            if (Style == ScrollBarStyle.Auto && HasScrollingContent())
                HideBehavior.Show();
        }

        public void Hide()
        {
            if (Style == ScrollBarStyle.Auto)
                HideBehavior.Hide();
        }

        public void UpdateSize(in Size viewPortSize, in Size contentSize)
        {
            _viewPortSize = viewPortSize;
            _contentSize = contentSize;
            Size scrollSliderSize = default(Size);
            // The track length comes from the parent's size, not this bar's, so the subclass can
            // compare the two to find how far the bar can travel.
            Rectangle.ToSize(ref Parent.BoundingRect, out scrollSliderSize);
            UpdateScrollBarParams(scrollSliderSize, contentSize, viewPortSize);
            if (Style == ScrollBarStyle.Auto)
            {
                if (HasScrollingContent())
                    HideBehavior.Show();
                else
                    HideBehavior.Hide();
            }
        }

        /// <summary>
        /// Recomputes the subclass parameters from the cached sizes, for when the parent's bounds
        /// change but the content and viewport do not.
        /// </summary>
        protected void Update()
        {
            Size scrollSliderSize = default(Size);
            Rectangle.ToSize(ref Parent.BoundingRect, out scrollSliderSize);
            UpdateScrollBarParams(scrollSliderSize, _contentSize, _viewPortSize);
        }

        protected bool HasScrollingContent()
        {
            bool alongX = Direction == Direction.Horizontal;
            Int32 viewPortLength = alongX ? _viewPortSize.Width : _viewPortSize.Height;
            Int32 contentLength = alongX ? _contentSize.Width : _contentSize.Height;
            // Strict comparison: a vertical bar with viewport height 300 and content height 300
            // reports no scrolling; content height 301 does.
            return contentLength > viewPortLength;
        }

        void IScrollBar.UpdateSize(in Size viewPortSize, in Size contentSize)
        {
            UpdateSize(viewPortSize, contentSize);
        }
    }
}

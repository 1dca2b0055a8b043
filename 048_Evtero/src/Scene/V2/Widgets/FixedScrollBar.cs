/*
 * Scroll bar drawn as a sprite the size of its own bounds, sliding along the parent's track in
 * proportion to how far the content has scrolled.
 */
using System;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Scene.V2.Widgets
{
    public class FixedScrollBar : AbstractScrollBar
    {
        private readonly AbstractSpriteRenderer _spriteRenderer;

        private Single _factor;

        private Single _distance;

        public readonly IContentManager ContentManager;

        public string SpriteName;

        public FixedScrollBar(Game game, IContentManager manager, AbstractSpriteRenderer spriteRenderer, Direction direction) : base(game, direction)
        {
            _spriteRenderer = spriteRenderer;
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            if (!String.IsNullOrEmpty(SpriteName))
            {
                // The sprite sheet is loaded only at initialization and only when SpriteName is
                // set.
                _spriteRenderer.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
            }


        }

        protected override void UpdateScrollBarParams(in Size scrollSliderSize, in Size contentSize, in Size viewPortSize)
        {
            Boolean alongX = Direction == Direction.Horizontal;

            Int32 sliderLength = alongX ? scrollSliderSize.Width : scrollSliderSize.Height;
            Int32 contentLength = alongX ? contentSize.Width : contentSize.Height;
            Int32 scrollBarLength = alongX ? BoundingRect.Width : BoundingRect.Height;
            Int32 viewPortLength = alongX ? viewPortSize.Width : viewPortSize.Height;

            // _distance is the bar's travel, track length minus bar length. _factor maps content
            // scroll to that travel: a 200 track, 40 bar, 1000 content and 200 viewport give
            // distance 160 and factor 160 / 800 = 0.2.
            _distance = sliderLength - scrollBarLength;
            _factor = _distance / (contentLength - viewPortLength);
        }

        public override void UpdatePosition(in Vector2D contentPosition)
        {
            Boolean alongX = Direction == Direction.Horizontal;
            // The content offset is negated: content Y of -400 gives 400 × 0.2 = 80, and the clamp
            // keeps the bar between 0 and _distance.
            Single offset = alongX ? -contentPosition.X : -contentPosition.Y;

            offset *= _factor;
            offset = Utils.MathHelper.Clamp(offset, 0, _distance);

            TransformModel.Position = alongX ? new Vector2D(offset, 0) : new Vector2D(0, offset);
        }

        protected override void DrawSelf(Graphics.RenderContext renderContext)
        {
            // The sprite is resized to the bar's bounds on every draw, so a bounds change shows
            // without extra calls.
            Rectangle.ToSize(ref BoundingRect, out _spriteRenderer.Size);
            _spriteRenderer.Draw(
                TransformModel.WorldTransform.Position,
                TransformModel.WorldTransform.Origin,
                TransformModel.WorldTransform.Transform,
                TransformModel.WorldColor,
                renderContext.QuadBatch);
            base.DrawSelf(renderContext);
        }
    }
}

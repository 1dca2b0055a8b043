/*
 * Draws one scroll bar slider along its Direction, sizing and placing it from the track, content
 * and viewport lengths on that axis. UpdateScrollBarParams stores those lengths, UpdatePosition
 * turns a content position into slider length and offset, and DrawSelf draws a sprite of the
 * slider's size.
 */
using Evtero.Renderers;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Sprite;

namespace Evtero.Scene.V2.Widgets
{
	public class ScrollBar : AbstractScrollBar
	{
		public readonly IContentManager ContentManager;

		public string SpriteName;

        readonly AbstractSpriteRenderer _spriteRenderer;

        /// <summary>
        /// Track, content and viewport lengths on this bar's axis, as stored by
        /// UpdateScrollBarParams.
        /// </summary>
        int _orientedScrollSliderSize;
        int _orientedContentSize;
        int _orientedViewPort;

		public static int MinimalBarSize = 10;

		public ScrollBar(Game game, IContentManager manager,
                        AbstractSpriteRenderer spriteRenderer, Direction direction) : base(game, direction)
		{
            _spriteRenderer = spriteRenderer;
			ContentManager = manager;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			if (!string.IsNullOrEmpty(SpriteName))
			{
				_spriteRenderer.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
			}
		}

		protected override void UpdateScrollBarParams(in Size scrollSliderSize, in Size contentSize,
												  in Size viewPortSize)
		{
			var horizontal = Direction == Direction.X;
			_orientedScrollSliderSize = horizontal ? scrollSliderSize.Width : scrollSliderSize.Height;
			_orientedContentSize = horizontal ? contentSize.Width : contentSize.Height;
			_orientedViewPort = horizontal ? viewPortSize.Width : viewPortSize.Height;
		}

        public override void UpdatePosition(in Vector2D contentPosition)
		{
			var horizontal = Direction == Direction.X;
            var cP = horizontal ? contentPosition.X : contentPosition.Y;

			var contentSize = (float)_orientedContentSize;

			// Overscroll at either end adds the overshoot to the content length, which shrinks the
			// slider: content 800 pulled 40 past the start becomes 840 with position 0.
			if (cP > 0)
			{
				contentSize += cP;
				cP = 0;
			}
			if(cP < _orientedViewPort - contentSize)
			{
				contentSize = _orientedViewPort - cP;
				cP = _orientedViewPort - contentSize;
			}

			// Example: viewport 200, content 800 and track 200 give a 50 slider; at position -300
			// the offset is -300 * (50 - 200) / 600 = 75, and at -600 it reaches 150, the end of
			// the track. The division is skipped when the content fits the viewport.
			var sliderSize = (int)System.Math.Max(MinimalBarSize, _orientedViewPort / contentSize * _orientedScrollSliderSize);
			cP *= sliderSize - _orientedScrollSliderSize;
			if(contentSize - _orientedViewPort > 0)
			{
				cP /= contentSize - _orientedViewPort;
			}

			if (horizontal)
			{
				TransformModel.Position = new Vector2D(cP, 0);
				BoundingRect = new Rectangle(0, 0, sliderSize, BoundingRect.Height);
			}
			else
			{
				TransformModel.Position = new Vector2D(0, cP);
				BoundingRect = new Rectangle(0, 0, BoundingRect.Width, sliderSize);
			}
		}

		protected override void DrawSelf(RenderContext renderContext)
		{
            Rectangle.ToSize(ref BoundingRect, out _spriteRenderer.Size);
			_spriteRenderer.Draw(TransformModel.WorldTransform.Position,
				TransformModel.WorldTransform.Origin,
				TransformModel.WorldTransform.Transform,
				TransformModel.WorldColor, renderContext.QuadBatch);
		}
	}
}

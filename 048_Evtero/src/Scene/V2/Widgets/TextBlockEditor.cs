/*
 * Multiline text editor that mirrors its editable text into an attached
 * MultilineTextRendererSceneObject. It maps touches, drags and soft-input forward/back onto the
 * block cursor. Touch points are brought into the view's glyph space before the cursor picks a
 * line and a column.
 */
using Evtero.Events;
using Evtero.Glyph;

namespace Evtero.Scene.V2.Widgets
{
	public class TextBlockEditor : AbstractTextEditor<VisualBlockCursor, GlyphBlockProvider>
	{
		private float _offsetY;
		private MultilineTextRendererSceneObject _textView;

		public TextBlockEditor(Evtero.Game game) : base(game)
		{
			SoftInputType = Evtero.Input.SoftInputType.Multiline;
		}

		public MultilineTextRendererSceneObject View
		{
			get { return _textView; }
			// Assigning a view binds the cursor to its glyph block provider and pushes the current
			// text into it; assigning null only clears the reference.
			set
			{
				_textView = value;
				
				if (_textView != null)
				{
					VisualCursor.GlyphProvider = _textView.TextBlockRenderer.GlyphBlockProvider;
					_textView.TextRenderer.Text = EditableText.Text;
				}
			}
		}

		public void SetViewAsChild(MultilineTextRendererSceneObject view)
		{
			View = view;
			if (view != null)
			{
				AddChild(view);
			}
		}

		public override void DispatchEvent(Event e)
		{
			SoftInputEvent se = e as SoftInputEvent;
			if (se != null)
			{
				switch (se.State)
				{
					case SoftInputState.Forward: VisualCursor.NextLine(); break;
					case SoftInputState.Back: VisualCursor.PreviousLine(); break;
				}
				// The soft-input event is accepted for any state, and base dispatch still runs
				// afterward.
				se.Accept();
			}
			base.DispatchEvent(e);
		}

		protected override void OnTextChanged(string text)
		{
			if (_textView != null)
				_textView.TextRenderer.Text = text;
		}

		protected override void OnTouchEvent(TouchEvent touchEvent)
		{
			UpdateVisualPosition(touchEvent.Touch.Location);
		}

		protected override void OnMoveEvent(MoveEvent moveEvent)
		{
			UpdateVisualPosition(moveEvent.MoveTouch.Location);
		}

		private void UpdateVisualPosition(Evtero.Point point)
		{
			if (_textView != null)
			{
				RenderGlyphBlock textRenderGlyphBlock = _textView.TextBlockRenderer.RenderGlyphBlockProvider.GetRenderGlyphBlock();
				RenderGlyphBlockLine[] lines = textRenderGlyphBlock.RenderGlyphLines;

				Vector2D p = new Vector2D(point);
				Vector2D local;
				TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref p, out local);
				// Dividing by the block scale turns local units into glyph units: with a scale of
				// 2, a local Y of 40 becomes 20.
				Vector2D.Divide(ref local, ref textRenderGlyphBlock.Scale, out local);

				GlyphPosition position;
				VisualCursor.CalculateLine(local.Y - textRenderGlyphBlock.OffsetY - _offsetY, out position);
				// A line index past the rendered line count leaves X without a per-line offset.
				if (position.Line < lines.Length)
				{
					local.X -= lines[position.Line].OffsetX;
				}
				VisualCursor.SetVisualPosition(local.X, ref position);
			}
		}
	}
}

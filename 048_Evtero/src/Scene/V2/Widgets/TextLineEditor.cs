/*
 * Single-line text editor that keeps an attached TextRendererSceneObject showing its editable
 * text. It forwards touch and drag locations to UpdateVisualPosition to move the line cursor.
 */
using Evtero.Events;
using Evtero.Glyph;

namespace Evtero.Scene.V2.Widgets
{
	public partial class TextLineEditor : AbstractTextEditor<VisualLineCursor, GlyphLineProvider>
	{
		private float _offsetX;
		private TextRendererSceneObject _textView;

		public TextLineEditor(Evtero.Game game) : base(game)
		{
		}

		public TextRendererSceneObject View
		{
			get { return _textView; }
			// Assigning a view binds the cursor to its glyph line provider and pushes the current
			// text into it; assigning null only clears the reference.
			set
			{
				_textView = value;

				if (_textView != null)
				{
					VisualCursor.GlyphProvider = _textView.TextLineRenderer.GlyphLineProvider;
					_textView.TextRenderer.Text = EditableText.Text;
				}
			}
		}

		public void SetViewAsChild(TextRendererSceneObject view)
		{
			View = view;
			if (view != null)
			{
				AddChild(view);
			}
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
	}
}

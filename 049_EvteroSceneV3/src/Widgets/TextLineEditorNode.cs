/*
 * Single-line text editor bound to a TextRendererNode. Attaching the view gives the visual cursor
 * the view's glyph line provider and copies the current text in. Later text changes are mirrored
 * to the view, and touch and move events set the cursor's visual position from the pointer.
 */
using Evtero.Events;
using Evtero.Glyph;

namespace Evtero.Scene.V3.Widgets
{
    public class TextLineEditorNode : AbstractTextEditorNode<VisualLineCursor, GlyphLineProvider>
    {
        private float _offsetX = 0f;
        private TextRendererNode _textView = null;
        public TextRendererNode View
        {
            get => _textView;
            set
            {
                _textView = value;
                if(_textView != null)
                {
                    // A view attached after text was typed starts with that text. Setting null
                    // only drops the reference.
                    VisualCursor.GlyphProvider = _textView.TextLineRenderer.GlyphLineProvider;
                    _textView.TextRenderer.Text = EditableText.Text;
                }
            }
        }
        public TextLineEditorNode(Game game, int capacity = 0) : base(game, capacity) { }
        public void SetViewAsChild(TextRendererNode view)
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
            {
                _textView.TextRenderer.Text = text;
            }
        }
        protected override void OnTouchEvent(TouchEvent touchEvent)
        {
            var point = touchEvent.Touch.Location;
            UpdateVisualPosition(point);
        }
        protected override void OnMoveEvent(MoveEvent moveEvent)
        {
            var point = moveEvent.MoveTouch.Location;
            UpdateVisualPosition(point);
        }
        /// <summary>
        /// Moves the text cursor to the glyph under the point; without a view nothing happens.
        /// </summary>
        private void UpdateVisualPosition(Point point)
        {
            if (_textView == null)
                return;
            // TextEditorGeometry.LineX receives the rendered line provider, the world transform,
            // the pointer and _offsetX, and its result becomes the cursor's visual position.
            VisualCursor.SetVisualPosition(TextEditorGeometry.LineX(_textView.TextLineRenderer.RenderGlyphLineProvider,
                in TransformModel.WorldTransform, point, _offsetX));
        }
    }
}

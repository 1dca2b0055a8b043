/*
 * Multi-line text editor that shows its text through a TextBlockRendererNode. Attaching the view
 * points the visual cursor at the view's glyph block provider and copies the current text in, and
 * later text changes are copied too. Touch and move events map the pointer into the view's block
 * space to place the cursor, and soft-input Up and Down move the cursor between lines.
 */
using Evtero.Events;
using Evtero.Glyph;
using Evtero.Input;

namespace Evtero.Scene.V3.Widgets
{
    public class TextBlockEditorNode : AbstractTextEditorNode<VisualBlockCursor, GlyphBlockProvider>
    {
        private float _offsetY = 0f;
        private TextBlockRendererNode _textView = null;
        public TextBlockRendererNode View
        {
            get => _textView;
            set
            {
                _textView = value;
                if(_textView != null)
                {
                    // A view attached after editing has started receives the text typed so far.
                    // Setting null only drops the reference.
                    VisualCursor.GlyphProvider = _textView.TextBlockRenderer.GlyphBlockProvider;
                    _textView.TextRenderer.Text = EditableText.Text;
                }
            }
        }
        public TextBlockEditorNode(Game game, int capacity = 0) : base(game, capacity)
        {
            SoftInputType = SoftInputType.Multiline;
        }
        public void SetViewAsChild(TextBlockRendererNode view)
        {
            View = view;
            if (view != null)
            {
                AddChild(view);
            }
        }
        public override void DispatchEvent(Event e)
        {
            if (e is SoftInputEvent softEvent)
            {
                switch (softEvent.State)
                {
                    case SoftInputState.Down:
                        VisualCursor.NextLine();
                        break;
                    case SoftInputState.Up:
                        VisualCursor.PreviousLine();
                        break;
                }
                // Every soft-input event is accepted, including states other than Up and Down, and
                // it still reaches base.DispatchEvent.
                softEvent.Accept();
            }
            base.DispatchEvent(e);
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
        /// Picks the line under the point, then the glyph on it (as TextBlockEditor does); without
        /// a view nothing happens.
        /// </summary>
        private void UpdateVisualPosition(Point point)
        {
            if (_textView == null)
                return;
            ref readonly RenderGlyphBlock block = ref _textView.TextBlockRenderer.RenderGlyphBlockProvider.GetRenderGlyphBlock();
            RenderGlyphBlockLine[] lines = block.RenderGlyphLines;

            var p = new Vector2D(point);
            // The pointer goes from world space into the node's local space and is then divided by
            // the block scale; for example, local (100, 60) at scale 2 becomes (50, 30).
            TransformOrigin2D.InvertTransformVector(in TransformModel.WorldTransform, in p, out var local);
            Vector2D.Divide(in local, in block.Scale, out local);

            // Y is measured from the top of the first line.
            VisualCursor.CalculateLine(local.Y - block.OffsetY - _offsetY, out GlyphPosition position);
            // The line's OffsetX is removed so that X is measured from the start of that line. A
            // line index past the last line leaves X unadjusted.
            if (position.Line < lines.Length)
                local.X -= lines[position.Line].OffsetX;
            VisualCursor.SetVisualPosition(local.X, in position);
        }
    }
}

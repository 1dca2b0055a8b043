/*
 * A text editor with a caret: EditableText holds the text and TextCursor tracks the caret position
 * over it. The visual cursor T works out layout parameters from the TextCursor, and an optional
 * ICursor view is shown as the on-screen caret. Keyboard TextEvents and CursorEvents update the
 * text and caret. The constructor callbacks push text and caret changes back to the platform
 * keyboard. Touch-down and move handling is left to subclasses through OnTouchEvent and
 * OnMoveEvent, while a release opens the keyboard. The caret view's visibility is switched on by
 * editing and keyboard opening, and off by keyboard show/hide events.
 */
using Evtero.Components;
using Evtero.Events;
using Evtero.Glyph;
using Evtero.Input;
using Evtero.Text;
using System.Threading.Tasks;

namespace Evtero.Scene.V3.Widgets
{
    /// <summary>
    /// T needs a parameterless constructor because the constructor creates it with new T().
    /// </summary>
    public abstract class AbstractTextEditorNode<T, U> : WidgetNode 
        where T : AbstractVisualCursor<U>, new()
        where U : BaseGlyphProvider
    {
        /// <summary>
        /// Optional. Every use in this class checks for null, so the editor works with no caret
        /// view.
        /// </summary>
        protected ICursor<AbstractNode> _cursor;

        public readonly EditableTextLine EditableText;
        public readonly TextCursor TextCursor;
        public readonly T VisualCursor;
        public SoftInputType SoftInputType;
        public ActionButtonType ActionButtonType;

        protected AbstractTextEditorNode(Game game, int capacity = 0)
            : base(game, capacity)
        {
            // The order matters. TextCursor is built over EditableText, and VisualCursor is given
            // TextCursor, so each must exist before the next is created. Text changes go both to
            // the constructor callback and to the TextChanged event, which the subclass handles
            // through OnTextChanged.
            EditableText = new EditableTextLine(EditableText_TextChanged);
            TextCursor = new TextCursor(EditableText, TextCursor_PositionChanged);
            VisualCursor = new T() { TextCursor = TextCursor };
            VisualCursor.ParametersChanged += VisualCursor_ParametersChanged;
            EditableText.TextChanged += OnTextChanged;
        }
        
        protected abstract void OnTextChanged(string text);
        protected abstract void OnTouchEvent(TouchEvent touchEvent);
        protected abstract void OnMoveEvent(MoveEvent moveEvent);

        /// <summary>
        /// The keyboard is hidden only if this node is its current receiver, so teardown never
        /// closes a keyboard owned by another field.
        /// </summary>
        protected override void OnDeinitialize()
        {
            if(Game.Platform.SoftInput.Receiver == this)
            {
                Game.Platform.SoftInput.Hide();
            }
            base.OnDeinitialize();
        }

        /// <summary>
        /// Uses the same receiver check as teardown, so a keyboard still bound to this node from
        /// before is closed when the node initialises again.
        /// </summary>
        protected override Task OnInitializeAsync()
        {
            if (Game.Platform.SoftInput.Receiver == this)
            {
                Game.Platform.SoftInput.Hide();
            }
            return base.OnInitializeAsync();
        }

        /// <summary>
        /// Shows the caret view and opens the keyboard with the current text and the TextCursor
        /// position, so the keyboard's caret starts where the editor's caret is.
        /// </summary>
        public void ShowSoftInput()
        {
            if(_cursor != null)
            {
                _cursor.View.Visible = true;
            }
            Game.Platform.SoftInput.Show(this, new SoftInputData
            {                
                Text = EditableText.Text,
                InputType = SoftInputType,
                ActionButtonType = ActionButtonType,
                CursorPosition = TextCursor.CursorPosition
            });
        }

        /// <summary>
        /// Keeps the caret view's base offset in step with the visual cursor whenever its
        /// parameters change.
        /// </summary>
        private void VisualCursor_ParametersChanged(VisualCursorParameters parameters)
        {
            if(_cursor != null)
            {
                _cursor.SetBaseOffset(parameters.BaseOffset);
            }
        }

        public ICursor<AbstractNode> Cursor
        {
            get => _cursor;
            // The current base offset is applied right away, so a newly assigned cursor is sized
            // correctly before the next ParametersChanged.
            set
            {
                _cursor = value;
                if(_cursor != null)
                {
                    _cursor.SetBaseOffset(VisualCursor.Parameters.BaseOffset);
                }
            }
        }

        /// <summary>
        /// Also adds the cursor's view as a child so it is drawn with the editor. It does not
        /// remove an earlier cursor's view, and passing null only clears Cursor.
        /// </summary>
        public void SetCursorAsChild(ICursor<AbstractNode> cursor)
        {
            Cursor = cursor;
            if(cursor != null)
            {
                AddChild(cursor.View);
            }
        }
        
        public override void DispatchEvent(Event e)
        {
            if (e is TextEvent te)
            {
                // Incoming text or a caret move makes the caret view visible.
                if (_cursor != null)
                {
                    _cursor.View.Visible = true;
                }
                EditableText.SetText(te.Text);
                // Accepts with the line's text as it stands after SetText, not with the raw
                // te.Text.
                te.Accept(EditableText.Text);
            }
            else if (e is CursorEvent ce)
            {
                if (_cursor != null)
                {
                    _cursor.View.Visible = true;
                }
                TextCursor.SetCursorPosition(ce.Position);
                ce.Accept();
            }
            else if (e is SoftInputEvent se)
            {
                switch (se.State)
                {
                    case SoftInputState.Hide:
                        Game.Platform.SoftInput.Hide();
                        if (_cursor != null)
                        {
                            _cursor.View.Visible = false;
                        }
                        break;
                    // A Show event also hides the caret view and makes no keyboard call. The caret
                    // becomes visible again through ShowSoftInput or the next text or caret event.
                    case SoftInputState.Show:
                        if (_cursor != null)
                        {
                            _cursor.View.Visible = false;
                        }
                        break;
                }
                se.Accept();
            }

            base.DispatchEvent(e);
        }

        /// <summary>
        /// Nothing is handled or accepted unless CaptureTouch is set. An UpEvent opens the keyboard
        /// without a hit test, unlike the single-line field.
        /// </summary>
        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (CaptureTouch)
            {
                if (e is TouchEvent te)
                {
                    OnTouchEvent(te);
                }
                else if (e is UpEvent)
                {
                    ShowSoftInput();
                }
                else if (e is MoveEvent me)
                {
                    OnMoveEvent(me);
                }
                e.Accept(this);
            }
        }

        /// <summary>
        /// Called by TextCursor whenever the caret moves, so the keyboard's caret follows moves
        /// made in code or by touch.
        /// </summary>
        private void TextCursor_PositionChanged(int position)
        {
            Game.Platform.SoftInput.SetCursorPosition(this, position);
        }

        private void EditableText_TextChanged(string text)
        {
            Game.Platform.SoftInput.SetText(this, text);
        }

        /// <summary>
        /// Exposes only the text, the length limit and the keyboard type, and then chains the
        /// WidgetNode entries.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public override PropertyMap GetPropertyMap()
        {
            return AbstractTextEditorNode<T, U>.PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<AbstractTextEditorNode<T, U>, string>("Text", (o, v) => o.EditableText.Text = v, o => o.EditableText.Text, (string)null);
            map.Register<AbstractTextEditorNode<T, U>, int>("MaxTextLength", (o, v) => o.EditableText.MaxLength = v, o => o.EditableText.MaxLength, (int?)0);
            map.Register<AbstractTextEditorNode<T, U>, int>("KeyboardInputType", (o, v) => o.SoftInputType = (SoftInputType)v, o => (int)o.SoftInputType, (int?)0);
            return WidgetNode.RegisterProperties(map);
        }
    }
}

/*
 * Builds an editable single-line text control from three linked parts: EditableText holds the
 * text, TextCursor tracks an insertion position in it, and a VisualCursor of type T, created here,
 * reads that cursor. Text and cursor-position changes are pushed to the platform soft input, and
 * the visual cursor's base offset is forwarded to an optional ICursor whose view is shown while
 * editing. DispatchEvent applies keyboard text, cursor moves and keyboard state changes. Touches
 * inside the control open the keyboard, and subclasses react to touches, moves and text changes
 * through three abstract methods.
 */
using System;
using Evtero.Components;
using Evtero.Events;
using Evtero.Glyph;
using Evtero.Input;
using Evtero.Text;

namespace Evtero.Scene.V2.Widgets
{
    /// <summary>
    /// 抽象文本编辑器
    /// </summary>
    /// <typeparam name="T">光标类型</typeparam>
    /// <typeparam name="U">字形提供类型</typeparam>
    public abstract class AbstractTextEditor<T, U> : SceneObject
        where T : AbstractVisualCursor<U>, new()
        where U : BaseGlyphProvider
    {
        public SoftInputType SoftInputType;

        /// <summary>
        /// 文本光标
        /// </summary>
        public readonly TextCursor TextCursor;

        /// <summary>
        /// 可编辑文本行
        /// </summary>
        public readonly EditableTextLine EditableText;

        /// <summary>
        /// 视觉光标
        /// </summary>
        public readonly T VisualCursor;

        /// <summary>
        /// 光标
        /// </summary>
        protected ICursor<SceneObject> _cursor;

        public static readonly PropertyMap PropertyMap
            = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Text and MaxTextLength write straight into EditableText; KeyboardInputType is stored as
        /// an integer and cast to SoftInputType.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<AbstractTextEditor<T, U>, String>("Text",
                (o, v) => o.EditableText.Text = v,
                o => o.EditableText.Text);
            map.Register<AbstractTextEditor<T, U>, Int32>("MaxTextLength",
                (o, v) => o.EditableText.MaxLength = v,
                o => o.EditableText.MaxLength, 0);
            map.Register<AbstractTextEditor<T, U>, Int32>("KeyboardInputType",
                (o, v) => o.SoftInputType = (SoftInputType)v,
                o => (Int32)o.SoftInputType, 0);
            return SceneObject.RegisterProperties(map);
        }

        protected AbstractTextEditor(Game game) : base(game)
        {
            IsTouchable = true;

            // The text line must exist before TextCursor is built on it; the callbacks given to
            // both forward every change to the soft input.
            EditableText = new EditableTextLine(EditableText_TextChanged);
            TextCursor = new TextCursor(EditableText, TextCursor_PositionChanged);
            // T is built with its parameterless constructor and linked to TextCursor only
            // afterwards, so T's constructor cannot use the cursor.
            T visualCursor = new T();
            visualCursor.TextCursor = TextCursor;
            VisualCursor = visualCursor;
            VisualCursor.ParametersChanged += VisualCursor_ParametersChanged;

            // Subclasses hear text changes through OnTextChanged, alongside the soft-input
            // callback passed to the constructor.
            EditableText.TextChanged += OnTextChanged;
        }

        public void ShowSoftInput()
        {
            // Shows the cursor view, if one is set, before opening the keyboard at the text
            // cursor's current position.
            if (_cursor != null)
            {
                _cursor.View.Visible = true;
            }
            Game.Platform.SoftInput.Show(this, new SoftInputData
            {
                Text = EditableText.Text,
                InputType = SoftInputType,
                CursorPosition = TextCursor.CursorPosition
            });
        }

        private void VisualCursor_ParametersChanged(VisualCursorParameters parameters)
        {
            // Without an attached cursor the new offset is dropped; the Cursor setter applies the
            // current offset when a cursor is attached later.
            if (_cursor != null)
                _cursor.SetBaseOffset(parameters.BaseOffset);
        }

        public ICursor<SceneObject> Cursor
        {
            get { return _cursor; }
            set
            {
                // Null detaches the cursor; a non-null cursor gets the visual cursor's current
                // base offset straight away.
                _cursor = value;
                if (_cursor != null)
                    _cursor.SetBaseOffset(VisualCursor.Parameters.BaseOffset);
            }
        }

        /// <summary>
        /// Unlike the Cursor setter, this also adds the cursor's view as a child of this object; a
        /// null cursor only clears Cursor.
        /// </summary>
        public void SetCursorAsChild(ICursor<SceneObject> cursor)
        {
            Cursor = cursor;
            if (cursor != null)
                AddChild(cursor.View);
        }

        public override void DispatchEvent(Event e)
        {
            TextEvent textEvent = e as TextEvent;
            if (textEvent != null)
            {
                if (_cursor != null)
                {
                    _cursor.View.Visible = true;
                }
                // The acceptance carries EditableText.Text as stored after SetText, not the raw
                // event text.
                EditableText.SetText(textEvent.Text);
                textEvent.Accept(EditableText.Text);
            }
            else
            {
                CursorEvent cursorEvent = e as CursorEvent;
                if (cursorEvent != null)
                {
                    if (_cursor != null)
                    {
                        _cursor.View.Visible = true;
                    }
                    TextCursor.SetCursorPosition(cursorEvent.Position);
                    cursorEvent.Accept();
                }
                else
                {
                    SoftInputEvent softInputEvent = e as SoftInputEvent;
                    if (softInputEvent != null)
                    {
                        // Hide closes the keyboard and hides the cursor view; Finish only hides
                        // the cursor view; any other state is accepted without action.
                        switch (softInputEvent.State)
                        {
                            case SoftInputState.Hide:
                                Game.Platform.SoftInput.Hide();
                                if (_cursor != null)
                                {
                                    _cursor.View.Visible = false;
                                }
                                break;
                            case SoftInputState.Finish:
                                if (_cursor != null)
                                {
                                    _cursor.View.Visible = false;
                                }
                                break;
                        }

                        softInputEvent.Accept();
                    }
                }
            }
            // Every event reaches the base class, whether handled here or not.
            base.DispatchEvent(e);
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            TouchEvent touchEvent = e as TouchEvent;
            // A press inside the control opens the keyboard before the subclass handles it; moves
            // go to the subclass wherever they occur.
            if (touchEvent != null && IsInPoint(touchEvent.Touch.Location))
            {
                ShowSoftInput();
                OnTouchEvent(touchEvent);
            }
            else
            {
                MoveEvent moveEvent = e as MoveEvent;
                if (moveEvent != null)
                {
                    OnMoveEvent(moveEvent);
                }
            }
            // Every touch event is accepted with this object as the handler.
            e.Accept(this);
        }

        private void TextCursor_PositionChanged(Int32 position)
        {
            Game.Platform.SoftInput.SetCursorPosition(this, position);
        }

        private void EditableText_TextChanged(String text)
        {
            Game.Platform.SoftInput.SetText(this, text);
        }

        protected abstract void OnTextChanged(string text);

        protected abstract void OnTouchEvent(TouchEvent touchEvent);

        protected abstract void OnMoveEvent(MoveEvent moveEvent);
    }
}

/*
 * Links a single-line text renderer to the platform soft keyboard. Releasing a touch inside the
 * control opens the keyboard with the current text and the cursor at its end. Keyboard TextEvents
 * replace the renderer's text, and each TextChanged from the renderer is sent back through
 * SetText. A SoftInputEvent in the Hide state closes the keyboard, and every event still reaches
 * the base class.
 */
using System;
using Evtero.Components;
using Evtero.Events;
using Evtero.Input;
using Evtero.Renderers;

namespace Evtero.Scene.V2.Widgets
{
    public abstract class AbstractTextEdit : TextRendererSceneObject
    {
        public SoftInputType SoftInputType;

        public static readonly PropertyMap PropertyMap
            = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Both keys write the same field, one as the enum and one as its integer value, so a
            // value set through either key reads back through the other.
            map.Register<AbstractTextEdit, SoftInputType>("KeyboardInputType",
                (o, v) => o.SoftInputType = v,
                o => o.SoftInputType, SoftInputType.Default);
            map.Register<AbstractTextEdit, Int32>("KeyboardInputType2",
                (o, v) => o.SoftInputType = (SoftInputType)v,
                o => (Int32)o.SoftInputType, 0);
            // Base-class properties are added after this class's own, into the same map.
            return TextRendererSceneObject.RegisterProperties(map);
        }

        protected AbstractTextEdit(Game game, ITextLineRenderer renderer) : base(game, renderer)
        {
            IsTouchable = true;
            TextRenderer.TextChanged += OnTextChanged;
        }

        public void ShowSoftInput()
        {
            // A null text opens the keyboard with the cursor at 0; otherwise the cursor sits after
            // the last character.
            Game.Platform.SoftInput.Show(this, new SoftInputData
            {
                Text = TextRenderer.Text,
                InputType = SoftInputType,
                CursorPosition = TextRenderer.Text?.Length ?? 0
            });
        }

        public override void DispatchEvent(Event e)
        {
            TextEvent textEvent = e as TextEvent;
            if (textEvent != null)
            {
                // Keyboard text replaces the whole renderer text rather than being inserted.
                TextRenderer.Text = textEvent.Text;
                textEvent.Accept();
            }
            else
            {
                SoftInputEvent softInputEvent = e as SoftInputEvent;
                if (softInputEvent != null)
                {
                    if (softInputEvent.State == SoftInputState.Hide)
                        Game.Platform.SoftInput.Hide();
                    softInputEvent.Accept();
                }
            }
            base.DispatchEvent(e);
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            base.OnTouch(e);
            UpEvent upEvent = e as UpEvent;
            if (upEvent != null && IsInPoint(upEvent.UpTouch.Location))
            {
                Game.Platform.SoftInput.Show(this, new SoftInputData
                {
                    Text = TextRenderer.Text,
                    InputType = SoftInputType,
                    CursorPosition = TextRenderer.Text?.Length ?? 0
                });
            }
            // The touch is accepted whether or not it opened the keyboard, including releases
            // outside the control.
            e.Accept();
        }

        private void OnTextChanged(string text)
        {
            Game.Platform.SoftInput.SetText(this, text);
        }
    }
}

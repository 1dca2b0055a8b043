/*
 * A single-line text field: it draws its text with a TextLineRenderer and opens the platform soft
 * keyboard when a touch is released inside its bounds. Text flows both ways between the renderer
 * and the keyboard. Keyboard TextEvents write into the renderer with its change handler detached.
 * Any other change to the renderer's Text raises TextChanged, which calls OnTextChanged, and that
 * pushes the new text to the keyboard. The static PropertyMap exposes the renderer's settings by
 * name, and subclasses chain their own registrations into it.
 */
using Evtero.Components;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Renderers;

namespace Evtero.Scene.V3.Widgets
{
    public abstract class AbstractTextEditNode : WidgetNode
    {
        public readonly TextLineRenderer TextLineRenderer;
        public SoftInputType SoftInputType;
        public ActionButtonType ActionButtonType;
        /// <summary>
        /// Built once per class by RegisterProperties. GetPropertyMap returns this class's own
        /// static map, so each subclass's override returns a map that already includes these
        /// entries and the WidgetNode ones.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public override PropertyMap GetPropertyMap()
        {
            return AbstractTextEditNode.PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Spacing and SpacingF both target LetterSpacing. The int getter truncates, so a
            // spacing of 2.7 set through SpacingF reads back as 2 through Spacing.
            map.Register<AbstractTextEditNode, int>("Spacing", (o, v) => o.TextLineRenderer.LetterSpacing = v, o => (int)o.TextLineRenderer.LetterSpacing, (int?)0);
            map.Register<AbstractTextEditNode, float>("SpacingF", (o, v) => o.TextLineRenderer.LetterSpacing = v, o => o.TextLineRenderer.LetterSpacing, (float?)0);
            map.Register<AbstractTextEditNode, bool>("Clip", (o, v) => o.TextLineRenderer.Clip = v, o => o.TextLineRenderer.Clip, (bool?)false);
            map.Register<AbstractTextEditNode, bool>("UseKerning", (o, v) => o.TextLineRenderer.UseKerning = v, o => o.TextLineRenderer.UseKerning, (bool?)false);
            map.Register<AbstractTextEditNode, bool>("UseAdvance", (o, v) => o.TextLineRenderer.UseAdvance = v, o => o.TextLineRenderer.UseAdvance, (bool?)false);
            // Enum-valued settings are stored in the map as ints and cast in both directions, so
            // the numbers must match the enum members.
            map.Register<AbstractTextEditNode, int>("StretchMode", (o, v) => o.TextLineRenderer.StretchMode = (StretchMode)v, o => (int)o.TextLineRenderer.StretchMode, (int?)0);
            map.Register<AbstractTextEditNode, int>("StretchDirection", (o, v) => o.TextLineRenderer.StretchDirection = (StretchDirection)v, o => (int)o.TextLineRenderer.StretchDirection, (int?)0);
            map.Register<AbstractTextEditNode, int>("HAlignment", (o, v) => o.TextLineRenderer.HorizontalAlignment = (HAlignment)v, o => (int)o.TextLineRenderer.HorizontalAlignment, (int?)0);
            map.Register<AbstractTextEditNode, int>("VAlignment", (o, v) => o.TextLineRenderer.VerticalAlignment = (VAlignment)v, o => (int)o.TextLineRenderer.VerticalAlignment, (int?)0);
            map.Register<AbstractTextEditNode, string>("Text", (o, v) => o.TextLineRenderer.Text = v, o => o.TextLineRenderer.Text, (string)null);
            map.Register<AbstractTextEditNode, int>("Num", (o, v) => o.TextLineRenderer.Number = v, o => o.TextLineRenderer.Number, (int?)0);
            map.Register<AbstractTextEditNode, string>("Format", (o, v) => o.TextLineRenderer.Format = v, o => o.TextLineRenderer.Format, "{0}");
            map.Register<AbstractTextEditNode, Size>("Size", (o, v) => o.TextLineRenderer.Size = v, o => o.TextLineRenderer.Size, default(Size));
            map.Register<AbstractTextEditNode, int>("MaxTextLength", (o, v) => o.TextLineRenderer.MaxLength = v, o => o.TextLineRenderer.MaxLength, (int?)0);
            map.Register<AbstractTextEditNode, string>("Watermark", (o, v) => o.TextLineRenderer.Watermark = v, o => o.TextLineRenderer.Watermark, (string)null);
            map.Register<AbstractTextEditNode, int>("KeyboardInputType", (o, v) => o.SoftInputType = (SoftInputType)v, o => (int)o.SoftInputType, (int?)0);
            // The WidgetNode entries are added after this class's entries, into the same map
            // instance.
            return WidgetNode.RegisterProperties(map);
        }

        protected AbstractTextEditNode(Game game, int capacity)
            : base(game, capacity)
        {
            // The renderer is created and subscribed here, so the handler is attached for the
            // node's whole life except during a keyboard TextEvent.
            TextLineRenderer = new TextLineRenderer();
            TextLineRenderer.TextChanged += OnTextChanged;
        }
        
        public void ShowSoftInput()
        {
            // The keyboard opens with the caret placed after the last character; a null Text opens
            // an empty field.
            Game.Platform.SoftInput.Show(this, new SoftInputData
            {
                Text = TextLineRenderer.Text,
                InputType = SoftInputType,
                ActionButtonType = ActionButtonType,
                CursorPosition = TextLineRenderer.Text?.Length ?? 0
            });
        }

        /// <summary>
        /// Handled events are still passed to base.DispatchEvent after they are accepted.
        /// </summary>
        public override void DispatchEvent(Event e)
        {
            if (e is TextEvent te)
            {
                // The handler is detached while text from the keyboard is written. Without this,
                // the TextChanged raised here would send the same text straight back through
                // SoftInput.SetText.
                TextLineRenderer.TextChanged -= OnTextChanged;
                TextLineRenderer.Text = te.Text;
                TextLineRenderer.TextChanged += OnTextChanged;
                te.Accept(this);
            }
            else if (e is SoftInputEvent sie)
            {
                // Only a Hide request reaches the platform. A SoftInputEvent in any other state is
                // accepted without further action.
                if (sie.State == SoftInputState.Hide)
                {
                    Game.Platform.SoftInput.Hide();
                }
                sie.Accept();
            }

            base.DispatchEvent(e);
        }

        /// <summary>
        /// The keyboard opens only on an UpEvent whose location passes IsInPoint. Every touch event
        /// is accepted, including ones outside the node, and there is no CaptureTouch check.
        /// </summary>
        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (e is UpEvent ut && IsInPoint(ut.UpTouch.Location))
            {
                ShowSoftInput();
            }
            e.Accept(this);
        }

        public override void Draw(RenderContext renderContext)
        {
            // The base is drawn first, so the text lands on top of it. The text uses the node's
            // world position, origin, transform and colour in the shared QuadBatch.
            base.Draw(renderContext);

            TextLineRenderer.Draw(
                TransformModel.WorldTransform.Position,
                TransformModel.WorldTransform.Origin,
                TransformModel.WorldTransform.Transform,
                TransformModel.WorldColor,
                renderContext.QuadBatch);
        }

        /// <summary>
        /// Runs on every renderer text change except those made from a TextEvent in DispatchEvent.
        /// It keeps the keyboard's buffer in step with text set by code or through the property
        /// map.
        /// </summary>
        private void OnTextChanged(string text)
        {
            Game.Platform.SoftInput.SetText(this, text);
        }
    }
}

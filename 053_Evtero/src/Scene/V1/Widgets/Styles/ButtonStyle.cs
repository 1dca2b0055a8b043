/*
 * Draws a button from its StyleOptionButton. It picks a sprite frame from the enabled and pressed
 * state, draws that frame fitted to the widget, then centers the label over it. The text renderer
 * is created in LoadGfxContent, so Draw relies on Widget initialization having run first.
 */
using Evtero.Renderers;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Sprite;
using Evtero.Content;
using Evtero.Scene.V1.Widgets;
using Evtero.Utils;

namespace Evtero.Scene.V1.Widgets.Styles
{
    public class ButtonStyle : Style
    {
        private readonly SpriteRenderer _sprite;
        private TextLineRenderer _textLineRenderer;

        public ButtonStyle(RenderSupport renderSupport, IContentManager manager) : base(renderSupport, manager)
        {
            _sprite = new SpriteRenderer();
        }

        public override void LoadGfxContent()
        {
            _textLineRenderer = new TextLineRenderer();
        }

        public override void Draw(TransformModel model, Size size, StyleOption styleOption, RenderContext renderContext)
        {
            // Expects a StyleOptionButton; any other option type gives null here.
            StyleOptionButton _option = styleOption as StyleOptionButton;
            _sprite.SpriteFrameSheet = _option.SpriteFrameSheet;
            _textLineRenderer.GlyphMap = _option.GlyphMap;
            _textLineRenderer.Text = _option.Text;

            // Sheet frame order is enabled-up 0, enabled-down 1, disabled-up 2, disabled-down 3; a
            // state outside these four keeps the previous frame.
            switch (_option.State)
            {
                case (StyleState.On):
                    _sprite.Frame = 3;
                    break;
                case (StyleState.Enabled | StyleState.On):
                    _sprite.Frame = 1;
                    break;
                case (StyleState.Enabled):
                    _sprite.Frame = 0;
                    break;
                case (StyleState.None):
                    _sprite.Frame = 2;
                    break;
            }

            _sprite.StretchMode = StretchMode.Fit;
            _sprite.Draw(
                model.WorldTransform.Position,
                model.Origin,
                model.WorldTransform.Transform,
                model.WorldColor,
                renderContext.QuadBatch);

            // Centers the label: a 100x30 button with 40x10 text and origin (0,0) gives offset
            // (-30, -10).
            Vector2D offset = new Vector2D(-(size.Width - _textLineRenderer.TextBounds.Width) / 2f + model.Origin.X,
              -(size.Height - _textLineRenderer.TextBounds.Height) / 2f + model.Origin.Y);

            _textLineRenderer.Draw(
              model.WorldTransform.Position,
              offset,
              model.WorldTransform.Transform,
              model.Color,
              renderContext.QuadBatch);
        }
    }
}

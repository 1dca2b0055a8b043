/*
 * Draws a progress bar from a sprite frame sheet in up to two layers. A three-piece background is
 * drawn when the sheet has more than five frames. A three-piece fill follows, its width the bar's
 * fraction of the widget width and its tint blended from MinColor, MiddleColor and MaxColor, with
 * the formatted label centered on top. All drawing runs between a push and a pop of a vertex-color
 * effect that uses the texture as alpha, and each piece is skipped when its frame has zero width
 * or height.
 */
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V1.Widgets.Styles;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Scene.V1.Widgets.Styles
{
    public class ProgressBarStyle : Style
    {
        private readonly VertexColor _effect;
        private readonly TileRenderer _tileRenderer;
        private TextLineRenderer _textLineRenderer;

        public ProgressBarStyle(RenderSupport renderSupport, IContentManager manager) : base(renderSupport, manager)
        {
            _tileRenderer = new TileRenderer();
            // All three default to white, so without changes the blend gives white at every fill
            // level.
            MinColor = Color.White;
            MaxColor = Color.White;
            MiddleColor = Color.White;
            _effect = new VertexColor(renderSupport);
            _effect.TextureFunction = TextureFunction.AlphaTexture;
        }

        public override void LoadGfxContent()
        {
            _textLineRenderer = new TextLineRenderer();
        }

        public Color MinColor { get; set; }

        public Color MiddleColor { get; set; }

        public Color MaxColor { get; set; }

        /// <summary>
        /// Indexes the sheet with the renderer's current Frame, so Frame must be set before this is
        /// read.
        /// </summary>
        private SpriteFrame CurrentFrame
        {
            get { return _tileRenderer.SpriteFrameSheet.FrameArray[_tileRenderer.Frame]; }
        }

        private bool CurrentFrameIsEmpty
        {
            get { return CurrentFrame.Width == 0 || CurrentFrame.Height == 0; }
        }

        public override void Draw(TransformModel model, Size size, StyleOption styleOption, RenderContext renderContext)
        {
            StyleOptionProgressBar _option = styleOption as StyleOptionProgressBar;
            _tileRenderer.SpriteFrameSheet = _option.SpriteFrameSheet;
            _textLineRenderer.GlyphMap = _option.GlyphMap;
            Numeric numeric = _option.Numeric;
            if (_option.Format != null)
            {
                // Format receives numeric.Scale(0, 100) as its only argument; a null Format clears
                // the text left from the previous draw.
                _textLineRenderer.Text = string.Format(_option.Format, numeric.Scale(0f, 100f));
            }
            else
            {
                _textLineRenderer.Text = null;
            }
            // b drives both the fill width and the color blend.
            float b = numeric.Scale(0, 1);
            _tileRenderer.HorizontalAlignment = HAlignment.Left;
            _tileRenderer.VerticalAlignment = VAlignment.Top;

            // The matching PopStates sits at the end of the method, with no return in between.
            renderContext.BatchStateManager.PushStates(_effect);
            int fillFrameOffset = 0;

            // More than five frames means a background exists: frame 1 is the left cap, 0 the
            // stretched middle, 2 the right cap, and the fill moves to frames 3 to 5.
            if (_tileRenderer.SpriteFrameSheet.FrameCount > 5)
            {
                _tileRenderer.Frame = 1;
                // Caps draw at their natural frame size; only the middle piece is stretched.
                _tileRenderer.Size = new Size(CurrentFrame.Width, CurrentFrame.Height);
                if (!CurrentFrameIsEmpty)
                {
                    _tileRenderer.Draw(
                       model.WorldTransform.Position,
                       model.Origin,
                       model.WorldTransform.Transform,
                       model.WorldColor,
                       renderContext.QuadBatch);
                }
                // middleWidth is the space between the two background caps. Width 200 with caps 10 and
                // 12 gives 178.
                int middleWidth = size.Width - (_tileRenderer.SpriteFrameSheet.FrameArray[1].Width + _tileRenderer.SpriteFrameSheet.FrameArray[2].Width);
                // The middle starts past the left cap: with a 10-pixel left cap and origin x 0 the
                // offset x is -10.
                Vector2D offset = new Vector2D(-_tileRenderer.SpriteFrameSheet.FrameArray[1].Width + model.Origin.X, model.Origin.Y);
                _tileRenderer.Frame = 0;
                _tileRenderer.Size = new Size(middleWidth, CurrentFrame.Height);
                if (!CurrentFrameIsEmpty)
                {
                    _tileRenderer.Draw(
                    model.WorldTransform.Position,
                    offset,
                    model.WorldTransform.Transform,
                    model.WorldColor,
                    renderContext.QuadBatch);
                }
                // The right cap sits after the left cap and middle: 10 + 178 gives offset x -188.
                offset.X = -_tileRenderer.SpriteFrameSheet.FrameArray[1].Width - middleWidth + model.Origin.X;
                _tileRenderer.Frame = 2;
                _tileRenderer.Size = new Size(CurrentFrame.Width, CurrentFrame.Height);
                if (!CurrentFrameIsEmpty)
                {
                    _tileRenderer.Draw(
                    model.WorldTransform.Position,
                    offset,
                    model.WorldTransform.Transform,
                    model.WorldColor,
                    renderContext.QuadBatch);
                }
                fillFrameOffset = 3;
            }
            // Truncates toward zero: width 200 at b = 0.499 gives 99.
            int fillWidth = (int)(size.Width * b);

            // The fill uses frames fillFrameOffset, 1+fillFrameOffset and 2+fillFrameOffset. Height
            // for all three pieces comes from 1+fillFrameOffset.
            if (fillWidth > 0 && _tileRenderer.SpriteFrameSheet.FrameCount > 2)
            {
                Color draw_color;
                // The blend runs min to middle over the first half and middle to max over the
                // second: b = 0.75 gives halfway between MiddleColor and MaxColor.
                if (b <= 0.5f)
                {
                    draw_color = Color.LinearInterpolation(MinColor, MiddleColor, b * 2f);
                }
                else
                {
                    draw_color = Color.LinearInterpolation(MiddleColor, MaxColor, b * 2f - 1f);
                }
                draw_color = Color.Multiply(model.WorldColor, draw_color);
                int width = _tileRenderer.SpriteFrameSheet.FrameArray[1 + fillFrameOffset].Width;
                int height = _tileRenderer.SpriteFrameSheet.FrameArray[1 + fillFrameOffset].Height;
                int drawWidth = fillWidth;

                // The left piece never exceeds its frame width; a short fill draws only part of
                // it.
                if (drawWidth > width)
                {
                    drawWidth = width;
                }
                _tileRenderer.Size = new Size(drawWidth, height);
                _tileRenderer.Frame = 1 + fillFrameOffset;
                if (!CurrentFrameIsEmpty)
                {
                    _tileRenderer.Draw(
                    model.WorldTransform.Position,
                    model.Origin,
                    model.WorldTransform.Transform,
                    draw_color,
                    renderContext.QuadBatch);
                }
                if (fillWidth > width)
                {
                    int rightPieceWidth = _tileRenderer.SpriteFrameSheet.FrameArray[2 + fillFrameOffset].Width;
                    drawWidth = fillWidth - width;
                    // The middle is clipped so it stops where the right piece begins.
                    if (drawWidth > size.Width - width - rightPieceWidth)
                    {
                        drawWidth = size.Width - width - rightPieceWidth;
                    }
                    Vector2D fillOffset = new Vector2D(-width + model.Origin.X, model.Origin.Y);
                    _tileRenderer.Size = new Size(drawWidth, height);
                    _tileRenderer.Frame = fillFrameOffset;
                    if (!CurrentFrameIsEmpty)
                    {
                        _tileRenderer.Draw(
                       model.WorldTransform.Position,
                       fillOffset,
                       model.WorldTransform.Transform,
                       draw_color,
                       renderContext.QuadBatch);
                    }
                    // Worked example with width 200, left piece 10, right piece 12 and b = 0.97:
                    // fillWidth is 194, the left piece draws 10, the middle's 184 is clipped to
                    // 178, and the right piece draws 194 - 188 = 6 at offset x -188.
                    if (fillWidth > size.Width - rightPieceWidth)
                    {
                        drawWidth = fillWidth - (size.Width - rightPieceWidth);
                        fillOffset.X = -(size.Width - rightPieceWidth) + model.Origin.X;
                        _tileRenderer.Size = new Size(drawWidth, height);
                        _tileRenderer.Frame = 2 + fillFrameOffset;
                        if (!CurrentFrameIsEmpty)
                        {
                            _tileRenderer.Draw(
                           model.WorldTransform.Position,
                           fillOffset,
                           model.WorldTransform.Transform,
                           draw_color,
                           renderContext.QuadBatch);
                        }
                    }
                }
                //calculations for font alignment and draw
                if (_textLineRenderer != null)
                {
                    // The label is drawn only inside the fill branch, so it does not appear when
                    // fillWidth is 0 or the sheet has fewer than three frames.
                    if (!string.IsNullOrEmpty(_textLineRenderer.Text))
                    {
                        // Centered the same way as ButtonStyle's label, and tinted with
                        // model.Color rather than the world color.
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
            // Pops the effect pushed before the background.
            renderContext.BatchStateManager.PopStates();
        }
    }
}

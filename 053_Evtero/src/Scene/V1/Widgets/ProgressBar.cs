/*
 * Widget that holds a Numeric value with an optional format, font and sprite sheet, and draws them
 * through its Style. Font and sprite names become a glyph map and a frame sheet when the widget
 * initializes. Each draw with a style refreshes one reused StyleOptionProgressBar from the bar's
 * properties and passes it, with the transform and size, to Style.Draw.
 */
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Scene.V1.Widgets.Styles;
using Evtero.Sprite;
using Evtero.Utils;
using System;

namespace Evtero.Scene.V1.Widgets
{
    public class ProgressBar : Widget
    {
        private readonly StyleOptionProgressBar styleOption;
        private readonly Numeric numeric;

        public ProgressBar(Game game, IContentManager manager, Style style) : base(game, manager, style)
        {
            styleOption = new StyleOptionProgressBar();
            numeric = new Numeric();
        }

        public ProgressBar(Game game, IContentManager manager) : this(game, manager, null)
        {
        }

        public string Format { get; set; }

        public Numeric Numeric
        {
            get { return numeric; }
        }

        public String FontName { get; set; }

        public String SpriteName { get; set; }

        public AbstractGlyphMap GlyphMap { get; set; }

        public SpriteFrameSheet SpriteFrameSheet { get; set; }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A name is loaded only when non-empty, so a GlyphMap or SpriteFrameSheet assigned
            // directly survives unless a name replaces it.
            if (!string.IsNullOrEmpty(FontName))
            {
                GlyphMap = ContentManager.Load<AbstractGlyphMap>(FontName);
            }
            if (!string.IsNullOrEmpty(SpriteName))
            {
                SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
            }
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            // Without a style the bar draws nothing.
            if (Style != null)
            {
                styleOption.InitFrom(this);
                Style.Draw(TransformModel, Size, styleOption, renderContext);
            }
        }
    }
}

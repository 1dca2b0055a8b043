/*
 * Draws a background sprite frame with one line of bitmap text laid out inside a text area on top
 * of it. The constructor adds the tooltip to its parent and hides it. OnInitialize then finds or
 * loads the sprite sheet, loads the glyph map, and derives the text area from the first frame's
 * size minus the padding. After that, setting Text, TextArea or an alignment rewrites the text,
 * calls Utils.FixTextScale and repositions the font within the area. DrawSelf draws the sprite and
 * then the text, and ShowTooltip builds, places and shows a tooltip beside a button.
 */
#region Using Directives

using Slots.Common;

using System;
using System.Linq;
using System.Text;

using Evtero;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V2;
using Evtero.Sprite;

using MonoVector2 = Evtero.Vector2D;
using MonoRectangle = Evtero.Rectangle;

using ZALVETIA.Machines.Shared;

#endregion

namespace ZALVETIA.Machines.VideoSlot
{
    public class Tooltip : SceneObject
    {
        #region Private Members

        /// <summary>
        /// Renderer for the background; its frame sheet is set in OnInitialize, and frame 0 gives
        /// spriteSize.
        /// </summary>
        private SpriteRenderer sprite;
        /// <summary>
        /// Not added as a child. The layout methods read its renderer, position and scale, and
        /// DrawSelf draws its line renderer directly.
        /// </summary>
        private BitmapTextSceneObject font;

        /// <summary>
        /// Text box in the tooltip's local space: X and Y offset the text in DrawSelf, and Width
        /// and Height bound the alignment checks.
        /// </summary>
        private Rectangle textArea;
        // Unset, the text is at the top left, which initialization skips (the engine's first alignments are None).
        private HAlignment textHAlign = HAlignment.Left;
        private VAlignment textVAlign = VAlignment.Top;
        /// <summary>
        /// Size of the first sprite frame, known only after OnInitialize.
        /// </summary>
        private Size spriteSize;
        private Padding pad;

        private readonly IContentManager _contentManager;
        /// <summary>
        /// Optional scene searched for the sprite by id in place of Parent.
        /// </summary>
        private SceneObject rootScene;

        #endregion

        #region Public Properties

        public VAlignment TextVAlign
        {
            get
            {
                return textVAlign;
            }
            set
            {
                // Until OnInitialize loads the glyph map, the value is only stored; OnInitialize
                // applies it later if it is not Top.
                if (font.TextLineRenderer.GlyphMap != null)
                {
                    MoveTextVertically(value);
                }

                textVAlign = value;
            }
        }

        public HAlignment TextHAlign
        {
            get
            {
                return textHAlign;
            }
            set
            {
                // Same rule as TextVAlign: before the glyph map loads, the value is only stored,
                // and OnInitialize applies it if it is not Left.
                if (font.TextLineRenderer.GlyphMap != null)
                {
                    MoveTextHorizontally(value);
                }

                textHAlign = value;
            }
        }

        public string Text
        {
            get
            {
                return font.TextLineRenderer.Text;
            }

            set
            {
                // Vertical placement runs first and keeps the current X. Horizontal placement runs
                // second and keeps the new Y, so both offsets survive.
                ScaleText(value);
                MoveTextVertically(textVAlign);
                MoveTextHorizontally(textHAlign);
            }
        }

        public SpriteRenderer Sprite
        {
            get
            {
                return sprite;
            }
        }

        public BitmapTextSceneObject Font
        {
            get
            {
                return font;
            }
        }

        public Rectangle TextArea
        {
            get
            {
                return textArea;
            }
            set
            {

                // Negative sizes clamp to 0. A 100-wide sprite with left and right padding of 60
                // gives width -20, stored as 0, and then no text passes the horizontal fit check.
                textArea = new Rectangle(
                    value.X,
                    value.Y,
                    value.Width > 0 ? value.Width : 0,
                    value.Height > 0 ? value.Height : 0);

                // Lays out existing text again against the new area; with no text, only the
                // rectangle changes.
                if (!string.IsNullOrEmpty(Text))
                {
                    ScaleText(Text);
                    MoveTextVertically(textVAlign);
                    MoveTextHorizontally(textHAlign);
                }
            }
        }

        public MonoVector2 Position
        {
            get
            {
                return TransformModel.Position;
            }
            set
            {
                // Sets the local position, which DrawSelf also adds to the sprite and text
                // positions.
                TransformModel.Position = new MonoVector2(value.X, value.Y);
            }
        }

        public Size SpriteSize
        {
            get
            {
                return spriteSize;
            }
        }

        public string SpriteName { get; private set; }
        public string FontName { get; private set; }
        public TooltipWordWrap WordWrap { get; set; }
        public Padding Pad
        {
            get
            {
                // Reading Pad before OnInitialize creates a zero padding, which stops OnInitialize
                // from building its default padding from the sprite height.
                if (pad == null)
                {
                    pad = new Padding(0);
                }
                return pad;
            }
            set
            {
                pad = value;
                // The area is recomputed only when one already exists. A Padding assigned here is
                // not subscribed to PropertyChanged; only the one present during OnInitialize is.
                if (!TextArea.IsEmpty())
                {
                    // With a 200x50 sprite and padding of 10 left, 10 right, 5 top and 5 bottom,
                    // the area becomes (10, 5, 180, 40).
                    TextArea = new Rectangle(pad.Left, pad.Top, spriteSize.Width - pad.Left - pad.Right, spriteSize.Height - pad.Top - pad.Bottom);
                }
            }
        }
        private void OnPaddingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Raised by the Padding subscribed in OnInitialize. It rebuilds the area with the same
            // formula as the Pad setter, but only if an area already exists.
            if (!TextArea.IsEmpty())
            {
                TextArea = new Rectangle(pad.Left, pad.Top, spriteSize.Width - pad.Left - pad.Right, spriteSize.Height - pad.Top - pad.Bottom);
            }
        }

        public Tooltip(Game game, IContentManager contentManager, SceneObject parent, string spriteName, string fontName)
            : this(game, contentManager, parent, spriteName, fontName, null)
        {
        }

        public Tooltip(Game game, IContentManager contentManager, SceneObject parent, string spriteName, string fontName, SceneObject rootScene)
        : base(game)
        {
            // Null or empty names throw before anything is created or attached.
            if (string.IsNullOrEmpty(spriteName))
            {
                throw new System.NullReferenceException("Parameter 'spriteName' cannot be empty.");
            }

            if (string.IsNullOrEmpty(fontName))
            {
                throw new System.NullReferenceException("Parameter 'fontName' cannot be empty.");
            }

            font = new BitmapTextSceneObject(game, contentManager) { FontName = fontName };

            sprite = new SpriteRenderer();

            SpriteName = spriteName;
            FontName = fontName;
            _contentManager = contentManager;
            this.rootScene = rootScene;

            // The tooltip joins the parent's children at construction, so parent must not be null.
            parent.AddChild(this);

            RenderStates.BlendState = game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;

            // Starts hidden; Show or ShowTooltip makes it visible.
            Hide();
        }

        public void Show()
        {
            Visible = true;
        }

        public void Hide()
        {
            if (Visible)
            {
                Visible = false;
            }
        }

        private void ScaleText(string value)
        {
            font.TextRenderer.Text = value;
            // The alignment checks multiply the text bounds by the font's scale, so they see
            // whatever scale this call leaves.
            Shared.Utils.FixTextScale(font);
        }

        private void MoveTextVertically(VAlignment value)
        {
            float xOffset = font.TransformModel.Position.X;

            // Text is moved only when its scaled height is strictly less than the area height;
            // otherwise alignment and position stay as they were.
            if (font.TextLineRenderer.TextBounds.Height * font.TransformModel.Scale.Y < TextArea.Height)
            {
                switch (value)
                {
                    case VAlignment.Top:
                        font.TextLineRenderer.VerticalAlignment = VAlignment.Top;
                        font.TransformModel.Position = new MonoVector2(xOffset, 0f);
                        break;
                    case VAlignment.Center:
                        font.TextLineRenderer.VerticalAlignment = VAlignment.Center;
                        // The position is the anchor of the chosen alignment: for an area 40 high,
                        // Center puts the text's middle at y 20, and Bottom puts its bottom at y
                        // 40.
                        font.TransformModel.Position = new MonoVector2(xOffset, textArea.Height / 2);
                        break;
                    case VAlignment.Bottom:
                        font.TextLineRenderer.VerticalAlignment = VAlignment.Bottom;
                        font.TransformModel.Position = new MonoVector2(xOffset, textArea.Height);
                        break;
                    default:
                        // Any value other than Top, Center or Bottom throws, but only when the
                        // text fits.
                        throw new NotImplementedException();
                }
            }
        }

        private void MoveTextHorizontally(HAlignment value)
        {
            float yOffset = font.TransformModel.Position.Y;

            // Mirrors the vertical rule: text is moved only when its scaled width is less than the
            // area width, and the current Y is kept.
            if (font.TextLineRenderer.TextBounds.Width * font.TransformModel.Scale.X < TextArea.Width)
            {
                switch (value)
                {
                    case HAlignment.Left:
                        font.TextLineRenderer.HorizontalAlignment = HAlignment.Left;
                        font.TransformModel.Position = new MonoVector2(0f, yOffset);
                        break;
                    case HAlignment.Center:
                        font.TextLineRenderer.HorizontalAlignment = HAlignment.Center;
                        font.TransformModel.Position = new MonoVector2(textArea.Width / 2, yOffset);
                        break;
                    case HAlignment.Right:
                        font.TextLineRenderer.HorizontalAlignment = HAlignment.Right;
                        font.TransformModel.Position = new MonoVector2(textArea.Width, yOffset);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Greedy word wrap into roughly equal lines. The line count is the text width divided by
        /// the area width, rounded up, and the target length is Text.Length / count + 1. Words join
        /// a line while its length plus the next word stays under the target.
        /// </summary>
        public string[] SplitText()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                // Uses unscaled text bounds. A zero area width throws DivideByZeroException here;
                // a zero text width makes count 0 and the next division throws instead.
                var count = (int)Math.Ceiling((decimal)font.TextLineRenderer.TextBounds.Width / (decimal)textArea.Width);

                var arrWords = Text.Split(' ');

                var length = (Text.Length / count) + 1;

                int x = 0;

                // Sized to the word count, so the result always has that many strings. Unused
                // trailing lines are empty rather than null, and each word is followed by a space.
                System.Text.StringBuilder[] arr = new System.Text.StringBuilder[arrWords.Length];

                for (int j = 0; j < arrWords.Length; j++)
                {
                    arr[j] = new System.Text.StringBuilder();

                    // Example: "aa bb cc dd" with bounds 200 and area 100 gives count 2 and target
                    // 6, producing "aa bb ", "cc dd ", "", "".
                    while (x < arrWords.Length && arr[j].ToString().Length + arrWords[x].Length < length)
                    {
                        arr[j].Append(arrWords[x]); arr[j].Append(' ');

                        x++;
                    }

                    // A word at least as long as the target would otherwise never be placed; it
                    // gets a line to itself.
                    if (string.IsNullOrEmpty(arr[j].ToString()) && x < arrWords.Length)
                    {
                        arr[j].Append(arrWords[x]);
                        arr[j].Append(' ');
                        x++;
                    }
                }

                return arr.Where(p => p != null).Select(p => p.ToString()).ToArray();
            }

            return new string[] { };
        }
        #endregion

        #region Override Methods

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Searches the root scene if one was given, else the parent. Only when no sprite with
            // that id is found is the name loaded as content.
            SpriteSceneObject refSprite = rootScene != null ? rootScene.FindById<SpriteSceneObject>(SpriteName) : Parent.FindById<SpriteSceneObject>(SpriteName);

            if (refSprite != null)
            {
                sprite.SpriteFrameSheet = refSprite.SpriteRenderer.SpriteFrameSheet;
            }
            else
            {
                sprite.SpriteFrameSheet = _contentManager.Load<SpriteFrameSheet>(SpriteName);
            }
            // Frame 0 sets the size used for the default padding and the text area.
            spriteSize = sprite.SpriteFrameSheet.FrameArray[0].Dimension;

            // Once this glyph map is loaded, the alignment setters start moving text.
            font.TextLineRenderer.GlyphMap = _contentManager.Load<AbstractGlyphMap>(FontName);

            if (pad == null)
            {
                // The default padding is built from the sprite height, unless a padding was set or
                // read earlier.
                pad = new Padding(spriteSize.Height);
            }

            pad.PropertyChanged += OnPaddingChanged;

            // A text area set before initialization is kept; otherwise it comes from the sprite
            // size minus the padding.
            if (textArea.IsEmpty())
            {
                TextArea = new Rectangle(pad.Left, pad.Top, spriteSize.Width - pad.Left - pad.Right, spriteSize.Height - pad.Top - pad.Bottom);
            }

            if (!string.IsNullOrEmpty(Text))
            {
                ScaleText(Text);
            }

            if (textVAlign != VAlignment.Top)
            {
                MoveTextVertically(textVAlign);
            }

            if (textHAlign != HAlignment.Left)
            {
                MoveTextHorizontally(textHAlign);
            }
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            // The sprite is drawn at the local position with the world transform. The text then
            // goes at that position plus the area offset plus the font's own offset, with the
            // tooltip's colour.
            sprite.Draw(
                TransformModel.Position,
                TransformModel.Origin,
                TransformModel.WorldTransform.Transform,
                TransformModel.Color,
                renderContext.QuadBatch);

            MonoVector2 textAreaPosition = new MonoVector2(
                TransformModel.Position.X + textArea.X + font.TransformModel.Position.X,
                TransformModel.Position.Y + textArea.Y + font.TransformModel.Position.Y
                );

            font.TextLineRenderer.Draw(
                textAreaPosition,
                TransformModel.Origin + font.TransformModel.Origin,
                TransformModel.WorldTransform.Transform,
                TransformModel.Color,
                renderContext.QuadBatch);
        }

        #endregion
        /// <summary>
        /// Treats parent as the button: the tooltip becomes its child and is initialized at once so
        /// the sprite size is known. Its vertical position adds the button's local Y to that of a
        /// sibling with id container, which must exist.
        /// </summary>
        public static SceneObject ShowTooltip(Game game, IContentManager contentManager, SceneObject parent, string spriteName, string fontName, string textMessage, Size buttonSize, HAlignment align, bool btnAtLeft)
        {
            SceneObject tooltipButton = parent;
            Tooltip tooltip = new Tooltip(
                game,
                contentManager,
                parent,
                spriteName,
                fontName);

            tooltip.Initialize();

            Size tooltipSize = tooltip.Sprite.SpriteFrameSheet.FrameArray[0].Dimension;

           var container = tooltipButton.Parent.FindById<SceneObject>("container");
            if (btnAtLeft)
            {
                // Placed right of the button with a gap of 2: a button at world X 50 and 40 wide
                // gives x 92. Otherwise the tooltip ends 2 before the button, so a 120-wide
                // tooltip gives x -72.
                tooltip.Position = new MonoVector2(tooltipButton.TransformModel.WorldTransform.Position.X + tooltipButton.Size.Width + 2f, tooltipButton.TransformModel.Position.Y + container.TransformModel.Position.Y);
            }
            else
            {
                tooltip.Position = new MonoVector2(tooltipButton.TransformModel.WorldTransform.Position.X - tooltipSize.Width - 2f, tooltipButton.TransformModel.Position.Y + container.TransformModel.Position.Y);
            }

            // Text is set before the alignments. Because Initialize already loaded the glyph map,
            // the setters reposition the text immediately.
            tooltip.Text = textMessage;
            tooltip.TextVAlign = VAlignment.Center;
            tooltip.TextHAlign = align;
            tooltip.Show();
            return tooltip;
        }
    }
}

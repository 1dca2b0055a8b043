/*
 * Renders one line of formatted text in 3D space. A formatted-text model produces the visible
 * string and passes it through an event into a 3D line renderer. A colour model supplies the tint,
 * and the node's transform supplies the placement. Every renderer, text and colour setting can be
 * reached by name through a static property map shared by all instances, with a default for each
 * entry.
 */
namespace Evtero.Scene.V3
{
	using Evtero;
	using Evtero.Utils;
	using Evtero.Components;
	using Evtero.Text;
	using Evtero.Renderers;

	using Evtero.Scene.V3._3D;
	using Evtero.Models;
	using Evtero.Graphics;

	public class Text3DRendererNode : Abstract3DNode
	{
		#region Static

		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		protected static new PropertyMap RegisterProperties(PropertyMap map)
		{
			// TextRenderer
			map.Register<Text3DRendererNode, int>("Spacing", (o, v) => o.TextRenderer.LetterSpacing = v, o => (int)o.TextRenderer.LetterSpacing, 0);
			// Spacing and SpacingF write the same LetterSpacing value. Spacing reads it back
			// truncated by the int cast, so a spacing of 2.7 reads as 2 through Spacing and as 2.7
			// through SpacingF.
			map.Register<Text3DRendererNode, float>("SpacingF", (o, v) => o.TextRenderer.LetterSpacing = v, o => o.TextRenderer.LetterSpacing, 0f);
			map.Register<Text3DRendererNode, bool>("Clip", (o, v) => o.TextRenderer.Clip = v, o => o.TextRenderer.Clip, false);
			map.Register<Text3DRendererNode, bool>("UseKerning", (o, v) => o.TextRenderer.UseKerning = v, o => o.TextRenderer.UseKerning, false);
			map.Register<Text3DRendererNode, bool>("UseAdvance", (o, v) => o.TextRenderer.UseAdvance = v, o => o.TextRenderer.UseAdvance, true);
			// Enum settings are stored in the map as ints and cast in both directions, so their
			// defaults are given as cast enum members.
			map.Register<Text3DRendererNode, int>("StretchMode", (o, v) => o.TextRenderer.StretchMode = (StretchMode)v, o => (int)o.TextRenderer.StretchMode, (int)StretchMode.None);
			map.Register<Text3DRendererNode, int>("StretchDirection", (o, v) => o.TextRenderer.StretchDirection = (StretchDirection)v, o => (int)o.TextRenderer.StretchDirection, (int)StretchDirection.Both);
			map.Register<Text3DRendererNode, int>("HAlignment", (o, v) => o.TextRenderer.HorizontalAlignment = (HAlignment)v, o => (int)o.TextRenderer.HorizontalAlignment, (int)HAlignment.LEFT);
			map.Register<Text3DRendererNode, int>("VAlignment", (o, v) => o.TextRenderer.VerticalAlignment = (VAlignment)v, o => (int)o.TextRenderer.VerticalAlignment, (int)VAlignment.TOP);
			// FormattedText
			map.Register<Text3DRendererNode, string>("Text", (o, v) => o.FormattedTextLine.Text = v, o => o.FormattedTextLine.Text, null);
			map.Register<Text3DRendererNode, int>("Num", (o, v) => o.FormattedTextLine.Number = v, o => o.FormattedTextLine.Number, 0);
			map.Register<Text3DRendererNode, string>("Format", (o, v) => o.FormattedTextLine.Format = v, o => o.FormattedTextLine.Format, "{0}");
			map.Register<Text3DRendererNode, Size>("Size", (o, v) => o.TextRenderer.Size = v, o => o.TextRenderer.Size, default(Size));
			// ColorModel
			map.Register<Text3DRendererNode, Color>("Color", (o, v) => o.ColorModel.Color = v, o => o.ColorModel.color, Color.White);
			// Watermark
			map.Register<Text3DRendererNode, string>("Watermark", (o, v) => o.FormattedTextLine.Watermark = v, o => o.FormattedTextLine.Watermark, null);
			// The text entries are registered before the base 3D node entries in the same map.
			return Abstract3DNode.RegisterProperties(map);
		}

		#endregion

		#region Fields

		public readonly FormattedTextLine FormattedTextLine;
		public readonly TextLine3DRenderer TextRenderer;
		public readonly ColorModel ColorModel;

		#endregion

		#region Constructor

		public Text3DRendererNode(Game game) : base(game)
		{
			this.ColorModel = new ColorModel();
			this.FormattedTextLine = new FormattedTextLine();
			this.TextRenderer = new TextLine3DRenderer();

			// The renderer's text is set only through this handler. The renderer therefore shows
			// whatever the formatted line last reported as its visible text.
			FormattedTextLine.VisualTextChanged += (t) => TextRenderer.Text = t;
		}

		#endregion

		#region Methods

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, customModels);
		}

		public override void Draw(RenderContext renderContext)
		{
			// Base Draw is not called. The renderer is given the world transform and the world
			// colour, not the local values, and draws into the context's 3D quad batch.
			TextRenderer.Draw(TransformModel.worldTransform, ColorModel.worldColor, renderContext.QuadBatch3D);
		}

		#endregion

		#region Property Accessors

		public override PropertyMap GetPropertyMap() { return PropertyMap; }

		#endregion
	}
}

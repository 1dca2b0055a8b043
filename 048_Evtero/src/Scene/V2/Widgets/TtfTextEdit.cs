/*
 * Single-line text edit whose glyphs come from a TtfGlyphMapComponent. FontName and FontSize are
 * exposed as properties backed by that component. The component is initialized and deinitialized
 * together with the node.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Scene.Components;
using Evtero.Scene;

namespace Evtero.Scene.V2.Widgets
{
	public class TtfTextEdit : AbstractTextEdit
	{
		public readonly TtfGlyphMapComponent TtfGlyphMapComponent;

		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		public override ComponentMap GetComponentMap()
		{
			return ComponentMap;
		}

		/// <summary>
		/// Each font property reads and writes the glyph map component, with FontSize going through
		/// its Context; the map then chains to AbstractTextEdit's registrations.
		/// </summary>
		protected new static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<TtfTextEdit, string>("FontName", delegate(TtfTextEdit o, string v) { o.TtfGlyphMapComponent.FontName = v; },
				delegate(TtfTextEdit o) { return o.TtfGlyphMapComponent.FontName; });
            map.Register<TtfTextEdit, int>("FontSize", delegate(TtfTextEdit o, int v) { o.TtfGlyphMapComponent.Context.Size = v; },
				delegate(TtfTextEdit o) { return o.TtfGlyphMapComponent.Context.Size; });
			return AbstractTextEdit.RegisterProperties(map);
		}

		protected new static ComponentMap RegisterComponents(ComponentMap map)
		{
			map.Register<TtfTextEdit, Evtero.Scene.Components.TtfGlyphMapComponent>(node => node.TtfGlyphMapComponent);
			return SceneObject.RegisterComponents(map);
		}

		/// <summary>
		/// The base receives a TextLineRenderer, which is the type that NormalTextLineRenderer
		/// casts TextLineRenderer back to.
		/// </summary>
		public TtfTextEdit(Evtero.Game game, IContentManager manager) : base(game, new TextLineRenderer())
		{
			TtfGlyphMapComponent = new TtfGlyphMapComponent(manager);
		}

		public TextLineRenderer NormalTextLineRenderer
		{
			get { return (TextLineRenderer)TextLineRenderer; }
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			TtfGlyphMapComponent.Initialize();

			// The glyph map is attached only after the component has initialized, and only if it
			// produced one; otherwise the renderer keeps its current map.
			if (TtfGlyphMapComponent.TtfGlyphMap != null)
			{
				NormalTextLineRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
			}
		}

		protected override void OnDeinitialize()
		{
			base.OnDeinitialize();

			// The renderer drops its glyph map before the component is deinitialized.
			NormalTextLineRenderer.GlyphMap = null;
			TtfGlyphMapComponent.Deinitialize();
		}
	}
}

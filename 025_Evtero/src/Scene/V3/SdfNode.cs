/*
 * Wraps the drawing of its children in the SDF effect, which is created once when the node is
 * built and may be null. Values set through the property map go straight into the effect, while
 * the three texture names are only stored on the node. They become textures at initialization,
 * loaded in face, outline, underlayer order either at once or by awaiting the content manager, and
 * deinitialization clears them from the effect again.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;

namespace Evtero.Scene.V3
{
	/// <summary>
	/// A container whose children (signed-distance-field glyphs or sprites) are drawn through the
	/// SDF effect: a face, an outline and an underlayer, each with its own settings and an optional
	/// texture loaded by name.
	/// </summary>
	public class SdfNode : ContainerNode
	{
		/// <summary>
		/// Built once per type; the SDF keys are registered first, then the base node's transform
		/// keys are added to the same map.
		/// </summary>
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap() => PropertyMap;

		protected static new PropertyMap RegisterProperties(PropertyMap map)
		{
			// The setters skip a device without the SDF effect; its getters give the defaults.
			map.Register<SdfNode, bool>("EnableFace", (o, v) => { if (o.Effect != null) o.Effect.EnableFace = v; }, o => o.Effect != null && o.Effect.EnableFace, true);
			// Only EnableFace passes an explicit default (true); this key and the rest use the
			// overload without one.
			map.Register<SdfNode, float>("FaceContrast", (o, v) => { if (o.Effect != null) o.Effect.FaceContrast = v; }, o => o.Effect?.FaceContrast ?? 0f);
			map.Register<SdfNode, float>("FaceDilate", (o, v) => { if (o.Effect != null) o.Effect.FaceDilate = v; }, o => o.Effect?.FaceDilate ?? 0f);
			map.Register<SdfNode, float>("FaceDissolve", (o, v) => { if (o.Effect != null) o.Effect.FaceDissolve = v; }, o => o.Effect?.FaceDissolve ?? 0f);
			map.Register<SdfNode, ColorF>("FaceColor", (o, v) => { if (o.Effect != null) o.Effect.FaceColor = v; }, o => o.Effect?.FaceColor ?? default);
			map.Register<SdfNode, bool>("EnableOutline", (o, v) => { if (o.Effect != null) o.Effect.EnableOutline = v; }, o => o.Effect != null && o.Effect.EnableOutline);
			map.Register<SdfNode, float>("OutlineContrast", (o, v) => { if (o.Effect != null) o.Effect.OutlineContrast = v; }, o => o.Effect?.OutlineContrast ?? 0f);
			map.Register<SdfNode, float>("OutlineDilate", (o, v) => { if (o.Effect != null) o.Effect.OutlineDilate = v; }, o => o.Effect?.OutlineDilate ?? 0f);
			map.Register<SdfNode, float>("OutlineDissolve", (o, v) => { if (o.Effect != null) o.Effect.OutlineDissolve = v; }, o => o.Effect?.OutlineDissolve ?? 0f);
			map.Register<SdfNode, ColorF>("OutlineColor", (o, v) => { if (o.Effect != null) o.Effect.OutlineColor = v; }, o => o.Effect?.OutlineColor ?? default);
			map.Register<SdfNode, bool>("EnableUnderLayer", (o, v) => { if (o.Effect != null) o.Effect.EnableUnderLayer = v; }, o => o.Effect != null && o.Effect.EnableUnderLayer);
			map.Register<SdfNode, float>("UnderLayerContrast", (o, v) => { if (o.Effect != null) o.Effect.UnderLayerContrast = v; }, o => o.Effect?.UnderLayerContrast ?? 0f);
			map.Register<SdfNode, float>("UnderLayerDilate", (o, v) => { if (o.Effect != null) o.Effect.UnderLayerDilate = v; }, o => o.Effect?.UnderLayerDilate ?? 0f);
			map.Register<SdfNode, float>("UnderLayerDissolve", (o, v) => { if (o.Effect != null) o.Effect.UnderLayerDissolve = v; }, o => o.Effect?.UnderLayerDissolve ?? 0f);
			map.Register<SdfNode, Vector2D>("UnderLayerOffset", (o, v) => { if (o.Effect != null) o.Effect.UnderLayerOffset = v; }, o => o.Effect?.UnderLayerOffset ?? default);
			map.Register<SdfNode, ColorF>("UnderLayerColor", (o, v) => { if (o.Effect != null) o.Effect.UnderLayerColor = v; }, o => o.Effect?.UnderLayerColor ?? default);
			// The setter only stores the name, so a name changed after initialization takes effect
			// at the next initialization.
			map.Register<SdfNode, string>("FaceTextureName", (o, v) => o.FaceTextureName = v, o => o.FaceTextureName);
			map.Register<SdfNode, string>("OutlineTextureName", (o, v) => o.OutlineTextureName = v, o => o.OutlineTextureName);
			map.Register<SdfNode, string>("UnderLayerTextureName", (o, v) => o.UnderLayerTextureName = v, o => o.UnderLayerTextureName);
			return AbstractNode.RegisterProperties(map);
		}

		/// <summary>
		/// Used only while initializing, so it must be non-null whenever a texture name is set and
		/// the effect exists.
		/// </summary>
		public readonly IContentManager ContentManager;

		/// <summary>
		/// The SDF effect, or null where the device's effect factory has none.
		/// </summary>
		public readonly ISdf Effect;

		public string FaceTextureName;
		public string OutlineTextureName;
		public string UnderLayerTextureName;

		public SdfNode(Game game, IContentManager manager, int capacity = 0) : base(game, capacity)
		{
			ContentManager = manager;
			// The as cast yields null when the factory's result is not an ISdf, which sends every
			// later step down its no-effect path.
			Effect = RenderSupport.EffectFactory.CreateEffect(EffectRegistrator.DefaultEffectRegistrator.SdfInterface) as ISdf;
		}

		protected override void OnInitialize()
		{
			// Here the base runs before the textures load, while the async variant loads them
			// first and then awaits the base.
			base.OnInitialize();
			if (Effect == null)
				return;
			// A null or empty name leaves that layer's texture as it is.
			if (!string.IsNullOrEmpty(FaceTextureName))
				Effect.FaceTexture = ContentManager.Load<Texture2D>(FaceTextureName);
			if (!string.IsNullOrEmpty(OutlineTextureName))
				Effect.OutlineTexture = ContentManager.Load<Texture2D>(OutlineTextureName);
			if (!string.IsNullOrEmpty(UnderLayerTextureName))
				Effect.UnderLayerTexture = ContentManager.Load<Texture2D>(UnderLayerTextureName);
		}

		/// <summary>
		/// Each load is awaited before the next begins, so a failing load stops the later layers
		/// and skips the base initialization.
		/// </summary>
		protected override async Task OnInitializeAsync()
		{
			if (Effect != null)
			{
				if (!string.IsNullOrEmpty(FaceTextureName))
					Effect.FaceTexture = await ContentManager.LoadAsync<Texture2D>(FaceTextureName);
				if (!string.IsNullOrEmpty(OutlineTextureName))
					Effect.OutlineTexture = await ContentManager.LoadAsync<Texture2D>(OutlineTextureName);
				if (!string.IsNullOrEmpty(UnderLayerTextureName))
					Effect.UnderLayerTexture = await ContentManager.LoadAsync<Texture2D>(UnderLayerTextureName);
			}
			await base.OnInitializeAsync();
		}

		/// <summary>
		/// Only the references are dropped; the content manager keeps the textures.
		/// </summary>
		protected override void OnDeinitialize()
		{
			// The base is deinitialized first; the texture references are cleared afterwards even
			// if no name was ever set.
			base.OnDeinitialize();
			if (Effect == null)
				return;
			Effect.FaceTexture = null;
			Effect.OutlineTexture = null;
			Effect.UnderLayerTexture = null;
		}

		public override void Draw(RenderContext renderContext)
		{
			// The field is typed as the interface, so the pattern also checks that it is an
			// Effect, which PushStates needs; otherwise the children draw without it.
			if (Effect is Effect effect)
			{
				// PushStates and PopStates bracket the children, so the states in force above this
				// node return once they are drawn.
				renderContext.BatchStateManager.PushStates(effect);
				base.Draw(renderContext);
				renderContext.BatchStateManager.PopStates();
			}
			else
			{
				base.Draw(renderContext);
			}
		}
	}
}

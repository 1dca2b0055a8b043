/*
 * Shows a particle emitter as a scene object. On initialize it loads the named particle settings
 * and builds and starts a particle system from them. It turns their blend factors into a blend
 * state and loads their texture into a frame sheet, which deinitialize disposes. Drawing renders
 * the system at the world position under that blend state.
 */
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Particles;
using Evtero.Particles.V1;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Scene.V1
{
    public class ParticleSceneObject : Evtero.Scene.V2.SceneObject
    {
		#region Constants
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		#endregion

		#region Fields
		readonly ParticleRenderer _renderer;
		BlendState _blendState;
		AbstractParticleSystem _particleSystem;
		SpriteFrameSheet _frameSheet;
		string _particleTextureName;
		private IContentManager _manager;
		#endregion

		#region Methods
		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			// Particles sets only the texture name, which takes effect at the next content load;
			// OnInitialize overwrites it whenever ParticlesName is set.
			map.Register<ParticleSceneObject, string>("Particles", (o, v) => o._particleTextureName = v, o => o._particleTextureName);
			// EmitterPosition and EmitterAngle go straight to ParticleSystem, so they need a built
			// particle system to act on.
			map.Register<ParticleSceneObject, Vector2D>("EmitterPosition", (o, v) => o.ParticleSystem.EmitterPosition = v, o => o.ParticleSystem.EmitterPosition, default(Vector2D));
			map.Register<ParticleSceneObject, float>("EmitterAngle", (o, v) => o.ParticleSystem.Angle = v, o => o.ParticleSystem.Angle);

			return V2.SceneObject.RegisterProperties(map);
		}
		#endregion

		#region Construct
		/// <summary>
		/// This constructor leaves the renderer, the content manager and the particle name unset.
		/// </summary>
		public ParticleSceneObject() : base(null) { }
		public ParticleSceneObject(Game game, IContentManager manager, string particleName)
			: base(game)
		{
			ParticlesName = particleName;
			_manager = manager;
			_renderer = new ParticleRenderer();
		}
		#endregion

		#region Properties
		public string ParticlesName { get; set; }
		public AbstractParticleSystem ParticleSystem
		{
			get { return _particleSystem; }
			// Assigning a system starts it at once with Begin, so the setter expects a non-null
			// value.
			set
			{
				_particleSystem = value;
				_particleSystem.Begin();
			}
		}
		#endregion

		#region Protected
		protected override void OnInitialize()
		{
			base.OnInitialize();
			if (!string.IsNullOrEmpty(ParticlesName))
			{
				ParticleResource resource = _manager.Load<ParticleResource>(ParticlesName);
				ParticleSystem = ParticleBuilder.BuildParticle(resource, FramePulse, Game.Random);
				// Starts from alpha blending and replaces only the two factors, so every other
				// blend setting keeps its alpha-blend value.
				BlendDescription descr = BlendDescription.AlphaBlend;
				descr.SourceBlendFactor = resource.BlendFuncSource;
				descr.DestinationBlendFactor = resource.BlendFuncDestination;
				_blendState = Game.RenderSupport.BlendStatesManager.GetResource(ref descr);
				_particleTextureName = resource.Texture;
			}
			LoadComponentGfxContent();
		}
		protected override void OnDeinitialize()
		{
			UnloadComponentGfxContent();
			base.OnDeinitialize();
		}
		protected void LoadComponentGfxContent()
		{
			if (!string.IsNullOrEmpty(_particleTextureName))
			{
				// The texture path is built with CombinePath from the particles name and the
				// texture name taken from the settings.
				Texture2D frames = _manager.Load<Texture2D>(_manager.CombinePath(ParticlesName, _particleTextureName));
				_frameSheet = SpriteFrameSheet.Create(frames);
			}
		}
		protected void UnloadComponentGfxContent()
		{
			if (_frameSheet != null)
			{
				_frameSheet.Dispose();
				_frameSheet = null;
			}
		}
		/// <summary>
		/// Draws nothing until a frame sheet and a particle system are loaded; the blend state is
		/// pushed around the draw and popped after it.
		/// </summary>
		protected override void DrawSelf(RenderContext renderContext)
		{
			if (_frameSheet != null && _particleSystem != null)
			{
				renderContext.BatchStateManager.PushStates(_blendState, null, null, null, null, null);
				_renderer.Render(TransformModel.WorldTransform.Position, Color.White, ParticleSystem, _frameSheet, renderContext.BatchStateManager);
				renderContext.BatchStateManager.PopStates();
			}
		}
		#endregion
	}
}

using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.Effects;
using Evtero.Graphics.RenderObjects;
using Evtero.Models;
using MaterialDescription = Evtero.Scene.Components.MaterialDescription;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A mesh of a 3D (pod) scene, drawn through its effect at the node's world transform. Its GPU
	/// buffers and its material (textures loaded by name) exist while it is initialized.
	/// </summary>
	public class MeshNode : Abstract3DNode
	{
		public readonly IContentManager ContentManager;
		public readonly Mesh<byte, byte> Mesh;
		public readonly MaterialDescription MaterialDescription;

		/// <summary>
		/// The effect the mesh is drawn with (the pod builder gives a lit or an unlit one).
		/// </summary>
		public Effect Effect;

		/// <summary>
		/// The material, made on initialize when the description names all four of its textures
		/// (Material needs every one); otherwise null and the effect keeps its own.
		/// </summary>
		public Material Material { get; private set; }

		private MeshGraphicsObject<byte, byte> _graphicsObject;
		private AbstractModel[] _customModels = AbstractNode.EmptyModelCollection;

		public MeshNode(Game game, IContentManager manager, Mesh<byte, byte> mesh, MaterialDescription materialDescription) : base(game)
		{
			ContentManager = manager;
			Mesh = mesh;
			MaterialDescription = materialDescription;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			_graphicsObject = new MeshGraphicsObject<byte, byte>(Game.GraphicsDevice, Mesh, BufferUsage.Static, BufferUsage.Static);

			var description = MaterialDescription;
			if (!string.IsNullOrEmpty(description.DiffuseTextureName) && !string.IsNullOrEmpty(description.NormalTextureName)
				&& !string.IsNullOrEmpty(description.SpecularColorTextureName) && !string.IsNullOrEmpty(description.ReflectionTextureName))
			{
				var renderSupport = Game.RenderSupport;
				Material = new Material(
					ContentManager.Load<Texture2D>(description.DiffuseTextureName),
					ContentManager.Load<Texture2D>(description.NormalTextureName),
					ContentManager.Load<Texture2D>(description.SpecularColorTextureName),
					ContentManager.Load<TextureCube>(description.ReflectionTextureName),
					renderSupport.BlendStatesManager.GetResource(description.BlendDescription),
					renderSupport.SamplerStatesManager.GetResource(description.SamplerDescription),
					description.Parameters);
			}
		}

		protected override void OnDeinitialize()
		{
			Material?.Dispose();
			Material = null;
			_graphicsObject?.Dispose();
			_graphicsObject = null;
			base.OnDeinitialize();
		}

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			// Kept for binding the view and lights to the effect when the mesh draws.
			_customModels = customModels;
			base.Update(time, transformModel, customModels);
		}

		public override void Draw(RenderContext renderContext)
		{
			if (_graphicsObject != null && Effect != null)
			{
				// The view and the lights first: the material's ambient colour is taken against the
				// view's.
				ModelEffectBinder.DefaultModelEffectBinder.ApplyModelsToEffect(_customModels, Effect);
				if (Effect is IEffect3D effect3D)
				{
					effect3D.SetModel(ref TransformModel.worldTransform);
					if (Material != null)
						effect3D.SetMaterial(Material);
				}
				else if (Effect is IModelView modelView)
				{
					// The view is already in the projection the ViewNode pushes.
					var view = Matrix4D.Identity;
					modelView.SetModelView(ref TransformModel.worldTransform, ref view);
				}

				var batchStateManager = renderContext.BatchStateManager;
				batchStateManager.PushStates(Material?.BlendState, Material?.SamplerState, null, null, null, Effect);
				batchStateManager.UseRenderObjectBuffer().Render(Material?.DiffuseTexture, _graphicsObject.RenderObject, 0, Mesh.IndicesCount);
				batchStateManager.PopStates();
			}
			base.Draw(renderContext);
		}
	}
}

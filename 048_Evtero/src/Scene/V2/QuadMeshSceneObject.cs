/*
 * Quad mesh node that loads its mesh frames by name through the given content manager. MeshName is
 * a script property that defaults to null. OnInitialize loads the frames into the interpolator, so
 * the name must be set before initialization. A null or empty name leaves the interpolator's mesh
 * unchanged.
 */
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Renderers;
using Evtero.Components;

namespace Evtero.Scene.V2
{
	public class QuadMeshSceneObject : QuadMeshRendererSceneObject
	{
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public readonly IContentManager ContentManager;
		public string MeshName;

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<QuadMeshSceneObject, string>("MeshName",
				(o, v) => o.MeshName = v,
				o => o.MeshName, null);
			// Chains to the generic base registration so that the inherited properties are also in
			// the map.
			return BaseMeshRendererSceneObject<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer>.RegisterProperties(map);
		}

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		public QuadMeshSceneObject(Game game, IContentManager manager) : base(game)
		{
			ContentManager = manager;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			if (!string.IsNullOrEmpty(MeshName))
			{
				MeshRenderer.MeshInterpolator.Mesh =
							ContentManager.Load<MeshFrames<ushort, VertexPosition2DTexture>>(MeshName);
			}
		}
	}
}

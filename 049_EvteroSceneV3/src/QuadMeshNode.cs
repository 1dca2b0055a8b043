/*
 * A quad-mesh renderer node that loads its mesh frames by name from a content manager during
 * initialization, on either the synchronous or the asynchronous path. MeshName is exposed through
 * the property map.
 */
using System.Threading.Tasks;

using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V3 {
  public class QuadMeshNode : QuadMeshRendererNode {
    public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

    public readonly IContentManager ContentManager;

    public string MeshName;


    public override PropertyMap GetPropertyMap() { return PropertyMap; }

    protected static PropertyMap RegisterProperties(PropertyMap map)
    {
      map.Register<QuadMeshNode, string>(
        "MeshName",
        (o, v) => o.MeshName = v,
        o => o.MeshName);

      // The base mesh-renderer properties are registered after MeshName, so the one map carries
      // both.
      return BaseMeshRendererNode<ushort, VertexPosition2DTexture,
        PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer>.RegisterProperties(map);
    }


    public QuadMeshNode(Game game, IContentManager manager)
      : base(game)
    {
      ContentManager = manager;
    }


    protected override void OnInitialize()
    {
      base.OnInitialize();

      // With no name set, the mesh is left as it is.
      if(!string.IsNullOrEmpty(MeshName))
        MeshRenderer.MeshInterpolator.Mesh =
          ContentManager.Load<MeshFrames<ushort, VertexPosition2DTexture>>(MeshName);
    }

    /// <summary>
    /// Here the mesh is awaited before base initialization runs, the reverse of the synchronous
    /// path, where the base runs first.
    /// </summary>
    protected override async Task OnInitializeAsync()
    {
      if(!string.IsNullOrEmpty(MeshName))
        MeshRenderer.MeshInterpolator.Mesh =
          await ContentManager.LoadAsync<MeshFrames<ushort, VertexPosition2DTexture>>(MeshName);

      await base.OnInitializeAsync();
    }
  }
}

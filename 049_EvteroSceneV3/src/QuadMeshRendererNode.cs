/*
 * Fixes the generic mesh renderer node to ushort indices, 2D position-texture vertices and quad
 * rendering, and draws through the context's vertex-based quad batch.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V3 {
  public class QuadMeshRendererNode :
    BaseMeshRendererNode<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer> {

    public QuadMeshRendererNode(Game game)
      : base(
        game,
        new QuadMeshInterpolatorRenderer<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer>())
    { }


    /// <summary>
    /// The cast relies on MeshRenderer still being the QuadMeshInterpolatorRenderer created in the
    /// constructor; any other renderer type would make it throw.
    /// </summary>
    public override void Draw(RenderContext renderContext)
    {
      ((QuadMeshInterpolatorRenderer<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer>)MeshRenderer).Draw(
        TransformModel.WorldTransform.Position,
        TransformModel.WorldTransform.Origin,
        TransformModel.WorldTransform.Transform,
        TransformModel.WorldColor,
        renderContext.VertexBasedQuadBatch);
    }
  }
}

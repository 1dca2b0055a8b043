/*
 * Draws one primitive value each frame through a struct renderer, passing the node's world
 * position, origin, transform and color by reference into the context's mesh batch.
 */
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V3 {
  public class PrimitiveRendererNode<TPrimitive, TRender> : AbstractNode 
    where TRender : struct, IPrimitiveRender<TPrimitive>
  {
    private TRender _render;
    public TPrimitive Primitive;

    public PrimitiveRendererNode(Game game)
      : base(game)
    {
      // The struct constraint lets the renderer be created with its default constructor and held
      // inline in the node, without a factory.
      _render = new TRender();
    }


    public override void Draw(RenderContext renderContext)
    {
      // Nothing is drawn while Primitive is null.
      if(Primitive != null)
        _render.Render(
          renderContext.MeshBatch,
          Primitive,
          ref TransformModel.WorldTransform.Position,
          ref TransformModel.WorldTransform.Origin,
          ref TransformModel.WorldTransform.Transform,
          ref TransformModel.WorldColor
        );
    }
  }
}

/*
 * Applies scissor clipping to its subtree. Each update, it chains the parent's
 * MultiRasterizerModel from customModels with its own RasterizerModel and passes the chained model
 * down. At draw time it turns the combined world scissor into a screen rectangle, using the
 * current viewport and projection, and picks a rasterizer state before the base class pushes the
 * render states.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Graphics.States;
using Evtero.Models;

namespace Evtero.Scene.V3 {
  public class RasterizerNode : RenderStatesNode {
    public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

    /// <summary>
    /// Chains this node's scissor with any inherited ones and replaces the parent's entry for
    /// descendants.
    /// </summary>
    public readonly MultiRasterizerModel MultiRasterizerModel;

    public readonly RasterizerModel RasterizerModel;

    public override PropertyMap GetPropertyMap() { return PropertyMap; }

    protected static PropertyMap RegisterProperties(PropertyMap map)
    {
      map.Register<RasterizerNode, bool>(
        "ScissorEnable",
        (o, v) => o.RasterizerModel.ScissorEnable = v,
        o => o.RasterizerModel.ScissorEnable);

      map.Register<RasterizerNode, Rectangle>(
        "Scissor",
        (o, v) => o.RasterizerModel.Scissor = v,
        o => o.RasterizerModel.Scissor);

      return AbstractNode.RegisterProperties(map);
    }


    public RasterizerNode(Game game, int capacity = 0)
      : base(game, capacity)
    {
      RasterizerModel = new RasterizerModel();
      MultiRasterizerModel = new MultiRasterizerModel(RasterizerModel);

      // Starts from a state with scissor and viewport disabled; Draw reassigns the state each
      // frame.
      RenderStates.RasterizerContext =
        new RasterizerContext(RenderSupport.RasterizerStatesManager.ScissorDisableViewPortDisable);
    }


    protected override void OnActiveChanged()
    {
      RasterizerModel.Dirty = true;
      base.OnActiveChanged();
    }


    public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
    {
      // Copying into the node's own array means that replacing the MultiRasterizerModel slot does
      // not change the array the caller passes to siblings.
      _customModels.CopyFrom(customModels);

      // A null slot means no ancestor clips, so this node's model stands alone.
      var parentMultiModel = (MultiRasterizerModel)_customModels[MultiRasterizerModel.IntType];
      if(parentMultiModel != null)
        MultiRasterizerModel.AppendFrom(parentMultiModel);
      _customModels[MultiRasterizerModel.IntType] = MultiRasterizerModel;

      base.Update(time, transformModel, _customModels);
      // Both Update and CalculateModels recompute the rasterizer model from TransformModel after
      // the base call has run.
      RasterizerModel.Calculate(TransformModel);
    }

    public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
    {
      base.CalculateModels(transformModel, customModels);
      RasterizerModel.Calculate(TransformModel);
    }

    public override void Draw(RenderContext renderContext)
    {
      // Combines the chained scissors into WorldScissor and WorldEnable before they are read
      // below.
      MultiRasterizerModel.Calculate();

      var states = renderContext.BatchStateManager.PeekStates();
      var rasterizer = states.RasterizerContext ?? RenderSupport.DefaultRasterizerContext;
      ref readonly var rasterizerDescription = ref rasterizer.State.Description;

      // When the enclosing rasterizer has no viewport, the viewport covers the whole current
      // render target; for example, a 1920x1080 target gives 0, 0, 1920, 1080.
      if(!rasterizerDescription.ViewPortEnable)
      {
        var renderTarget = renderContext.DeviceContext.CurrentTargetView;
        RenderStates.RasterizerContext.ViewPort.Left = 0;
        RenderStates.RasterizerContext.ViewPort.Top = 0;
        RenderStates.RasterizerContext.ViewPort.Width = renderTarget.Width;
        RenderStates.RasterizerContext.ViewPort.Height = renderTarget.Height;
      }
      else
      {
        RenderStates.RasterizerContext.ViewPort = rasterizer.ViewPort;
      }

      // Falls back to the default projection when no ancestor pushed one.
      ref var planes = ref (states.ProjectionState ?? RenderSupport.DefaultProjectionState).Description.Planes;
      // Maps the world-space scissor through the projection planes and the viewport into the
      // screen scissor stored on this node's context.
      ViewPort.ScreenRectangle(ref MultiRasterizerModel.WorldScissor, ref planes,
        ref RenderStates.RasterizerContext.ViewPort, ref RenderStates.RasterizerContext.Scissor);

      // The state is chosen by whether scissoring is on and by the enclosing rasterizer's viewport
      // setting.
      RenderStates.RasterizerContext.State = RenderSupport.RasterizerStatesManager.GetState(
        MultiRasterizerModel.WorldEnable, rasterizerDescription.ViewPortEnable);

      // The base Draw pushes RenderStates, including this RasterizerContext, so the viewport,
      // scissor and state must be set first.
      base.Draw(renderContext);
    }
  }
}

/*
 * Pushes its own render states while its children draw and pops them afterward. Each update, it
 * copies the incoming custom models into its own array, replaces the projection slot when it has a
 * projection state and passes that array down. At draw time the same models are bound to its
 * effect before the push, and all of this is skipped when no state flags are set.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Graphics.States;
using Evtero.Models;
using Evtero.Scene.Components;

namespace Evtero.Scene.V3 {
  public class RenderStatesNode : ContainerNode, IRenderStatesComponentHolder {
    public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());
    /// <summary>
    /// Reused on every update rather than allocated each frame.
    /// </summary>
    protected readonly ProjectionModel _projectionModel;
    protected readonly AbstractModel[] _customModels;
    public readonly RenderStatesComponent RenderStates;


    public override ComponentMap GetComponentMap() { return ComponentMap; }

    protected static ComponentMap RegisterComponents(ComponentMap map)
    {
      map.Register<RenderStatesNode, RenderStatesComponent>(
        node => node.RenderStates);
      return AbstractNode.RegisterComponents(map);
    }

    public RenderStatesNode(Game game, int capacity = 0)
      : base(game, capacity)
    {
      RenderStates = new RenderStatesComponent();
      _projectionModel = new ProjectionModel();
      _customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
    }


    public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
    {
      // The reference check skips the copy when this node's own array is passed back in.
      if(_customModels != customModels)
        _customModels.CopyFrom(customModels);

      ApplyProjectionModel(RenderStates.ProjectionState);
      base.Update(time, transformModel, _customModels);
    }


    protected void ApplyProjectionModel(ProjectionState projectionState)
    {
      if(projectionState != null)
      {
        _projectionModel.Description = projectionState.Description;
        _customModels[ProjectionModel.IntType] = _projectionModel;
      }
    }


    public override void Draw(RenderContext renderContext)
    {
      if(RenderStates.StatesFlags != 0)
      {
        // Binding happens before the push, so the effect carries the models, including this node's
        // projection, while the children draw.
        ModelEffectBinder.DefaultModelEffectBinder.ApplyModelsToEffect(_customModels, RenderStates.Effect);

        renderContext.BatchStateManager.PushStates(
          RenderStates.BlendState,
          RenderStates.SamplerState,
          RenderStates.RasterizerContext,
          RenderStates.DepthStencilState,
          RenderStates.ProjectionState,
          RenderStates.Effect
        );

        base.Draw(renderContext);

        // Popping after the children have drawn lets siblings and the parent see the previous
        // states again.
        renderContext.BatchStateManager.PopStates();
      }
      else base.Draw(renderContext);
    }

    public RenderStatesComponent RenderStatesComponent { get { return RenderStates; } }

  }
}

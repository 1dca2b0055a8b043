/*
 * A container that pushes its blend, sampler, rasterizer, depth-stencil, projection and effect
 * states around drawing its children and publishes its projection as a custom model. It also owns
 * an optional state machine, an actions collection and a lazily created manual frame pulse. The
 * pulse is shared with the state machine, added to the game's pulser pass after each update and
 * removed when the node leaves the update-render loop. Components are looked up through the static
 * component map.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Graphics.States;
using Evtero.Models;
using Evtero.Scene.Components;

namespace Evtero.Scene.V3 {
  public class RenderStatesControlNode : ContainerNode
    , IControlComponentHolder
    , IBaseComponentHolder
    , IRenderStatesComponentHolder
  {
    /// <summary>
    /// Node-owned copy of the incoming models; the projection slot is overwritten here, so the
    /// change stays within this subtree.
    /// </summary>
    protected readonly AbstractModel[] _customModels;
    public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

    protected readonly ProjectionModel _projectionModel;
    public readonly RenderStatesComponent RenderStates;
    public readonly ActionsCollection Actions;
    /// <summary>
    /// Created on first access to FramePulse; it stays null, and is never added to the pulser pass,
    /// until something asks for it.
    /// </summary>
    private ManualFramePulse _framePulse;
    private BaseState _stateMachine;


    public override ComponentMap GetComponentMap() { return ComponentMap; }

    protected static ComponentMap RegisterComponents(ComponentMap map)
    {
      map.Register<RenderStatesControlNode, RenderStatesComponent>(
        node => node.RenderStates);
      map.Register<RenderStatesControlNode, BaseState>(
        node => node._stateMachine);
      // Registering the property rather than the field means that a component lookup creates the
      // pulse.
      map.Register<RenderStatesControlNode, IFramePulse>(
        node => node.FramePulse);
      map.Register<RenderStatesControlNode, ActionsCollection>(
        node => node.Actions);

      return AbstractNode.RegisterComponents(map);
    }


    public RenderStatesControlNode(Game game, int capacity = 0)
      : base(game, capacity)
    {
      Actions = new ActionsCollection();
      RenderStates = new RenderStatesComponent();
      _projectionModel = new ProjectionModel();
      _customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
    }


    public IFramePulse FramePulse { get { return _framePulse ?? (_framePulse = new ManualFramePulse()); } }


    public override void SetInUpdateRenderLoop(bool inLoop)
    {
      base.SetInUpdateRenderLoop(inLoop);
      if(!inLoop) Game.PulserPass.Remove(_framePulse);
    }


    public override void SendToStateMachine(Event e)
    {
      _stateMachine?.SendEvent(e);
    }

    public override void PostToStateMachine(Event e)
    {
      // Delivery is marshalled asynchronously onto the game's context; the null check runs at
      // delivery time, so it sees the state machine as it is then.
      ContextMarshaller.MarshalAsync(Game, ev => { _stateMachine?.SendEvent(ev); }, e);
    }


    protected override void OnInitialize()
    {
      base.OnInitialize();
      // On the synchronous path the state machine starts after base initialization; on the
      // asynchronous path it starts before.
      StateMachine?.Start();
    }

    protected override Task OnInitializeAsync()
    {
      StateMachine?.Start();

      return base.OnInitializeAsync();
    }


    public override void RestartStateMachine()
    {
      StateMachine?.Restart();
      base.RestartStateMachine();
    }


    public BaseState StateMachine
    {
      get { return _stateMachine; }
      set
      {
        _stateMachine = value;
        // An assigned state machine is given this node's frame pulse, which creates the pulse if
        // needed.
        if(_stateMachine != null)
          _stateMachine.FramePulse = FramePulse;
      }
    }


    public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
    {
      // The reference check skips the copy when the caller passes this node's own array back.
      if(_customModels != customModels)
        _customModels.CopyFrom(customModels);

      // Runs before base.Update, so the children see this node's projection in customModels.
      ApplyProjectionModel(RenderStates.ProjectionState);

      base.Update(time, transformModel, _customModels);
      // Add is called after every update while the pulse exists.
      if(_framePulse != null)
        Game.PulserPass.Add(_framePulse);
    }


    protected void ApplyProjectionModel(ProjectionState projectionState)
    {
      if(projectionState != null)
      {
        _projectionModel.Description = projectionState.Description;
        // With no projection state, the slot keeps whatever the parent supplied.
        _customModels[ProjectionModel.IntType] = _projectionModel;
      }
    }


    public override void Draw(RenderContext renderContext)
    {
      // Zero flags means no states are set, so the children draw with no push or pop.
      if(RenderStates.StatesFlags != 0)
      {
        // The models, including this node's projection, are bound to the effect before the push,
        // so the effect matches the pushed projection.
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

        // The pop pairs with the push once the children have drawn, which restores the parent's
        // states.
        renderContext.BatchStateManager.PopStates();
      }
      else base.Draw(renderContext);
    }

    public RenderStatesComponent RenderStatesComponent { get { return RenderStates; } }
    public ActionsCollection ActionsCollection { get { return Actions; } }
  }
}

/*
 * Sets up a flying reference-object animation on the slot scene and passes start and stop requests
 * to the injected activator. Initialize switches the "exp_fly" object's blend state to
 * non-premultiplied alpha and creates a movable renderer for the scene version. It attaches that
 * renderer under "exp_fly_holder" and to the environment's tickable, then hands the object, the
 * renderer and the holder position to the activator. StartAnimation and StopAnimation rely on the
 * activator having received these pieces in Initialize, and Deinitialize releases the activator
 * before the base teardown.
 */
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using System.Linq;
namespace ZALVETIA.Machines.Slot.Slot.Slot135.ReferenceAnimathion
{
    internal class ReferenceFliyngAnimationComponent : SlotComponent
    {
        public ReferenceFliyngAnimationComponent(IReferenceObjectActivator activator)
        {
            this._activator = activator;
        }

        public override void Initialize()
        {
            base.Initialize();
            this._tickable = base.MachineEnvironment.Tickable;
            this._slotScene = base.MachineEnvironment.SlotScene;
            GameComponent gameComponent = this._slotScene.FindById("exp_fly");
            // When the found object is not itself a render-states node, the blend state is set on
            // its first child instead; First throws if that object has no children.
            if (gameComponent is RenderStatesNode)
            {
                gameComponent.GetRenderStates().BlendState = gameComponent.Game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            }
            else
            {
                gameComponent.GetChildren().First<GameComponent>().GetRenderStates().BlendState = gameComponent.Game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            }
            IMovableReferenceRenderer movableReferenceRenderer = MovableReferenceFactory.CreateMovableReferenceObject(base.MachineEnvironment.Game, base.MachineEnvironment.SlotParams.SceneVersion);
            GameComponent gameComponent2 = this._slotScene.BfSearch("exp_fly_holder");
            // The holder position is read before the renderer is added as its child, and it is the
            // base position the activator receives.
            Vector2D vector2D = gameComponent2.GetTransformModel().Position;
            gameComponent2.AddChild(movableReferenceRenderer.RendererObject);
            this._tickable.AddChild(movableReferenceRenderer.RendererObject);
            this._activator.Initialize(gameComponent, movableReferenceRenderer, vector2D, base.MachineEnvironment.SlotParams.SceneVersion);
        }

        public virtual void StartAnimation(Vector2D startPos, Vector2D endPos, int duration)
        {
            this._activator.Start(startPos, endPos, duration);
        }

        public virtual void StopAnimation(Vector2D startPos)
        {
            this._activator.Stop(startPos);
        }

        public override void Deinitialize()
        {
            this._activator.Deinitialize();
            base.Deinitialize();
        }

        private readonly IReferenceObjectActivator _activator;

        private TickableObject _tickable;

        private GameComponent _slotScene;

        private const string FlyingAnimationObjectId = "exp_fly";

        private const string FlyingAnimationContainerId = "exp_fly_holder";
    }
}

/*
 * Builds the reference renderer and the model object for a scene version, and for V2 draws
 * reference objects that glide from a start to an end position. Callers add entries to
 * RenderedObjects. On an entry's first draw a linear move is built and begun. Each draw then
 * advances it by the frame's elapsed milliseconds and draws the object at the new position.
 */
using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero;
using ZALVETIA.Machines.Minigame.MiniGame122;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects
{
    public static class MovableReferenceFactory
    {
        public static IMovableReferenceRenderer CreateMovableReferenceObject(Game game, SceneVersion version = SceneVersion.V2)
        {
            // V2, the default, gets the scene-object classes; any other version gets the node
            // classes.
            return version == SceneVersion.V2 ? (IMovableReferenceRenderer)new MovableReferenceRenderObject(game) : new MovableReferenceRenderNode(game);
        }

        public static GameComponent CreateReferenceModelObject(Game game, SceneVersion version = SceneVersion.V2)
        {
            return version == SceneVersion.V2 ? (GameComponent)new ReferenceModelSceneObject(game) : new ReferenceModelNode(game, 0);
        }
    }

    internal class MovableReferenceRenderObject : SceneObject, IMovableReferenceRenderer
    {
        public List<ReferenceSceneObject> RenderedObjects { get; private set; }

        public GameComponent RendererObject { get { return this; } }

        public MovableReferenceRenderObject(Game game)
            : base(game)
        {
            RenderedObjects = new List<ReferenceSceneObject>();
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            if (RenderedObjects.Count == 0)
                return;

            bool interruptBatch = false;
            
            foreach (var refObj in RenderedObjects)
            {
                // Entries whose SceneObject is not a SceneObject are skipped without being drawn.
                if (refObj.SceneObject is SceneObject sceneObj)
                {
                    // A null MoveAction marks an entry not yet started, so clearing it restarts
                    // the move from StartPosition on the next draw.
                    if (refObj.MoveAction == null)
                    {
                        BuildMoveAction(refObj);
                        refObj.MoveAction.Begin();
                        sceneObj.TransformModel.Position = refObj.StartPosition;
                    }
                    
                    refObj.MoveAction.Step((float)Game.GameTime.ElapsedTime.TotalMilliseconds);
                    sceneObj.TransformModel.Position = refObj.MoveAction.Value;
                    // Updated with zero elapsed time, with this renderer's transform and colour
                    // correction passed as the parent models, before it is drawn.
                    sceneObj.Update(GameTime.Zero, this.TransformModel, ColorCorrectionModel, new AbstractModel[0]);
                    sceneObj.Draw(renderContext);
                    interruptBatch |= sceneObj.IsInterruptBatch;
                }
            }
        }

        private void BuildMoveAction(ReferenceSceneObject referenceSceneObject)
        {
            // Duration is truncated to whole milliseconds, so 250.9 becomes 250; positions are
            // interpolated linearly from start to end.
            referenceSceneObject.MoveAction = new MovePositionAction(referenceSceneObject.StartPosition, referenceSceneObject.EndPosition)
            {
                DurationInMilliseconds = (int)referenceSceneObject.Duration
            }.WithInterpolateFunction(Vector2D.LinearInterpolation) as MovePositionAction;
        }
    }
}

using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Minigame.MiniGame122;

namespace ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects
{
    /// <summary>
    /// The node form of the movable reference renderer (V3 scenes): draws each listed node while moving it
    /// from its start to its end position over its duration.
    /// </summary>
    internal class MovableReferenceRenderNode : ControlNode, IMovableReferenceRenderer
    {
        public List<ReferenceSceneObject> RenderedObjects { get; } = new List<ReferenceSceneObject>();

        public GameComponent RendererObject => this;

        public MovableReferenceRenderNode(Game game) : base(game, 0)
        {
        }

        public override void Draw(RenderContext renderContext)
        {
            foreach (var refObj in RenderedObjects)
            {
                // Only nodes are drawn here; the move action is built on the first draw, from the start position.
                if (!(refObj.SceneObject is AbstractNode node))
                    continue;
                if (refObj.MoveAction == null)
                {
                    refObj.MoveAction = (MovePositionAction)new MovePositionAction(refObj.StartPosition, refObj.EndPosition)
                    {
                        DurationInMilliseconds = (int)refObj.Duration
                    }.WithInterpolateFunction(Vector2D.LinearInterpolation);
                    refObj.MoveAction.Begin();
                    node.TransformModel.Position = refObj.StartPosition;
                }

                refObj.MoveAction.Step((float)Game.GameTime.ElapsedTime.TotalMilliseconds);
                node.TransformModel.Position = refObj.MoveAction.Value;
                node.Update(Game.GameTime, TransformModel);
                node.Draw(renderContext);
            }
        }
    }
}

/*
 * Moves a list of reference nodes in straight lines while drawing them, each from its start to its
 * end position over its own duration. Each node's MovePositionAction is built on the first Draw
 * that sees it and is stepped by the frame's elapsed time on every Draw after that.
 */
using System.Collections.Generic;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Minigame;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Graphics;
using Evtero.Scene.V3;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Vector2D = Evtero.Vector2D;
using Evtero.Scene.V3.Widgets;
using Evtero.Ext;
using ZALVETIA.Machines.Minigame.ReferenceMiniGame;

namespace ZALVETIA.Machines.Minigame.MiniGame122
{
    /// <summary>
    /// Interpolates a Vector2D from StartValue to EndValue. The caller sets the duration and the
    /// interpolation function.
    /// </summary>
    public class MovePositionAction : InterpolateIntervalAction<Vector2D>
    {
        public MovePositionAction(Vector2D start, Vector2D dest)
        {
            StartValue = start;
            EndValue = dest;
        }

        /// <summary>
        /// Passes 0 as the last update time to the base interpolation and ignores the value it was
        /// given.
        /// </summary>
        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            return base.Update(elapsedtime, 0);
        }
    }

    internal class MiniGame122ReferenceRenderObject : ControlNode
    {
        /// <summary>
        /// These are drawn by this control instead of through the normal child list. Entries with a
        /// null Node are skipped.
        /// </summary>
        public List<ReferenceNode> RenderedObjects { get; private set; }

        public MiniGame122ReferenceRenderObject(Game game): base(game, 0)
        {
            RenderedObjects = new List<ReferenceNode>();
        }

        public override void Draw(RenderContext renderContext)
        {
            if (RenderedObjects.Count == 0)
            {
                return;
            }
            var isInterruptBatch = false;
            foreach (var referenceSceneObject in RenderedObjects)
            {
                var node = referenceSceneObject.Node;
                if (node == null) continue;
                // The first Draw for a node builds and starts its action and puts the node at its
                // start position.
                if (referenceSceneObject.MoveAction == null)
                {
                    this.BuildMoveAction(referenceSceneObject);
                    referenceSceneObject.MoveAction.Begin();
                    node.TransformModel.Position = referenceSceneObject.StartPosition;
                }
                // Advances the motion by this frame's elapsed milliseconds, so the speed follows
                // game time and not the frame count.
                referenceSceneObject.MoveAction.Step((float)Game.GameTime.ElapsedTime.TotalMilliseconds);
                node.TransformModel.Position = referenceSceneObject.MoveAction.Value;
                // Updates the node with this control's transform, so the moving node follows
                // wherever this control is placed.
                node.Update(Game.GameTime, TransformModel);
                node.Draw(renderContext);
                isInterruptBatch |= node.IsInterruptBatch;
            }
        }

        private void BuildMoveAction(ReferenceNode referenceSceneObject)
        {
            // The Duration value is cut to whole milliseconds, and the path is linear.
            referenceSceneObject.MoveAction = new MovePositionAction(referenceSceneObject.StartPosition, referenceSceneObject.EndPosition)
            {
                DurationInMilliseconds = (int)(referenceSceneObject.Duration)
            }.WithInterpolateFunction(Vector2D.LinearInterpolation);
        }
    }
}

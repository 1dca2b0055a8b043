using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    /// <summary>
    /// The node form (V3 scenes) of ReferenceAnticipatorsRenderObject: draws each listed anticipator, a shared node, at
    /// its own position inside this node's transform.
    /// </summary>
    internal class ReferenceAnticipatorsRenderNode : ControlNode, IReferenceAnticipatorsRender
    {
        public List<ReferenceAnticipator> Anticipators { get; } = new List<ReferenceAnticipator>();

        public GameComponent GameComponent => this;

        public ReferenceAnticipatorsRenderNode(Game game) : base(game, 0)
        {
        }

        public override void Draw(RenderContext renderContext)
        {
            foreach (var anticipator in Anticipators)
            {
                if (!(anticipator.Anticipator is AbstractNode node))
                    continue;
                node.TransformModel.Position = anticipator.Position;
                node.Update(Game.GameTime, TransformModel);
                node.Draw(renderContext);
            }
        }
    }
}

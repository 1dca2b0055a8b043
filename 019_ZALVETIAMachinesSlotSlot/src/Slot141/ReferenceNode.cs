using System.Collections.Generic;
using Evtero;
using Evtero.Graphics;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot141
{
    /// <summary>
    /// The newer scene form's (V3) reference node: it draws one shared node once at each of its Positions, as the older
    /// form's reference scene object (Slot94's ReferenceSceneObject) draws its scene object.
    /// </summary>
    public class ReferenceNode : ControlNode
    {
        private readonly AbstractNode _drawObject;
        public readonly List<AbstractNode> Positions = new List<AbstractNode>();

        public ReferenceNode(Game game, AbstractNode drawObject) : base(game)
        {
            _drawObject = drawObject;
        }

        public override void Draw(RenderContext renderContext)
        {
            for (int i = 0; i < Positions.Count; i++)
            {
                if (_drawObject == null)
                    continue;
                // Positions are moved into this node's parent space, since the shared node is updated with this
                // node's transform.
                _drawObject.TransformModel.Position = Positions[i].TransformModel.Position - Parent.TransformModel.Position;
                _drawObject.Update(Game.GameTime, TransformModel, EmptyModelCollection);
                _drawObject.Draw(renderContext);
            }
        }
    }
}

/*
 * Holds one placeholder scene node that feature code attaches child nodes to and detaches them
 * from. Initialise must be called with the placeholder before AddChild or RemoveChild, because
 * both work through that node.
 */
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    class DragonChaseFeatureHolder
    {
        private AbstractNode _placeholder;
        
        private readonly GameComponent _gameScene;

        public DragonChaseFeatureHolder(GameComponent gameScene)
        {
            _gameScene = gameScene;
        }

        public void Initialise(AbstractNode placeholder)
        {
            _placeholder = placeholder;
        }
        
        public void AddChild(AbstractNode child, int? drawOrder = null)
        {
            // A null draw order keeps whatever draw order the child already has.
            if(drawOrder.HasValue) child.DrawOrder = drawOrder.Value;
            _placeholder.AddChild(child);
        }

        public void RemoveChild(AbstractNode child, ComponentRemoveMode mode = ComponentRemoveMode.Remove)
        {
            _placeholder.RemoveChild(child , mode );
        }
    }
}

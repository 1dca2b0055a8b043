using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Components.DrawOrder
{
    /// <summary>
    /// Gives a node the front draw order it is made with and restores the draw order it had before.
    /// </summary>
    public class DrawOrderController : IDrawOrderController
    {
        private readonly GameComponent _node;
        private readonly int _frontDrawOrder;
        private int _backDrawOrder;
        private bool _isInFront;

        public DrawOrderController(GameComponent node, int frontDrawOrder)
        {
            _node = node;
            _frontDrawOrder = frontDrawOrder;
        }

        public void BringToFront()
        {
            if (!_isInFront)
            {
                _backDrawOrder = _node.DrawOrder;
                _isInFront = true;
            }
            _node.DrawOrder = _frontDrawOrder;
        }

        public void ReturnToBack()
        {
            if (!_isInFront)
            {
                return;
            }
            _node.DrawOrder = _backDrawOrder;
            _isInFront = false;
        }
    }
}

using Evtero.Scene.V3;
using ZALVETIA.Machines.Shared.Slot.FastSpin.UI;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers
{
    /// <summary>The fast spin button's highlight (its node of the given id) shown while fast spins are on.</summary>
    public class FastSpinHighlightController
    {
        private readonly string _highlightId;

        public FastSpinHighlightController(string highlightId)
        {
            _highlightId = highlightId;
        }

        public void Highlight(FastSpinButtonScene scene, bool isFastSpin)
        {
            var highlight = scene?.SceneObject.FindById<AbstractNode>(_highlightId);
            if (highlight != null)
            {
                highlight.Visible = isFastSpin;
            }
        }
    }
}

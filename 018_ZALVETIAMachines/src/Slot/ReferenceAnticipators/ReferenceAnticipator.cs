using Evtero;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    /// <summary>One anticipation effect (none yet when null) and where it is drawn.</summary>
    class ReferenceAnticipator
    {
        public GameComponent Anticipator { get; set; }

        public Vector2D Position { get; set; }
    }
}

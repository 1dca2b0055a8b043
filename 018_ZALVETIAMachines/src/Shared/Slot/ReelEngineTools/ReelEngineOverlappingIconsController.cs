using System.Collections.Generic;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.ReelEngineTools
{
    /// <summary>
    /// The icons shown over the reels' cells (a machine's sticky icons and marks): each kept once as it is shown, and all
    /// put back to their default state and forgotten together.
    /// </summary>
    public class ReelEngineOverlappingIconsController
    {
        private readonly List<ControlNode> _icons = new List<ControlNode>();

        public void Add(ControlNode icon)
        {
            if (!_icons.Contains(icon))
                _icons.Add(icon);
        }

        public void Clear()
        {
            _icons.ForEach(icon => icon.PostStateMachineEvent("default"));
            _icons.Clear();
        }
    }
}

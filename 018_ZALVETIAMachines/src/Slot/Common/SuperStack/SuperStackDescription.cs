using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Slot.Actions.NoWinLines;

namespace ZALVETIA.Machines.Slot.Common.SuperStack
{
    /// <summary>
    /// A block of one icon found on the reels (a super stack): where it stands (reel, row) and its size in
    /// cells, its icons and the icons of the same kind beside it. A description without icons is no stack.
    /// </summary>
    public class SuperStackDescription
    {
        public int IconId { get; set; }

        public Point Position { get; set; }

        public Size Size { get; set; }

        public List<IconInfo> StackIcons { get; } = new List<IconInfo>();

        public List<IconInfo> AdditionalIcons { get; } = new List<IconInfo>();

        public bool IsValid => StackIcons.Count > 0;
    }
}

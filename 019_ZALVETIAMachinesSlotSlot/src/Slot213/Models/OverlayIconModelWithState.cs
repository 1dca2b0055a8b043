using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    /// <summary>
    /// An overlay icon over a cell of the reels (a rock): its cell, counted line by line, its node and the state (the icon id)
    /// it shows.
    /// </summary>
    internal class OverlayIconModelWithState
    {
        public OverlayIconModelWithState(int position, GameComponent icon, int state)
        {
            Position = position;
            Icon = icon;
            State = state;
        }

        public int Position { get; }

        public GameComponent Icon { get; }

        public int State { get; set; }
    }
}

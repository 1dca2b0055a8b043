using System;
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins
{
    /// <summary>
    /// A coin on the field (X the reel, Y the row) as its duplication spreads it: how many steps it stands from
    /// the coin it started at, and the cells it spreads to. Its neighbours are the cells one step along its reel or
    /// row (an invented reading: its duplication controller names no other).
    /// </summary>
    public class Slot450CoinModel
    {
        public Slot450CoinModel(Point position, int priority)
        {
            Position = position;
            Priority = priority;
        }

        public Point Position { get; }

        public int Priority { get; }

        public List<Point> Neighbours { get; set; } = new List<Point>();

        public bool IsNeighbour(Point position)
        {
            return Math.Abs(position.X - Position.X) + Math.Abs(position.Y - Position.Y) == 1;
        }

        public void AddNeighbour(Point position)
        {
            Neighbours.Add(position);
        }
    }
}

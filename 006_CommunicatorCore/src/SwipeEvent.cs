/*
 * Payloads for swipe commands. An abstract base holds direction, acceleration, interval and indent
 * for a single-path swipe and a from/to swipe. A separate reel swipe repeats those members itself
 * and adds a reel index. Constructors preset the same acceleration and interval 20, with Right as
 * the direction except for the reel swipe's Up.
 */
using System;

namespace Communicator.Core
{
    public abstract class SwipeEvent
    {
        public Direction Direction { get; set; }
        public double Acceleration { get; set; }
        public int Interval { get; set; }
        public int Indent { get; set; }
    }

    public class SwipeEventCommand : SwipeEvent
    {
        public NodePath Path { get; set; }

        public SwipeEventCommand()
        {
            Direction = Direction.Right;
            
            Acceleration = 0.00489967738039784;
            Indent = 5;
            Interval = 20;
        }
    }

    public class SwipeToEventCommand : SwipeEvent
    {
        public NodePath From { get; set; }
        public NodePath To { get; set; }

        public SwipeToEventCommand()
        {
            Direction = Direction.Right;

            Acceleration = 0.00489967738039784;
            // Unlike the other swipe commands, the from/to swipe defaults Indent to 0 instead of
            // 5.
            Indent = 0;
            Interval = 20;
        }
    }

    /// <summary>
    /// This class does not derive from SwipeEvent, so code that accepts SwipeEvent does not accept
    /// it.
    /// </summary>
    public class SwipeReelEventCommand
    {
        public NodePath Path { get; set; }
        /// <summary>
        /// ReelIndex is not preset, so it is 0 unless the sender sets it.
        /// </summary>
        public Int32 ReelIndex { get; set; }
        public Direction Direction { get; set; }
        public Double Acceleration { get; set; }
        public Int32 Interval { get; set; }
        public Int32 Indent { get; set; }

        public SwipeReelEventCommand()
        {
            Direction = Direction.Up;
            
            Acceleration = 0.00489967738039784;
            Indent = 5;
            Interval = 20;
        }
    }
}

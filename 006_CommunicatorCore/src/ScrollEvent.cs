/*
 * Payloads for scroll commands that share direction, duration, interval and indent through an
 * abstract base. The subclasses differ only in target: one node path, two positions, or a pair of
 * from and to node paths. Every constructor presets Down, 700, 5 and 50, so callers override only
 * what differs.
 */
namespace Communicator.Core
{
    public abstract class ScrollEvent
    {
        /// <summary>
        /// The base leaves these at type defaults, and only the subclass constructors preset them.
        /// </summary>
        public Direction Direction { get; set; }
        public int Duration { get; set; }
        public int Interval { get; set; }
        public int Indent { get; set; }
    }

    public class ScrollEventCommand : ScrollEvent
    {
        public NodePath Path { get; set; }

        public ScrollEventCommand()
        {
            Direction = Direction.Down;
            
            Duration = 700;
            Indent = 5;
            Interval = 50;
        }
    }

    public class ScrollPositionsCommand : ScrollEvent
    {
        /// <summary>
        /// Targets positions rather than node paths, unlike the other two scroll commands.
        /// </summary>
        public Vector2DSubstitute From { get; set; }
        public Vector2DSubstitute To { get; set; }

        public ScrollPositionsCommand()
        {
            Direction = Direction.Down;
            Duration = 700;
            Indent = 5;
            Interval = 50;
        }
    }

    public class ScrollToEventCommand : ScrollEvent
    {
        public NodePath From { get; set; }
        public NodePath To { get; set; }

        public ScrollToEventCommand()
        {
            Direction = Direction.Down;
            
            Duration = 700;
            Indent = 5;
            Interval = 50;
        }
    }
}

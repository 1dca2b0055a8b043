/*
 * Integer connection states, stored as ints so Interlocked can compare and swap them atomically.
 */
namespace Nucleus
{
    partial class Connection<TMessage>
    {
        static class State
        {
            public const int Initial = 0;
            public const int Connecting = 1;
            public const int Connected = 2;
            public const int Disconnected = 3;
        }
    }
}

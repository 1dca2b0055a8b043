/*
 * Four directions with fixed values 0 to 3, starting with Down.
 */
namespace Communicator.Core
{
    public enum Direction
    {
        Down = 0,
        Up = 1,
        Left = 2,
        Right = 3,
    }
}

/*
 * Command payload carrying a single RectangleSubstitute in its Rectangle property.
 */
namespace Communicator.Core.Commands
{
    public class ChangeCoordinateSystemCommand
    {
        public RectangleSubstitute Rectangle { get; set; }
    }
}

/*
 * Holds a single NodePath that identifies the target node.
 */
namespace Communicator.Core.Commands.MTap
{
    public class GetTouchPositionCommand
    {
        public NodePath Path { get; set; }
    }
}

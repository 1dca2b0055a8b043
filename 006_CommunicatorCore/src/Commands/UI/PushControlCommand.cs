/*
 * Sealed command holding two node selectors and a CheckPushed flag. The constructor sets
 * CheckPushed to true, so a new instance has it on unless a caller clears it.
 */
namespace Communicator.Core.Commands.UI
{
    public sealed class PushControlCommand
    {
        public bool CheckPushed { get; set; }
        public NodeSelector ControlSelector { get; set; }
        public NodeSelector CheckPushedControlSelector { get; set; }

        public PushControlCommand()
        {
            CheckPushed = true;
        }
    }
}

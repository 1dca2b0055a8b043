/*
 * Carries a node path, a CheckTouched flag and a Duration that the constructor presets to 500.
 */
namespace Communicator.Core.Commands
{
    public class TapEventCommand
    {
        public NodePath Path { get; set; }

        public int Duration { get; set; }
        public bool CheckTouched { get; set; }
        public TapEventCommand()
        {
            Duration = 500;
        }
    }
}

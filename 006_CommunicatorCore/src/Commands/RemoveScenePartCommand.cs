/*
 * Pairs a node selector with a WithSelf flag that is false by default.
 */
namespace Communicator.Core.Commands
{
    public class RemoveScenePartCommand
    {
        public NodeSelector Selector { get; set; }


        public bool WithSelf { get; set; }
    }
}

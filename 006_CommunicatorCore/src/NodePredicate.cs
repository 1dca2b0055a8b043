/*
 * Abstract base for node predicates; only subclasses can be constructed.
 */
namespace Communicator.Core
{
    public abstract class NodePredicate
    {
        protected NodePredicate()
        {
        }
    }
}

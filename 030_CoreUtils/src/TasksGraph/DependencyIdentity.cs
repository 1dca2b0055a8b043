/*
 * A value that pairs a string identity with an optional callback that maps a Task to a
 * Task<object>. The one-argument constructor leaves the callback null, and both members can be set
 * only in the constructors.
 */
using System;
using System.Threading.Tasks;

namespace Core.Utils.TasksGraph
{
    public struct DependencyIdentity
    {
        public DependencyIdentity(string identity) : this(identity, handleResult: null){ }
        
        public DependencyIdentity(string identity, Func<Task, Task<object>>? handleResult)
        {
            Identity = identity;
            HandleResult = handleResult;
        }

        public string Identity { get; private set; }
        public Func<Task, Task<object>>? HandleResult { get; private set; }
    }
}

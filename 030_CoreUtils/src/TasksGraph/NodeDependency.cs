/*
 * A value that pairs a TaskNode with an optional result callback of the same shape; a default
 * instance has both members null.
 */
using System;
using System.Threading.Tasks;

namespace Core.Utils.TasksGraph
{
    public struct NodeDependency
    {
        public NodeDependency(TaskNode node, Func<Task, Task<object>>? handleResult)
        {
            Node = node;
            HandleResult = handleResult;
        }

        public TaskNode Node { get; private set; }
        public Func<Task, Task<object>>? HandleResult { get; private set; }
    }
}

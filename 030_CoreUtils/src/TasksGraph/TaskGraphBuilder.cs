using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Core.Utils.TasksGraph
{
    /// <summary>
    /// Collects the nodes that its builders define, joins each to its parents by identity and runs
    /// them all; a node starts when its parents have finished.
    /// </summary>
    public class TaskGraphBuilder
    {
        private static readonly Logger DefaultLog = LogManager.Default.GetLogger(nameof(TaskGraphBuilder));
        private readonly List<TaskNode> _nodes = new List<TaskNode>();

        public TaskNodeBuilder Node(string name)
        {
            return new TaskNodeBuilder(new TaskNodeData(this, name));
        }

        public void Add(TaskNode node)
        {
            _nodes.Add(node);
        }

        /// <summary>
        /// Runs every node and completes when all have; a failed node fails its dependants and the
        /// returned task.
        /// </summary>
        public Task Run(CancellationToken cancellationToken, Logger log = null)
        {
            var byIdentity = _nodes.Where(n => n.NodeData.Identity != null).ToDictionary(n => n.NodeData.Identity);
            foreach (var node in _nodes)
            {
                node.AddLogger(log ?? DefaultLog);
                node.AddCancellationToken(cancellationToken);
                node.BuildDependencies(byIdentity);
            }

            return Task.WhenAll(_nodes.Select(n => n.Task));
        }
    }
}

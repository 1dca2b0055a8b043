/*
 * Records a node's identity and its parents into a shared TaskNodeData, then creates a TaskNode or
 * TaskNode<TResult> and adds it to the graph builder held by that data. Typed dependencies default
 * to the dependency type's full name, and the typed Result overloads default the node's own
 * identity to its result type's full name, so DependsOn<T> finds the node that returns T.
 * TaskNodeData is a reference type, since a readonly struct field's members could not otherwise be
 * assigned, so every builder in a chain writes into the same node data. Calling a Result overload
 * ends the chain.
 */
using System;
using System.Threading.Tasks;

namespace Core.Utils.TasksGraph
{
    public struct TaskNodeBuilder
    {
        private readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData) : this()
        {
            _nodeData = nodeData;
        }


        /// <summary>
        /// Overrides the default identity; the typed Result overloads keep any identity set here.
        /// </summary>
        public TaskNodeBuilder Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        /// <summary>
        /// Registers a separate producer node under the identity typeof(TResult) plus
        /// "_LongRunning", e.g. "System.Int32_LongRunning" for int, and makes this node depend on
        /// its value.
        /// </summary>
        public TaskNodeBuilder<TResult> With<TResult>(string name, Func<Task<TResult>> resultTask) 
        {
            var identity = typeof(TResult) + "_LongRunning";
            _nodeData.GraphBuilder.Node(name)
                .Identity(identity)
                .Result(resultTask);
            _nodeData.AddResultParent(identity);
            return new TaskNodeBuilder<TResult>(_nodeData);
        }

        /// <summary>
        /// Without an explicit identity the lookup key is typeof(TDependence1).FullName, the same
        /// key a typed Result gives its node.
        /// </summary>
        public TaskNodeBuilder<TDependence1> DependsOn<TDependence1>(string identity = null)
        {            
            _nodeData.AddResultParent(identity ?? typeof(TDependence1).FullName);
            return new TaskNodeBuilder<TDependence1>(_nodeData);
        }

        /// <summary>
        /// A simple parent only delays this node; it adds nothing to the argument array.
        /// </summary>
        public TaskNodeBuilder DependsOn(string identity)
        {
            _nodeData.AddSimpleParent(identity);
            return this;
        }

        public TaskNodeBuilder<TDependence1> DependsOn<TDependence1>(Func<Task<TDependence1>, Task<TDependence1>> resultHandling)
        {
            // The cast succeeds only when the parent is a TaskNode<TDependence1>, whose Task is
            // its Task<TDependence1>; the value is then boxed into the argument array.
            Func<Task, Task<object>> taskHandling = async parentTask => await resultHandling((Task<TDependence1>) parentTask);
            _nodeData.AddResultParent(new DependencyIdentity(typeof(TDependence1).FullName, taskHandling));
            return new TaskNodeBuilder<TDependence1>(_nodeData);
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4> DependsOn<TDependence1, TDependence2, TDependence3, TDependence4>()
        {
            // The order of the type arguments sets the argument order: arguments[0] holds
            // TDependence1's value, arguments[1] TDependence2's, and so on.
            _nodeData.AddResultParents(typeof(TDependence1), typeof(TDependence2), typeof(TDependence3), typeof(TDependence4));
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4>(_nodeData);
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> DependsOn<TDependence1, TDependence2, TDependence3>()
        {
            _nodeData.AddResultParents(typeof(TDependence1), typeof(TDependence2), typeof(TDependence3));
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3>(_nodeData);
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5> DependsOn<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5>()
        {
            _nodeData.AddResultParents(typeof(TDependence1), typeof(TDependence2), typeof(TDependence3), typeof(TDependence4), typeof(TDependence5));
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5>(_nodeData);
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6> DependsOn<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6>()
        {
            _nodeData.AddResultParents(typeof(TDependence1), typeof(TDependence2), typeof(TDependence3), typeof(TDependence4), typeof(TDependence5), typeof(TDependence6));
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6>(_nodeData);
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7> DependsOn<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7>()
        {
            _nodeData.AddResultParents(typeof(TDependence1), typeof(TDependence2), typeof(TDependence3), typeof(TDependence4), typeof(TDependence5), typeof(TDependence6), typeof(TDependence7));
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7>(_nodeData);
        }


        /// <summary>
        /// Include non-dependent
        /// </summary>        
        public void Result<TResult>(Func<Task<TResult>> resultTask)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;
            // The delegate discards the argument array, but parents recorded on this builder are
            // still awaited before it runs.
            AddResult(new TaskNode<TResult>(objects => resultTask(), _nodeData));
        }

        /// <summary>
        /// Add non-dependent
        /// </summary>        
        public void Result<TResult>(Func<TResult> result)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;
            AddResult(new TaskNode<TResult>(objects => result(), _nodeData));
        }

        /// <summary>
        /// Include non-dependent
        /// </summary>        
        public void Result(Func<Task> task)
        {
            // Unlike the typed overloads, no default identity is assigned, so the node keeps
            // whatever Identity holds, possibly null.
            AddResult(new TaskNode(objects => task(), _nodeData));
        }

        /// <summary>
        /// Add non-dependent
        /// </summary>        
        public void Result(Action action)
        {
            AddResult(new TaskNode(objects =>
            {
                action();
            }, _nodeData));
        }

        private void AddResult(TaskNode node)
        {
            // Constructing the node starts nothing; its work begins on the first read of its Task.
            _nodeData.GraphBuilder.Add(node);
        }

    }
}

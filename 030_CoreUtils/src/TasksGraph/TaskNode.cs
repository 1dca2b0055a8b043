/*
 * Each node runs its delegate lazily, on the first read of its Task property, and caches that task
 * so later reads share one run. Before running, a node awaits its simple parents for ordering
 * only. It then collects its result parents' values, in declared order, into the object array
 * passed to the delegate. BuildDependencies must turn NodeData identities into parent nodes before
 * Task is read, and AddLogger must have set Log, since every run logs through it. Cancellation is
 * checked on each read of Task and after each parent completes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Core.Utils.TasksGraph
{
    public class TaskNode
    {
        /// <summary>
        /// Set only by the Func constructor; when null, GetTask runs _action instead.
        /// </summary>
        private readonly Func<object[], Task> _taskFactory;
        private readonly Action<object[]> _action;
        /// <summary>
        /// Assigned on the first read of Task; later reads return this same task instead of
        /// starting the work again.
        /// </summary>
        private Task _task;
        /// <summary>
        /// Until AddCancellationToken is called this holds the default token, which never reports
        /// cancellation.
        /// </summary>
        protected CancellationToken CancellationToken;
        protected Logger Log;

        public TaskNode(Func<object[], Task> taskFactory, TaskNodeData nodeData) : this(nodeData)
        {
            _taskFactory = taskFactory;
        }

        public TaskNode(Action<object[]> action, TaskNodeData nodeData) : this(nodeData)
        {
            _action = action;
        }

        protected TaskNode(TaskNodeData nodeData)
        {
            NodeData = nodeData;
        }

        public void AddLogger(Logger log)
        {
            Log = log;
        }

        public TaskNodeData NodeData { get; private set; }

        public NodeDependency[] ResultParents { get; set; }
        public TaskNode[] SimpleParents { get; set; }

        public void AddCancellationToken(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public virtual Task Task
        {
            get
            {
                // Throws before any task is created or returned, so a child reading a parent's
                // Task after cancellation stops there.
                CancellationToken.ThrowIfCancellationRequested();
                return _task ?? (_task = GetTask());
            }
        }

        /// <summary>
        /// Untyped nodes produce no value; a child listing one as a result parent receives null in
        /// that argument slot.
        /// </summary>
        public virtual object Result => null;

        protected void OnExecutionStarted()
        {
            ExecutionStarted?.Invoke();
        }

        protected void OnExecutionFinished()
        {
            ExecutionFinished?.Invoke();
        }

        /// <summary>
        /// Returns null rather than an empty array when there are no result parents, so such
        /// delegates must accept a null argument array.
        /// </summary>
        protected async Task<object[]> GetArguments()
        {
            if (SimpleParents != null)
            {
                // Simple parents are awaited concurrently and their outcomes discarded; a faulted
                // parent still propagates its exception through WhenAll.
                await Task.WhenAll(SimpleParents.Select(async p =>
                {
                    await p.Task;
                    CancellationToken.ThrowIfCancellationRequested();
                }));
            }

            object[] results = null;

            if (ResultParents != null)
            {
                // WhenAll keeps input order, so with result parents A then B the delegate receives
                // [A's value, B's value].
                results = await Task.WhenAll(ResultParents.Select(async dependency => await DependencyResultAsync(dependency)));
            }

            return results;
        }

        private async Task GetTask()
        {
            object[] arguments = await GetArguments();
            // ExecutionStarted fires only after every parent has finished, so handlers see the
            // node's own run and not its wait.
            OnExecutionStarted();
            Log.Info($"Starting task '{NodeData.Name}'...");
            var stopwatch = Stopwatch.StartNew();
            if (_taskFactory != null)
                await _taskFactory(arguments);
            else
                _action(arguments);
            Log.Info($"Task '{NodeData.Name}' completed in '{stopwatch.ElapsedMilliseconds}'ms.");
            OnExecutionFinished();
        }

        /// <summary>
        /// Call after every parent node is in parentNodes; an identity missing from the dictionary
        /// throws KeyNotFoundException from the indexer.
        /// </summary>
        public void BuildDependencies(IReadOnlyDictionary<string, TaskNode> parentNodes)
        {
            ResultParents = FillDependencies(NodeData.ResultParents, parentNodes);
            SimpleParents = FillDependencies(NodeData.SimpleParents, parentNodes);
        }

        private static TaskNode[] FillDependencies(IList<string> dependencyIdentities, IReadOnlyDictionary<string, TaskNode> parents)
        {
            TaskNode[] resultParents = null;

            if (dependencyIdentities != null)
            {
                resultParents = new TaskNode[dependencyIdentities.Count];
                for (var i = 0; i < dependencyIdentities.Count; i++)
                {
                    resultParents[i] = parents[dependencyIdentities[i]];
                }
            }

            return resultParents;
        }

        private static NodeDependency[] FillDependencies(IList<DependencyIdentity> dependencyIdentities, IReadOnlyDictionary<string, TaskNode> parents)
        {
            NodeDependency[] resultParents = null;

            if (dependencyIdentities != null)
            {
                resultParents = new NodeDependency[dependencyIdentities.Count];
                for (var i = 0; i < dependencyIdentities.Count; i++)
                {
                    var dependencyIdentity = dependencyIdentities[i];
                    resultParents[i] = new NodeDependency(parents[dependencyIdentity.Identity], dependencyIdentity.HandleResult);
                }
            }

            return resultParents;
        }

        /// <summary>
        /// Without a handler the parent is awaited and its Result read; with one, the handler
        /// receives the parent's task unawaited and its returned task supplies the value.
        /// </summary>
        private async Task<object> DependencyResultAsync(NodeDependency dependency)
        {
            object result;
            if (dependency.HandleResult == null)
            {
                await dependency.Node.Task;
                result = dependency.Node.Result;
            }
            else
            {
                result = await dependency.HandleResult(dependency.Node.Task);
            }
            CancellationToken.ThrowIfCancellationRequested();
            return result;
        }

        public event Action ExecutionStarted;
        public event Action ExecutionFinished;
    }


    /// <summary>
    /// The typed variant points Task at ResultTask, so base-class waits and typed waits share one
    /// Task&lt;TResult&gt;.
    /// </summary>
    public class TaskNode<TResult> : TaskNode
    {
        private readonly Func<object[], Task<TResult>> _taskFactory;
        private Task<TResult> _task;

        public TaskNode(Func<object[], Task<TResult>> result, TaskNodeData nodeData) : base(nodeData)
        {
            _taskFactory = result;
        }

        /// <summary>
        /// The synchronous function is invoked inside GetResult, after the arguments are gathered,
        /// and its value wrapped in a completed task.
        /// </summary>
        public TaskNode(Func<object[], TResult> result, TaskNodeData nodeData) : this(objects => Task.FromResult(result(objects)), nodeData)
        {
        }

        public override Task Task => ResultTask;

        private async Task<TResult> GetResult()
        {
            object[] arguments = await GetArguments();
            OnExecutionStarted();
            Log.Info($"Starting task '{NodeData.Name}'...");
            var stopwatch = Stopwatch.StartNew();
            var result = await _taskFactory(arguments);
            Log.Info($"Task '{NodeData.Name}' completed in '{stopwatch.ElapsedMilliseconds}'ms.");
            OnExecutionFinished();
            return result;
        }

        public Task<TResult> ResultTask
        {
            get
            {
                CancellationToken.ThrowIfCancellationRequested();
                return _task ?? (_task = GetResult());
            }
        }

        /// <summary>
        /// Blocks on ResultTask; DependencyResultAsync reads it only after awaiting the same task,
        /// so there it is already complete.
        /// </summary>
        public override object Result => ResultTask.Result;


    }
}

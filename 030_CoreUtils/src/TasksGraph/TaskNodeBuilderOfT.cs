using System;
using System.Threading.Tasks;

namespace Core.Utils.TasksGraph
{
    /// <summary>
    /// A node builder whose result parents' values are passed, in type-argument order, to its result.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1>
    {
        private readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            _nodeData = nodeData;
        }

        public void Result<TResult>(Func<TDependence1, Task<TResult>> result)
        {
            _nodeData.AddNode(arguments => result((TDependence1) arguments[0]));
        }
    }

    /// <summary>
    /// A node builder whose result parents' values are passed, in type-argument order, to its result.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3>
    {
        private readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            _nodeData = nodeData;
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, Task<TResult>> result)
        {
            _nodeData.AddNode(arguments => result((TDependence1) arguments[0], (TDependence2) arguments[1], (TDependence3) arguments[2]));
        }
    }

    /// <summary>
    /// A node builder whose result parents' values are passed, in type-argument order, to its result.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4>
    {
        private readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            _nodeData = nodeData;
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TDependence4, Task<TResult>> result)
        {
            _nodeData.AddNode(arguments => result((TDependence1) arguments[0], (TDependence2) arguments[1], (TDependence3) arguments[2], (TDependence4) arguments[3]));
        }
    }

    /// <summary>
    /// A node builder whose result parents' values are passed, in type-argument order, to its result.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5>
    {
        private readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            _nodeData = nodeData;
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, Task<TResult>> result)
        {
            _nodeData.AddNode(arguments => result((TDependence1) arguments[0], (TDependence2) arguments[1], (TDependence3) arguments[2], (TDependence4) arguments[3], (TDependence5) arguments[4]));
        }
    }

    /// <summary>
    /// A node builder whose result parents' values are passed, in type-argument order, to its result.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6>
    {
        private readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            _nodeData = nodeData;
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, Task<TResult>> result)
        {
            _nodeData.AddNode(arguments => result((TDependence1) arguments[0], (TDependence2) arguments[1], (TDependence3) arguments[2], (TDependence4) arguments[3], (TDependence5) arguments[4], (TDependence6) arguments[5]));
        }
    }

    /// <summary>
    /// A node builder whose result parents' values are passed, in type-argument order, to its result.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7>
    {
        private readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            _nodeData = nodeData;
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7, Task<TResult>> result)
        {
            _nodeData.AddNode(arguments => result((TDependence1) arguments[0], (TDependence2) arguments[1], (TDependence3) arguments[2], (TDependence4) arguments[3], (TDependence5) arguments[4], (TDependence6) arguments[5], (TDependence7) arguments[6]));
        }
    }
}

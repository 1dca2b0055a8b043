using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Utils.TasksGraph
{
    /// <summary>
    /// The definition of one node as its builder fills it: name, identity and the identities of its
    /// parents. Parent lists stay null until a parent is added.
    /// </summary>
    public class TaskNodeData
    {
        public TaskNodeData(TaskGraphBuilder graphBuilder, string name)
        {
            GraphBuilder = graphBuilder;
            Name = name;
        }

        public TaskGraphBuilder GraphBuilder { get; }
        public string Name { get; }
        public string Identity { get; set; }
        public IList<DependencyIdentity> ResultParents { get; private set; }
        public IList<string> SimpleParents { get; private set; }

        public void AddResultParent(string identity)
        {
            AddResultParent(new DependencyIdentity(identity));
        }

        public void AddResultParent(DependencyIdentity identity)
        {
            (ResultParents ??= new List<DependencyIdentity>()).Add(identity);
        }

        public void AddResultParents(params Type[] types)
        {
            foreach (var type in types)
            {
                AddResultParent(type.FullName);
            }
        }

        public void AddSimpleParent(string identity)
        {
            (SimpleParents ??= new List<string>()).Add(identity);
        }

        /// <summary>
        /// Adds a typed node to the graph; without an explicit identity it gets the result type's
        /// full name.
        /// </summary>
        internal void AddNode<TResult>(Func<object[], Task<TResult>> result)
        {
            Identity ??= typeof(TResult).FullName;
            GraphBuilder.Add(new TaskNode<TResult>(result, this));
        }
    }
}

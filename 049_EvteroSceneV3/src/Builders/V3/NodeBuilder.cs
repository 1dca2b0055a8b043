/*
 * Turns an ordered list of node resources into built game components. BuildNodes makes one
 * NodeBuildContext per call, walks nodeIndices in order, looks up each resource and dispatches on
 * its node type to a delegate from the default build-function table. Each delegate gets the shared
 * context and the NodeArray being filled. CurrentIndex marks the slot being built, so earlier
 * results can be reached. The last component built is reported as the root.
 */
using System;
using Evtero.Content;
using Evtero.Resource.Scene.V3;
using Evtero.Utils;
using Evtero.Components;
using Evtero.Scene.Builders.V3;

namespace Evtero.Scene.V3.Builders.V3
{
    public sealed class NodeBuilder
    {
        #region Fields and Properties

        /// <summary>
        /// Indexed by a resource's NodeType.Type; each delegate returns the component for one
        /// resource.
        /// </summary>
        private readonly Func<NodeBuildContext, NodeResource, NodeArray, GameComponent>[] _buildFunctions;
        
        public readonly Game Game;
        public readonly IContentManager ContentManager;
        /// <summary>
        /// Replaced on every BuildNodes call, so it holds the context of the latest build.
        /// </summary>
        private NodeBuildContext _buildContext;

        #endregion

        #region Constructors

        public NodeBuilder(Game game, IContentManager manager)
        {
            this.Game = game;
            this.ContentManager = manager;
            this._buildFunctions = NodeFunctions.DefaultFunctions.BuildFunctions;
        }

        #endregion

        #region Methods

        public NodeBuilderResult BuildNodes(NodeReflectInfo[] reflectInfos,
            UnsafeArray<int> nodeIndices,
            NodeResource[] nodeResources)
        {
            this._buildContext = new NodeBuildContext(
                this.Game,
                this.ContentManager,
                reflectInfos);

            var result = default(NodeBuilderResult);

            // Without resources nothing is built and the result keeps its default value.
            if (nodeResources != null
                && nodeResources.Length > 0)
            {
                var arrays = new NodeArray
                {
                    Nodes = new GameComponent[nodeIndices.Length]
                };

                for (var i = 0; i < nodeIndices.Length; i++)
                {
                    // Example: nodeIndices [2, 0] builds nodeResources[2] into Nodes[0], then
                    // nodeResources[0] into Nodes[1], which becomes Root.
                    var resource = nodeResources[nodeIndices[i]];

                    // Set before the call so the delegate knows which slot it is filling.
                    arrays.CurrentIndex = i;

                    arrays.Nodes[i] = this._buildFunctions[resource.NodeType.Type].Invoke(
                        this._buildContext,
                        resource,
                        arrays);
                }

                result.Nodes = arrays.Nodes;
                result.Root = arrays.Nodes[arrays.Nodes.Length - 1];
            }

            return result;
        }

        #endregion
    }


    public class NodeArray
    {
        public GameComponent[] Nodes;
        public int CurrentIndex;
    }

    public class NodeBuildContext
    {
        public readonly Game Game;
        public readonly IContentManager ContentManager;
        public readonly NodeReflectInfo[] ReflectInfos;

        public NodeBuildContext(Game game, IContentManager contentManager, NodeReflectInfo[] reflectInfos)
        {
            this.Game = game;
            this.ContentManager = contentManager;
            this.ReflectInfos = reflectInfos;
        }
    }
}

/*
 * Builds a node tree from a POD scene and returns its outermost node. The scene nodes go under an
 * inner view node, or under a plain container when there are no cameras and AddView is not set.
 * That inner node is wrapped by a multi-light node when lights exist, and then by a default
 * render-state node when AddRenderStates is set. After NodeBuilder creates the nodes, the light
 * and camera settings are bound, each mesh gets an effect, and every node is attached to its
 * parent. These steps find lights and cameras by the same index ranges NodeBuilder uses.
 */
namespace Evtero.Scene.Builders.Pod
{
    using Evtero.Content;
    using Evtero.Graphics.Effects;
    using Evtero.Graphics.States;
    using Evtero.Models;
    using Evtero.Scene.V3._3D;
    using Evtero.Utils;
    using Node = Evtero.Resource.Pod.Node;

    public class SceneBuilder
    {
        #region Fields

        private readonly Game _game;

        private readonly NodeBuilder _nodeBuilder;

        #endregion

        #region Constructors

        public SceneBuilder(Game game, IContentManager manager)
        {
            this._game = game;
            this._nodeBuilder = new NodeBuilder(game, manager);
        }

        #endregion

        #region Public Methods and Operators

        public Container3DNode BuildScene(Evtero.Resource.Pod.PodScene scene, PodBuilderFlags flags)
        {
            Container3DNode rootNode;
            // Any camera forces a view node even without AddView, which BindCameras depends on
            // when it casts the inner node to ViewNode.
            if (scene.Cameras.Length != 0 || (flags & PodBuilderFlags.AddView) != 0)
            {
                rootNode = new ViewNode(this._game);
                ((ViewNode)rootNode).ViewModel.AmbientColor = new ColorF(scene.AmbientColor.R, scene.AmbientColor.G, scene.AmbientColor.B);
            }
            else
            {
                rootNode = new Container3DNode(this._game);
            }

            // Keeps the innermost node, so scene nodes and the camera go under the view even after
            // wrappers are added around it.
            var parentNode = rootNode;

            MultiLightModelNode lightNode = null;
            // With no lights, lightNode stays null and BindLight does nothing.
            if (scene.Lights.Length != 0)
            {
                lightNode = new MultiLightModelNode(this._game);
                lightNode.AddChild(rootNode);
                rootNode = lightNode;
            }

            // Wraps everything outermost; example with lights and this flag set: render states,
            // then multi-light, then view, then scene nodes.
            if ((flags & PodBuilderFlags.AddRenderStates) != 0)
            {
                var defaultRenderStates = new RenderStates3DNode(this._game);
                defaultRenderStates.RenderStates.DepthStencilState = this._game.RenderSupport.DepthStencilStatesManager.DepthLess;
                defaultRenderStates.RenderStates.SamplerState = this._game.RenderSupport.SamplerStatesManager.GetResource(SamplerDescription.LinearWrap);
                // Starts from the ScissorDisableViewPortDisable description and sets back-face
                // culling with solid fill, next to a less-than depth test and a linear wrapping
                // sampler.
                var rasterizerDescription = RasterizerDescription.ScissorDisableViewPortDisable;

                rasterizerDescription.CullMode = CullMode.Back;
                rasterizerDescription.FillMode = FillMode.Solid;

                var rasterizerContext = new RasterizerContext(this._game.RenderSupport.RasterizerStatesManager.GetResource(rasterizerDescription));

                defaultRenderStates.RenderStates.RasterizerContext = rasterizerContext;
                defaultRenderStates.AddChild(rootNode);
                rootNode = defaultRenderStates;
            }

            var abstractNodes = this._nodeBuilder.BuildNodes(scene);

            // Lights start right after the mesh nodes, and cameras start after the lights,
            // matching the order NodeBuilder fills the array in.
            BindLight(lightNode, abstractNodes, scene.Lights, scene.MeshNodeCount);
            BindCameras(parentNode, abstractNodes, scene.Cameras, scene.MeshNodeCount + (uint)scene.Lights.Length);
            SetEffects(abstractNodes, scene.MeshNodeCount);
            BindChilds(parentNode, abstractNodes, scene.Nodes);

            return rootNode;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Node i goes under the node at its ParentIndex, and the cast throws InvalidCastException
        /// if that node is not a Container3DNode. Nodes with a negative parent index go under the
        /// inner root.
        /// </summary>
        private void BindChilds(Container3DNode root, Abstract3DNode[] abstractNodes, Node[] nodes)
        {
            for (var i = 0; i < nodes.Length; i++)
            {
                var current = nodes[i];
                var abstractNode = abstractNodes[i];
                if (current.ParentIndex > -1)
                {
                    ((Container3DNode)abstractNodes[current.ParentIndex]).AddChild(abstractNode);
                }
                else
                {
                    root.AddChild(abstractNode);
                }
            }
        }

        /// <summary>
        /// Each camera node takes its target's transform; a target index past the last node falls
        /// back to node 0, for example index 8 with 8 nodes.
        /// </summary>
        private void BindCameras(Container3DNode viewNode, Abstract3DNode[] abstract3DNodes, Resource.Pod.Camera[] cameras, uint startIndex)
        {
            for (var i = 0; i < cameras.Length; i++)
            {
                var camera = cameras[i];
                var cameraNode = (CameraNode)abstract3DNodes[startIndex + i];
                if (camera.TargetIndex > abstract3DNodes.Length - 1)
                {
                    cameraNode.TargetModel = abstract3DNodes[0].TransformModel;
                }
                else
                {
                    cameraNode.TargetModel = abstract3DNodes[camera.TargetIndex].TransformModel;
                }
            }

            // The first camera drives the view; the cast holds because any camera makes BuildScene
            // create a ViewNode.
            if (cameras.Length != 0)
            {
                ((ViewNode)viewNode).ViewModel.CameraModel = ((CameraNode)abstract3DNodes[startIndex]).CameraModel;
            }
        }

        /// <summary>
        /// Copies each light's settings into its node's light model and adds the model to the
        /// multi-light node, in scene light order. Light types not listed here are given neither
        /// settings nor a place in the multi-light model.
        /// </summary>
        private void BindLight(MultiLightModelNode lightModelNode, Abstract3DNode[] abstract3DNodes, Resource.Pod.Light[] lights, uint startIndex)
        {
            if (lightModelNode != null)
            {
                for (var i = 0; i < lights.Length; i++)
                {
                    var current = lights[i];

                    switch (current.Type)
                    {
                        case Resource.Pod.LightType.Ambient:
                            var lightNode = (PositionLightNode)abstract3DNodes[i + startIndex];
                            lightNode.LightModel.Parameters.ConstantAtt = current.ConstantAtt;
                            lightNode.LightModel.Parameters.LinearAtt = current.LinearAtt;
                            lightNode.LightModel.Parameters.QuadAtt = current.QuadAtt;
                            lightNode.LightModel.Parameters.Color = new ColorF(current.Color.R, current.Color.G, current.Color.B);
                            lightModelNode.MultiLightModel.Add(lightNode.LightModel);
                            break;

                        case Resource.Pod.LightType.Directional:
                            var directionLightNode = (DirectionLightNode)abstract3DNodes[i + startIndex];
                            // A target index of int.MaxValue or more leaves the light without a
                            // target model.
                            if (current.TargetIndex < int.MaxValue)
                            {
                                directionLightNode.TargetModel = abstract3DNodes[current.TargetIndex].TransformModel;
                            }

                            directionLightNode.LightModel.Parameters.Color = new ColorF(current.Color.R, current.Color.G, current.Color.B);
                            lightModelNode.MultiLightModel.Add(directionLightNode.LightModel);

                            break;

                        case Resource.Pod.LightType.Spot:
                            var positionDirectionLightNode = (PositionDirectionLightNode)abstract3DNodes[i + startIndex];
                            if (current.TargetIndex < int.MaxValue)
                            {
                                positionDirectionLightNode.TargetModel = abstract3DNodes[current.TargetIndex].TransformModel;
                            }

                            positionDirectionLightNode.LightModel.Parameters.ConstantAtt = current.ConstantAtt;
                            positionDirectionLightNode.LightModel.Parameters.LinearAtt = current.LinearAtt;
                            positionDirectionLightNode.LightModel.Parameters.QuadAtt = current.QuadAtt;
                            positionDirectionLightNode.LightModel.Parameters.Color = new ColorF(current.Color.R, current.Color.G, current.Color.B);
                            // The cutoff is given in degrees and stored as its cosine; example: 30
                            // degrees gives about 0.866, and 90 gives 0.
                            positionDirectionLightNode.LightModel.Parameters.SpotCutoff =
                                (float)MathHelper.Cos((float)MathHelper.ToRadians(current.SpotCutoff));
                            positionDirectionLightNode.LightModel.Parameters.SpotExp = current.SpotExp;
                            lightModelNode.MultiLightModel.Add(positionDirectionLightNode.LightModel);

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Mesh nodes whose layout has normals get a MultiLight effect and the rest get ModelView.
        /// Each mesh gets its own effect instance.
        /// </summary>
        private void SetEffects(Abstract3DNode[] nodes, uint meshNodeCount)
        {
            for (var i = 0; i < meshNodeCount; i++)
            {
                var meshNode = (MeshNode)nodes[i];
                Evtero.Graphics.Effects.Effect effect;
                if ((meshNode.Mesh.LayoutDescription.Defines & Graphics.CommonDefines.Normals) != 0)
                {
                    effect = new MultiLight(this._game.RenderSupport);
                }
                else
                {
                    effect = new ModelView(this._game.RenderSupport);
                }

                meshNode.Effect = effect;
            }
        }

        #endregion
    }
}

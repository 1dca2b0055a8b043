/*
 * Builds one scene node for each POD node and returns them in an array indexed the same way as the
 * POD node list. It relies on the POD order: mesh nodes first, then one node per light, then one
 * per camera, then the remaining nodes, which become plain containers. Materials and meshes are
 * converted once and shared by index, and SetProperties copies each node's name and first
 * transform keyframe. SceneBuilder later uses the same index ranges to bind lights, cameras,
 * effects and parents.
 */
namespace Evtero.Scene.Builders.Pod
{
    using System;

    using Evtero.Content;
    using Evtero.Graphics;
    using Evtero.Resource.Pod;
    using Evtero.Scene.Components;
    using Evtero.Scene.V3._3D;
    using Node = Evtero.Resource.Pod.Node;
    using MaterialDescription = Evtero.Scene.Components.MaterialDescription;

    public class NodeBuilder
    {
        #region Fields

        private readonly IContentManager _contentManager;

        private readonly Game _game;

        #endregion

        #region Constructors

        public NodeBuilder(Game game, IContentManager manager)
        {
            this._game = game;
            this._contentManager = manager;
        }

        #endregion

        #region Methods

        public Abstract3DNode[] BuildNodes(PodScene resource)
        {
            // Every slot is written at the same index as its POD node; BindChilds in SceneBuilder
            // pairs the two arrays by that index.
            var abstract3DNodes = new Abstract3DNode[resource.NodeCount];
            // Materials
            MaterialDescription[] materialDescriptions = MaterialDescriptionBuilder.BuildDescriptions(resource.Materials, resource.Textures);
            var meshes = MeshBuilder.BuildMeshes(resource.Meshes);
            var startIndex = (uint)0;
            uint endIndex;
            // Meshes
            var nodeIndex = 0;
            // The POD node's Index picks the mesh and its MaterialIndex picks the material
            // description for each of the first MeshNodeCount nodes.
            while (startIndex < resource.MeshNodeCount)
            {
                var current = resource.Nodes[startIndex];
                var node = new MeshNode(this._game, this._contentManager, meshes[current.Index], materialDescriptions[current.MaterialIndex]);
                SetProperties(current, node);
                abstract3DNodes[startIndex] = node;
                startIndex++;
                nodeIndex++;
            }

            // Lights



            for (var lightIndex = 0; lightIndex < resource.Lights.Length; lightIndex++)
            {
                // Light i takes node MeshNodeCount + i, because startIndex carries on from the
                // mesh loop.
                var current = resource.Nodes[startIndex];
                Abstract3DNode lightNode;
                // Ambient lights and any type not listed become position lights. Spot lights
                // become position-direction lights. SceneBuilder.BindLight casts to these same
                // types.
                switch (resource.Lights[lightIndex].Type)
                {
                    case LightType.Ambient:
                        lightNode = new PositionLightNode(this._game);
                        break;

                    case LightType.Directional:
                        lightNode = new DirectionLightNode(this._game);
                        break;

                    case LightType.Spot:
                        lightNode = new PositionDirectionLightNode(this._game);
                        break;

                    default:
                        lightNode = new PositionLightNode(this._game);
                        break;
                }

                SetProperties(current, lightNode);
                abstract3DNodes[startIndex] = lightNode;
                startIndex++;
            }

            for (var cameraIndex = 0; cameraIndex < resource.Cameras.Length; cameraIndex++)
            {
                // Cameras follow the lights, so camera i takes node MeshNodeCount + light count +
                // i; field of view, near and far planes are copied as given.
                var cameraNode = resource.Nodes[startIndex];
                var camera = resource.Cameras[cameraIndex];
                var cameraAbstractNode = new CameraNode(this._game);
                SetProperties(cameraNode, cameraAbstractNode);
                cameraAbstractNode.CameraModel.FovInRadians = camera.FieldOfView;
                cameraAbstractNode.CameraModel.Near = camera.Near;
                cameraAbstractNode.CameraModel.Far = camera.Far;
                abstract3DNodes[startIndex] = cameraAbstractNode;
                startIndex++;
            }


            // Nodes left after meshes, lights and cameras become containers; example: NodeCount 10
            // with 4 meshes, 2 lights and 1 camera gives 3 containers at indexes 7 to 9.
            endIndex =
                resource.NodeCount
                - (resource.MeshNodeCount + (uint)resource.Lights.Length + (uint)resource.Cameras.Length);

            for (var parentIndex = 0; parentIndex < endIndex; parentIndex++)
            {
                var parentNode = resource.Nodes[startIndex];
                var parentAbstractNode = new Container3DNode(this._game);
                SetProperties(parentNode, parentAbstractNode);
                abstract3DNodes[startIndex] = parentAbstractNode;
                startIndex++;
            }

            return abstract3DNodes;
        }

        /// <summary>
        /// Only the first entry of each keyframe array is used, and each part is applied only when
        /// its array is non-null. A matrix, when present, is set after position, rotation and
        /// scale.
        /// </summary>
        private static void SetProperties(Node node, Abstract3DNode abstractNode)
        {
            abstractNode.Id = node.Name;
            if (node.Positions != null)
            {
                abstractNode.TransformModel.Position = node.Positions[0];
            }

            if (node.Rotations != null)
            {
                var rotation = node.Rotations[0];
                // The quaternion, with Y negated, is read back as the X, Y, Z angles that the
                // node's transform rebuilds it from; example: a turn by t about X alone gives
                // (t, 0, 0).
                Matrix4D.CreateFromQuaternion(new Quaternion(rotation.Xyz.X, -rotation.Xyz.Y, rotation.Xyz.Z, rotation.W), out var rotationMatrix);
                Matrix4D.DecomposeXYZ(rotationMatrix, out var angle);
                abstractNode.TransformModel.AngleInRadians = angle;
            }

            if (node.Scales != null)
            {
                // Only the X, Y and Z of the first scale entry are used.
                abstractNode.TransformModel.Scale = node.Scales[0].Xyz;
            }

            if (node.Matrices != null)
            {
                abstractNode.TransformModel.Transform = node.Matrices[0];
            }
        }

        #endregion
    }
}

/*
 * Builds a render mesh for a skinned mesh by blending two animation frames. Each bone vertex
 * position and each vertex UV is its base value plus an offset interpolated between a start frame
 * and an end frame. GetRenderMesh rebuilds only the parts flagged dirty, then caches the result
 * until a flag is set again. Assigning SkinnedMesh flags everything.
 */
namespace Evtero.Graphics
{
    /// <summary>
    /// Mesh interpolator for skinned meshes.
    /// It is using for 3D animations.
    /// </summary>
    public class SkinnedMeshInterpolator : BaseMeshInterpolator
    {
        private SkinnedMesh       _mesh;
        private RenderSkinnedMesh _renderMesh;

        /// <summary>
        /// Basic skinned mesh.
        /// </summary>
        public SkinnedMesh SkinnedMesh
        {
            get { return _mesh; }
            set
            {
                _mesh = value;
                _dirty |= DirtyFlags.All;
            }
        }

        public RenderSkinnedMesh GetRenderMesh()
        {
            if (_dirty != DirtyFlags.None)
            {
                BoneVertex[]   boneVertices   = _mesh.BoneVertices;
                SkinnedVertex[] skinnedVertex = _mesh.SkinnedVertices;

                // The mesh rebuild runs first because the position and UV steps below write into
                // arrays owned by the render mesh.
                if ((_dirty & DirtyFlags.Mesh) != 0)
                {
                    // Indices and the vertex arrays are shared with the source mesh, while
                    // positions and UVs get fresh arrays sized by the bone vertex and skinned
                    // vertex counts.
                    _renderMesh = new RenderSkinnedMesh
                                  {
                                      PrimitiveType = _mesh.PrimitiveType,
                                      Indices       = _mesh.Indices,

                                      Positions          = new Vector2D[boneVertices.Length],
                                      TextureCoordinates = new Vector2D[skinnedVertex.Length],

                                      BoneVertices    = boneVertices,
                                      SkinnedVertices = skinnedVertex
                                  };
                }

                if ((_dirty & DirtyFlags.Position) != 0)
                {
                    // A negative frame index means no offset, read from ZeroVectorsArray.
                    Vector2D[] startPosition = _startPosition < 0 ? ZeroVectorsArray : _mesh.PositionFrames[_startPosition];
                    Vector2D[] endPosition   = _endPosition < 0 ? ZeroVectorsArray : _mesh.PositionFrames[_endPosition];

                    Vector2D[] interpolatedPosition = _renderMesh.Positions;

                    // j walks the bone vertices without resetting: each skinned vertex owns its
                    // next BoneVertexCount of them, so counts of 2 and 3 cover indices 0-1 and
                    // 2-4.
                    for (int i = 0, j = 0; i < skinnedVertex.Length; i++)
                    {
                        for (int n = skinnedVertex[i].BoneVertexCount + j; j < n; j++)
                        {
                            Vector2D sPos = startPosition[j];
                            Vector2D ePos = endPosition[j];
                            Vector2D boneVertexPos = boneVertices[j].Position;

                            // Example: a base of 10, a start of 1, an end of 3 and an amount of
                            // 0.5 give 10 + 1 + 1 = 12.
                            interpolatedPosition[j].X = boneVertexPos.X + sPos.X + (ePos.X - sPos.X) * _amountPosition;
                            interpolatedPosition[j].Y = boneVertexPos.Y + sPos.Y + (ePos.Y - sPos.Y) * _amountPosition;
                        }
                    }
                }

                if ((_dirty & DirtyFlags.TextureCoordinates) != 0)
                {
                    Vector2D[] startUv = _startUv < 0 ? ZeroVectorsArray : _mesh.UvFrames[_startUv];
                    Vector2D[] endUv   = _endUv < 0 ? ZeroVectorsArray : _mesh.UvFrames[_endUv];

                    Vector2D[] interpolatedUv = _renderMesh.TextureCoordinates;

                    for (int i = 0; i < skinnedVertex.Length; i++)
                    {
                        Vector2D vertexUv = skinnedVertex[i].Uv;
                        Vector2D sUv      = startUv[i];
                        Vector2D eUv      = endUv[i];

                        interpolatedUv[i].X = vertexUv.X + sUv.X + (eUv.X - sUv.X) * _amountUv;
                        interpolatedUv[i].Y = vertexUv.Y + sUv.Y + (eUv.Y - sUv.Y) * _amountUv;
                    }
                }

                // Clearing the flags makes later calls return the cached mesh unchanged.
                _dirty = DirtyFlags.None;
            }

            return _renderMesh;
        }
    }
}

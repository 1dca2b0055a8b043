/*
 * Holds mesh geometry and animates it with offset frames. Meshes record their primitive type,
 * index size, layout and element counts, and keep either managed arrays or raw pointers. The
 * interpolator classes take a start frame, an end frame and a blend amount per channel and produce
 * a render mesh, recomputing only the channels that their setters marked dirty. Small struct
 * interpolators do the arithmetic, base + from + (to − from) × amount, and the skinned variants
 * apply it over bone vertices.
 */
using System;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;
using Evtero.Utils;

namespace Evtero.Graphics {
    public abstract class AbstractMesh {
        public readonly PrimitiveType PrimitiveType;
        public readonly IndexSize IndexSize;
        public readonly LayoutDescription LayoutDescription;
        public readonly int IndicesCount;
        public readonly int VerticesCount;

        protected AbstractMesh(
            PrimitiveType primitiveType,
            IndexSize indexSize,
            LayoutDescription layoutDescription,
            int indicesCount,
            int verticesCount) {
            PrimitiveType = primitiveType;
            IndexSize = indexSize;
            LayoutDescription = layoutDescription;
            IndicesCount = indicesCount;
            VerticesCount = verticesCount;
        }
    }

    public class Mesh<TIndex, TVertex> : AbstractMesh
        where TIndex : unmanaged
        where TVertex : unmanaged {
        public readonly TIndex[] Indices;
        public readonly TVertex[] Vertices;

        /// <summary>
        /// Counts come from byte sizes, so the element types need not be one index or one vertex.
        /// Indices are the index bytes divided by the index size read as an integer, and vertices
        /// are the vertex bytes divided by the stride of slot 0. For example, a float[] of 20 under
        /// a 20-byte stride gives 80 / 20 = 4 vertices; integer division drops any partial element.
        /// </summary>
        public unsafe Mesh(PrimitiveType primitiveType, IndexSize indexSize,
            LayoutDescription layoutDescription, TIndex[] indices, TVertex[] vertices) : base(primitiveType,
            indexSize, layoutDescription,
            sizeof(TIndex) * indices.Length / (int) indexSize,
            sizeof(TVertex) * vertices.Length / layoutDescription.Slots[0].Stride) {
            Indices = indices;
            Vertices = vertices;
        }
    }

    public class Mesh : AbstractMesh {
        public readonly IntPtr Indices;
        public readonly IntPtr Vertices;

        /// <summary>
        /// indicesLength and verticesLength are byte lengths, divided as in the generic mesh; the
        /// pointers are stored as given, so the memory must stay valid while the mesh is used.
        /// </summary>
        public Mesh(PrimitiveType primitiveType, IndexSize indexSize,
            LayoutDescription layoutDescription, IntPtr indices, int indicesLength, IntPtr vertices,
            int verticesLength) : base(primitiveType, indexSize, layoutDescription,
            indicesLength / (int) indexSize, verticesLength / layoutDescription.Slots[0].Stride) {
            Indices = indices;
            Vertices = vertices;
        }
    }

    /// <summary>
    /// PositionFrames[f][v] and UvFrames[f][v] are offsets for vertex v in frame f, added to the
    /// primitive's own values rather than replacing them; each frame array must be at least as long
    /// as the vertex array.
    /// </summary>
    public class MeshFrames<TIndex, TVertex>
        where TIndex : unmanaged
        where TVertex : unmanaged {
        public readonly Mesh<TIndex, TVertex> Primitive;
        public readonly Vector2D[][] PositionFrames;
        public readonly Vector2D[][] UvFrames;

        public MeshFrames(Mesh<TIndex, TVertex> primitive, Vector2D[][] posFrames, Vector2D[][] uvFrames) {
            Primitive = primitive;
            PositionFrames = posFrames;
            UvFrames = uvFrames;
        }
    }

    public class TexturedMeshFrames<TIndex, TVertex> : DisposableResource
        where TIndex : unmanaged
        where TVertex : unmanaged {
        public readonly MeshFrames<TIndex, TVertex> Mesh;
        public readonly Texture2D Texture;

        public TexturedMeshFrames(MeshFrames<TIndex, TVertex> mesh, Texture2D texture) {
            Mesh = mesh;
            Texture = texture;

            // The reference taken here is dropped in Dispose before the base class disposes.
            Texture.AddReference();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                Texture.Release();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Holds the per-channel start frame, end frame and blend amount, plus the dirty flags that
    /// tell GetRenderMesh which channels to recompute.
    /// </summary>
    public class BaseMeshInterpolator {
        protected int _startPosition;
        protected int _endPosition;
        protected float _amountPosition;

        protected int _startUv;
        protected int _endUv;
        protected float _amountUv;

        protected DirtyFlags _dirty;

        public BaseMeshInterpolator() {
            // Because every frame index starts at -1 and the flags start at All, the first
            // GetRenderMesh builds the render mesh from the unshifted source.
            _startPosition = -1;
            _startUv = -1;
            _endPosition = -1;
            _endUv = -1;
            _dirty = DirtyFlags.All;
        }

        public int StartPosition {
            get => _startPosition;

            // Every setter marks its channel dirty even when the value is unchanged, so assigning
            // the same value still forces that channel to be recomputed.
            set {
                _startPosition = value;
                _dirty |= DirtyFlags.Position;
            }
        }

        public int EndPosition {
            get => _endPosition;

            set {
                _endPosition = value;

                _dirty |= DirtyFlags.Position;
            }
        }

        public float AmountPosition {
            get => _amountPosition;

            set {
                _amountPosition = value;

                _dirty |= DirtyFlags.Position;
            }
        }

        public int StartUv {
            get => _startUv;

            set {
                _startUv = value;

                _dirty |= DirtyFlags.TextureCoordinates;
            }
        }

        public int EndUv {
            get => _endUv;

            set {
                _endUv = value;

                _dirty |= DirtyFlags.TextureCoordinates;
            }
        }

        public float AmountUv {
            get => _amountUv;

            set {
                _amountUv = value;

                _dirty |= DirtyFlags.TextureCoordinates;
            }
        }

        /// <summary>
        /// Mesh forces a rebuild from the source; Position and TextureCoordinates only rerun one
        /// channel's interpolation.
        /// </summary>
        [Flags]
        protected enum DirtyFlags {
            None = 0,
            Mesh = 1 << 0,
            Position = 1 << 1,
            TextureCoordinates = 1 << 2,
            All = Mesh | Position | TextureCoordinates
        }

        /// <summary>
        /// Supplies the zero offsets shared by all interpolators when a frame index is negative.
        /// The interpolators only read from it, and a channel with more than its 10000 elements
        /// needs a real frame.
        /// </summary>
        public static readonly Vector2D[] ZeroVectorsArray = new Vector2D[10000];
    }

    /// <summary>
    /// Writes outVertex[i].Position = inVertex[i].Position + from[i] + (to[i] − from[i]) × amount.
    /// For an X with base 1, from 2, to 4 and amount 0.5, this gives 1 + 2 + 1 = 4; amount 0 gives
    /// base + from and amount 1 gives base + to. Only positions are written.
    /// </summary>
    public struct PosInterpolator : IVertexInterpolator<VertexPosition2DTexture> {
        public bool Interpolator => true;

        public void Interpolate(VertexPosition2DTexture[] inVertex, VertexPosition2DTexture[] outVertex, Vector2D[] from,
            Vector2D[] to, float amount) {
            for (int i = 0; i < inVertex.Length; i++) {
                ref Vector2D inPos = ref inVertex[i].Position;

                ref Vector2D vecFrom = ref from[i];
                ref Vector2D vecTo = ref to[i];

                ref Vector2D outPos = ref outVertex[i].Position;

                outPos.X = inPos.X + vecFrom.X + (vecTo.X - vecFrom.X) * amount;
                outPos.Y = inPos.Y + vecFrom.Y + (vecTo.Y - vecFrom.Y) * amount;
            }
        }
    }

    /// <summary>
    /// Applies the same blend as PosInterpolator to texture coordinates and leaves positions alone.
    /// </summary>
    public struct UvInterpolator : IVertexInterpolator<VertexPosition2DTexture> {
        public bool Interpolator => true;

        public void Interpolate(VertexPosition2DTexture[] inVertex, VertexPosition2DTexture[] outVertex, Vector2D[] from,
            Vector2D[] to, float amount) {
            for (int i = 0; i < inVertex.Length; i++) {
                ref Vector2D inPos = ref inVertex[i].TextureCoordinates;

                ref Vector2D vecFrom = ref from[i];
                ref Vector2D vecTo = ref to[i];

                ref Vector2D outPos = ref outVertex[i].TextureCoordinates;

                outPos.X = inPos.X + vecFrom.X + (vecTo.X - vecFrom.X) * amount;
                outPos.Y = inPos.Y + vecFrom.Y + (vecTo.Y - vecFrom.Y) * amount;
            }
        }
    }

    /// <summary>
    /// Its false Interpolator makes GetRenderMesh skip the call, so texture coordinates stay as
    /// cloned from the primitive.
    /// </summary>
    public struct ZeroUvInterpolator : IVertexInterpolator<VertexPosition2DTexture> {
        public bool Interpolator => false;

        public void Interpolate(VertexPosition2DTexture[] inVertex, VertexPosition2DTexture[] outVertex, Vector2D[] from,
            Vector2D[] to, float amount) {
        }
    }

    public class MeshInterpolator<TIndex, TVertex, TPosInterpolator, TUvInterPolator> : BaseMeshInterpolator
        where TIndex : unmanaged
        where TVertex : unmanaged
        where TPosInterpolator : struct, IVertexInterpolator<TVertex> where TUvInterPolator
        : struct, IVertexInterpolator<TVertex> {
        private TPosInterpolator _posInterpolator;
        private TUvInterPolator _uvInterpolator;

        private MeshFrames<TIndex, TVertex> _mesh;
        private RenderMesh<TIndex, TVertex> _renderMesh;

        public MeshInterpolator() {
            _posInterpolator = new TPosInterpolator();
            _uvInterpolator = new TUvInterPolator();
        }

        public MeshFrames<TIndex, TVertex> Mesh {
            get => _mesh;

            // Assigning a mesh marks everything dirty, so the next GetRenderMesh clones the
            // vertices again and drops earlier offsets.
            set {
                _mesh = value;

                _dirty = DirtyFlags.All;
            }
        }

        /// <summary>
        /// The mesh with its positions and texture coordinates blended between the chosen
        /// frames; only the channels marked dirty are worked out again. A frame index below 0
        /// means no offsets.
        /// </summary>
        public RenderMesh<TIndex, TVertex> GetRenderMesh() {
            if (_dirty != DirtyFlags.None) {
                Mesh<TIndex, TVertex> primitive = _mesh.Primitive;
                if ((_dirty & DirtyFlags.Mesh) != 0) {
                    // The vertices are cloned so that interpolation reads the untouched primitive
                    // vertices and writes into the copy; results are therefore base plus blend and
                    // never build up over calls. Indices are shared with the primitive.
                    _renderMesh = new RenderMesh<TIndex, TVertex> {
                        PrimitiveType = primitive.PrimitiveType,
                        Indices = primitive.Indices,
                        Vertices = (TVertex[]) primitive.Vertices.Clone()
                    };
                }

                // A position-only change leaves the clone's texture coordinates as last computed,
                // because each interpolator writes only its own channel.
                if ((_dirty & DirtyFlags.Position) != 0 && _posInterpolator.Interpolator) {
                    Vector2D[] from = _startPosition < 0 ? ZeroVectorsArray : _mesh.PositionFrames[_startPosition];
                    Vector2D[] to = _endPosition < 0 ? ZeroVectorsArray : _mesh.PositionFrames[_endPosition];
                    _posInterpolator.Interpolate(primitive.Vertices, _renderMesh.Vertices, from, to, _amountPosition);
                }

                if ((_dirty & DirtyFlags.TextureCoordinates) != 0 && _uvInterpolator.Interpolator) {
                    Vector2D[] from = _startUv < 0 ? ZeroVectorsArray : _mesh.UvFrames[_startUv];
                    Vector2D[] to = _endUv < 0 ? ZeroVectorsArray : _mesh.UvFrames[_endUv];
                    _uvInterpolator.Interpolate(primitive.Vertices, _renderMesh.Vertices, from, to, _amountUv);
                }

                // Once the flags are cleared, later calls return the cached render mesh until a
                // setter or Mesh marks something dirty again.
                _dirty = DirtyFlags.None;
            }

            return _renderMesh;
        }
    }

    /// <summary>
    /// Each skinned vertex owns BoneVertexCount consecutive bone vertices, so j runs through all
    /// bone vertices in order while i counts skinned vertices. With counts 2 and 3, vertex 0 covers
    /// bone vertices 0–1 and vertex 1 covers 2–4. The frames and output positions are indexed by
    /// the bone vertex j.
    /// </summary>
    public struct SkinnedPositionInterpolator : ISkinnedVertexInterpolator {
        public bool Interpolator => true;

        public void Interpolate(BoneVertex[] boneVertices, SkinnedVertex[] skinnedVertices, Vector2D[] positions,
            Vector2D[] from,
            Vector2D[] to,
            float amount) {
            int j = 0;
            for (int i = 0; i < skinnedVertices.Length; i++) {
                // l is fixed at the end of this skinned vertex's run and j carries over to the
                // next one, so bone vertices beyond the sum of all counts keep their seeded
                // positions.
                for (int l = skinnedVertices[i].BoneVertexCount + j; j < l; j++) {
                    ref Vector2D vecFrom = ref from[j];
                    ref Vector2D vecTo = ref to[j];

                    ref Vector2D inPos = ref boneVertices[j].Position;

                    ref Vector2D outPos = ref positions[j];

                    outPos.X = inPos.X + vecFrom.X + (vecTo.X - vecFrom.X) * amount;
                    outPos.Y = inPos.Y + vecFrom.Y + (vecTo.Y - vecFrom.Y) * amount;
                }
            }
        }
    }

    /// <summary>
    /// Works per skinned vertex: the base is each SkinnedVertex's Uv, and from, to and the output
    /// are all indexed by skinned vertex.
    /// </summary>
    public struct SkinnedUvInterpolator : ISkinnedVertexInterpolator {
        public bool Interpolator => true;

        public void Interpolate(BoneVertex[] boneVertices, SkinnedVertex[] skinnedVertices,
            Vector2D[] textureCoordinates,
            Vector2D[] from,
            Vector2D[] to, float amount) {
            for (int i = 0; i < skinnedVertices.Length; i++) {
                ref Vector2D inPos = ref skinnedVertices[i].Uv;

                ref Vector2D vecFrom = ref from[i];
                ref Vector2D vecTo = ref to[i];

                ref Vector2D outPos = ref textureCoordinates[i];

                outPos.X = inPos.X + vecFrom.X + (vecTo.X - vecFrom.X) * amount;
                outPos.Y = inPos.Y + vecFrom.Y + (vecTo.Y - vecFrom.Y) * amount;
            }
        }
    }

    /// <summary>
    /// Its false Interpolator makes SkinnedMeshInterpolator skip the texture-coordinate pass.
    /// </summary>
    public struct ZeroSkinnedUvInterpolator : ISkinnedVertexInterpolator {
        public bool Interpolator => false;

        public void Interpolate(BoneVertex[] boneVertices, SkinnedVertex[] skinnedVertices,
            Vector2D[] textureCoordinates,
            Vector2D[] from,
            Vector2D[] to, float amount) {
        }
    }

    public class SkinnedMeshInterpolator<TPosInterpolator, TUvInterPolator> : BaseMeshInterpolator
        where TPosInterpolator : struct, ISkinnedVertexInterpolator where TUvInterPolator
        : struct, ISkinnedVertexInterpolator {
        private TPosInterpolator _posInterpolator;
        private TUvInterPolator _uvInterpolator;

        private SkinnedMesh _mesh;
        private RenderSkinnedMesh _renderMesh;

        public SkinnedMeshInterpolator() {
            _posInterpolator = new TPosInterpolator();
            _uvInterpolator = new TUvInterPolator();
        }

        public SkinnedMesh SkinnedMesh {
            get => _mesh;

            set {
                _mesh = value;

                _dirty = DirtyFlags.All;
            }
        }

        /// <summary>
        /// As SkinnedMeshInterpolator's: the bone vertices moved and the texture coordinates
        /// shifted by the blend of the chosen frames, through the two interpolators; a channel
        /// whose interpolator does nothing keeps the mesh's own values.
        /// </summary>
        public RenderSkinnedMesh GetRenderMesh() {
            if (_dirty != DirtyFlags.None) {
                BoneVertex[] boneVertices = _mesh.BoneVertices;
                SkinnedVertex[] skinnedVertices = _mesh.SkinnedVertices;

                if ((_dirty & DirtyFlags.Mesh) != 0) {
                    // On a mesh change, the output arrays are allocated fresh and filled from the
                    // bone positions and skinned-vertex Uv values; bone vertices, skinned vertices
                    // and indices stay shared with the mesh.
                    _renderMesh = new RenderSkinnedMesh {
                        PrimitiveType = _mesh.PrimitiveType,
                        Indices = _mesh.Indices,
                        Positions = new Vector2D[boneVertices.Length],
                        TextureCoordinates = new Vector2D[skinnedVertices.Length],
                        BoneVertices = boneVertices,
                        SkinnedVertices = skinnedVertices
                    };
                    for (int i = 0; i < boneVertices.Length; i++)
                        _renderMesh.Positions[i] = boneVertices[i].Position;
                    for (int i = 0; i < skinnedVertices.Length; i++)
                        _renderMesh.TextureCoordinates[i] = skinnedVertices[i].Uv;
                }

                // Position frames are indexed by bone vertex and UV frames by skinned vertex,
                // matching the two interpolators.
                if ((_dirty & DirtyFlags.Position) != 0 && _posInterpolator.Interpolator) {
                    Vector2D[] from = _startPosition < 0 ? ZeroVectorsArray : _mesh.PositionFrames[_startPosition];
                    Vector2D[] to = _endPosition < 0 ? ZeroVectorsArray : _mesh.PositionFrames[_endPosition];
                    _posInterpolator.Interpolate(boneVertices, skinnedVertices, _renderMesh.Positions, from, to, _amountPosition);
                }

                if ((_dirty & DirtyFlags.TextureCoordinates) != 0 && _uvInterpolator.Interpolator) {
                    Vector2D[] from = _startUv < 0 ? ZeroVectorsArray : _mesh.UvFrames[_startUv];
                    Vector2D[] to = _endUv < 0 ? ZeroVectorsArray : _mesh.UvFrames[_endUv];
                    _uvInterpolator.Interpolate(boneVertices, skinnedVertices, _renderMesh.TextureCoordinates, from, to, _amountUv);
                }

                _dirty = DirtyFlags.None;
            }

            return _renderMesh;
        }
    }
}

/*
 * Parses a tagged binary scene stream into a PodResource tree. Every block is a run of 8-byte Tag
 * headers, each followed by Length payload bytes. ReadBlock loops over these headers and hands
 * each one to a per-block handler. The handler either reads the payload into the object being
 * built and returns true, or returns false so that ReadBlock seeks past the payload. Handlers call
 * ReadBlock again for nested blocks: resource, then scene, then meshes, nodes, materials,
 * textures, cameras and lights, then data. All fixed-size reads go through the one _buffer, so
 * each read overwrites whatever the previous one left there.
 */
using System;
using System.IO;
using System.Text;

namespace Evtero.Resource.Pod
{
    /// <summary>
    /// Each instance owns one scratch buffer that every read writes into, so two Read calls must
    /// not run on the same instance at the same time.
    /// </summary>
    public class PodReader
    {
        /// <summary>
        /// Scratch space for tag headers, strings and fixed-size values; its length also caps the
        /// payload size the animation array readers accept through CheckBufferLength.
        /// </summary>
        private readonly byte[] _buffer;
        /// <summary>
        /// The handler delegates are created once in the constructor, so the many nested ReadBlock
        /// calls pass the same delegate objects instead of converting a method group on every call.
        /// </summary>
        private readonly Func<Stream, Tag, PodResource, bool> _mainBlockHandler;
        private readonly Func<Stream, Tag, PodScene, bool> _sceneBlockHandler;
        private readonly Func<Stream, Tag, Texture, bool> _textureBlockHandler;
        private readonly Func<Stream, Tag, Material, bool> _materialBlockHandler;
        private readonly Func<Stream, Tag, Node, bool> _nodeBlockHandler;
        private readonly Func<Stream, Tag, Mesh, bool> _meshBlockHandler;
        private readonly Func<Stream, Tag, Camera, bool> _cameraBlockHandler;
        private readonly Func<Stream, Tag, Light, bool> _lightBlockHandler;
        private readonly Func<Stream, Tag, Data, bool> _dataBlockHandler;

        /// <summary>
        /// bufferSize sets the largest string or animation-array payload this reader accepts. It
        /// must also be at least as large as the biggest fixed-size value read whole into _buffer,
        /// such as a Tag (8 bytes) or a Color3 (12 bytes).
        /// </summary>
        public PodReader(uint bufferSize = 65536)
        {
            _buffer = new byte[bufferSize];
            _mainBlockHandler = MainBlockHandler;
            _sceneBlockHandler = SceneBlockHandler;
            _textureBlockHandler = TextureBlockHandler;
            _materialBlockHandler = MaterialBlockHandler;
            _nodeBlockHandler = NodeBlockHandler;
            _meshBlockHandler = MeshBlockHandler;
            _cameraBlockHandler = CameraBlockHandler;
            _lightBlockHandler = LightBlockHandler;
            _dataBlockHandler = DataBlockHandler;
        }

        /// <summary>
        /// The root block uses identifier 0, so reading stops at end of stream or at a tag whose
        /// identifier is exactly Tag.EndMask (0x80000000).
        /// </summary>
        public PodResource Read(Stream stream)
        {
            return ReadBlock<PodResource>(stream, 0, _mainBlockHandler);
        }

        /// <summary>
        /// identifier is the block's own tag. The block ends at the tag whose Identifier equals
        /// identifier | Tag.EndMask; for example, a Scene block (1001) ends at 0x800003E9. The loop
        /// also stops when fewer than 8 header bytes can be read. Any field whose tag never appears
        /// keeps the default value that new T() gave it.
        /// </summary>
        private unsafe T ReadBlock<T>(Stream stream, uint identifier, Func<Stream, Tag, T, bool> handler)
            where T : new()
        {
            var block = new T();

            // Pinning lets the header bytes just read be viewed in place as a Tag through tagPtr,
            // with no separate copy step.
            fixed (byte* buffer = _buffer)
            {
                var tagPtr = (Tag*) buffer;
                while (stream.Read(_buffer, 0, sizeof(Tag)) == sizeof(Tag))
                {
                    if ((*tagPtr).Identifier == (identifier | Tag.EndMask))
                        break;

                    // *tagPtr is passed by value, so the handler keeps its own Identifier and
                    // Length even though its reads overwrite _buffer. When the handler returns
                    // false, Length is read from _buffer again for the seek. This works because
                    // the false path of every handler reads nothing. Skipping an unknown tag needs
                    // a seekable stream.
                    if (!handler(stream, *tagPtr, block))
                        stream.Seek((*tagPtr).Length, SeekOrigin.Current);
                }
            }

            return block;
        }

        /// <summary>
        /// Handles the root-level tags: three strings and the scene block. If the same tag appears
        /// again, the later value replaces the earlier one.
        /// </summary>
        private bool MainBlockHandler(Stream stream, Tag tag, PodResource resource)
        {
            switch (tag.Identifier)
            {
                case Tag.Version:
                    resource.Version = ReadString(stream, tag.Length);
                    break;
                case Tag.ExportOptions:
                    resource.ExportOptions = ReadString(stream, tag.Length);
                    break;
                case Tag.History:
                    resource.History = ReadString(stream, tag.Length);
                    break;
                case Tag.Scene:
                    // The nested ReadBlock consumes the whole scene, including its end tag, and
                    // then this block's loop resumes with the tag that follows.
                    resource.Scene = ReadBlock<PodScene>(stream, tag.Identifier, _sceneBlockHandler);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Count tags allocate arrays that the entity blocks then fill in order, so each Num* tag
        /// must come before the blocks of its kind. An entity block with no earlier count indexes a
        /// null array and throws. More blocks than the count throws IndexOutOfRangeException.
        /// </summary>
        private bool SceneBlockHandler(Stream stream, Tag tag, PodScene scene)
        {
            switch (tag.Identifier)
            {
                case Tag.ClearColor:
                    scene.ClearColor = ReadColor3(stream);
                    break;
                case Tag.AmbientColor:
                    scene.AmbientColor = ReadColor3(stream);
                    break;
                case Tag.NumMeshes:
                    scene.Meshes = new Mesh[ReadUint(stream)];
                    break;
                case Tag.NumNodes:
                    scene.Nodes = new Node[ReadUint(stream)];
                    break;
                // This count is only stored; no array is sized from it.
                case Tag.NumMesheNodes:
                    scene.MeshNodeCount = ReadUint(stream);
                    break;
                case Tag.NumMaterials:
                    scene.Materials = new Material[ReadUint(stream)];
                    break;
                case Tag.NumTextures:
                    scene.Textures = new Texture[ReadUint(stream)];
                    break;
                case Tag.NumCameras:
                    scene.Cameras = new Camera[ReadUint(stream)];
                    break;
                case Tag.NumLight:
                    scene.Lights = new Light[ReadUint(stream)];
                    break;
                case Tag.Mesh:
                    // Iterator is a field, not a property, so the ++ changes the scene's own
                    // counter. The counter is the next free slot: after two meshes MeshCount is 2,
                    // and the third mesh goes into Meshes[2].
                    scene.Meshes[scene.Iterator.MeshCount++] =
                        ReadBlock<Mesh>(stream, tag.Identifier, _meshBlockHandler);
                    break;
                case Tag.Camera:
                    scene.Cameras[scene.Iterator.CameraCount++] =
                        ReadBlock<Camera>(stream, tag.Identifier, _cameraBlockHandler);
                    break;
                case Tag.Light:
                    scene.Lights[scene.Iterator.LightCount++] =
                        ReadBlock<Light>(stream, tag.Identifier, _lightBlockHandler);
                    break;
                case Tag.Node:
                    // Nodes and textures are counted with public fields on the scene rather than
                    // through Iterator, so after parsing, NodeCount and TextureCount tell how many
                    // slots were filled.
                    scene.Nodes[scene.NodeCount++] =
                        ReadBlock<Node>(stream, tag.Identifier, _nodeBlockHandler);
                    break;
                case Tag.Material:
                    scene.Materials[scene.Iterator.MaterialCount++] =
                        ReadBlock<Material>(stream, tag.Identifier, _materialBlockHandler);
                    break;
                case Tag.Texture:
                    scene.Textures[scene.TextureCount++] =
                        ReadBlock<Texture>(stream, tag.Identifier, _textureBlockHandler);
                    break;     
                case Tag.SceneFlags:
                    // The cast keeps any uint as it is, including values that match no named
                    // member.
                    scene.Flags = (SceneFlags) ReadUint(stream);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Scalar tags read fixed-size values. The animation tags pass their payload byte length,
        /// and the element count is derived from that length.
        /// </summary>
        private bool NodeBlockHandler(Stream stream, Tag tag, Node node)
        {
            switch (tag.Identifier)
            {
                case Tag.NodeIndex:
                    node.Index = ReadInt(stream);
                    break;
                case Tag.NodeName:
                    node.Name = ReadString(stream, tag.Length);
                    break;
                case Tag.MaterialIndex:
                    node.MaterialIndex = ReadInt(stream);
                    break;
                case Tag.ParentIndex:
                    node.ParentIndex = ReadInt(stream);
                    break;
                case Tag.AnimationFlags:
                    node.AnimationFlags = ReadInt(stream);
                    break;
                case Tag.AnimationPosition:
                    node.Positions = ReadVectorArray(stream, tag.Length);
                    break;
                case Tag.AnimationRotation:
                    node.Rotations = ReadRotationArray(stream, tag.Length);
                    break;
                case Tag.AnimationScale:
                    node.Scales = ReadScaleArray(stream, tag.Length);
                    break;
                case Tag.AnimationMatrix:
                    node.Matrices = ReadMatrixArray(stream, tag.Length);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Maps material tags onto fields. Note that the bump-map tag fills NormalTextureIndex.
        /// </summary>
        private bool MaterialBlockHandler(Stream stream, Tag tag, Material material)
        {
            switch (tag.Identifier)
            {
                case Tag.MaterialName:
                    material.Name = ReadString(stream, tag.Length);
                    break;
                case Tag.DiffuseTextureIndex:
                    material.DiffuseTextureIndex = ReadInt(stream);
                    break;
                case Tag.AmbientTextureIndex:
                    material.AmbientTextureIndex = ReadInt(stream);
                    break;
                case Tag.SpecularColorTextureIndex:
                    material.SpecularColorTextureIndex = ReadInt(stream);
                    break;
                case Tag.SpecularLevelTextureIndex:
                    material.SpecularLevelTextureIndex = ReadInt(stream);
                    break;
                case Tag.BumpMapTextureIndex:
                    material.NormalTextureIndex = ReadInt(stream);
                    break;
                case Tag.ReflectionTextureIndex:
                    material.ReflectionTextureIndex = ReadInt(stream);
                    break;
                case Tag.MaterialOpacity:
                    material.Opacity = ReadFloat(stream);
                    break;                
                case Tag.MaterialAmbientColor:
                    material.AmbientColor = ReadColor3(stream);
                    break;
                case Tag.MaterialDiffuseColor:
                    material.DiffuseColor = ReadColor3(stream);
                    break;
                case Tag.MaterialSpecularColor:
                    material.SpecularColor = ReadColor3(stream);
                    break;
                case Tag.MaterialShininess:
                    material.Shininess = ReadFloat(stream);
                    break;
                case Tag.BlendingRgbSourceValue:
                    material.SrcColorBlendFactor = (BlendValue) ReadUint(stream);
                    break;
                case Tag.BlendingAlphaSourceValue:
                    material.SrcAlphaBlendFactor = (BlendValue) ReadUint(stream);
                    break;
                case Tag.BlendingRgbDestinationValue:
                    material.DstColorBlendFactor = (BlendValue) ReadUint(stream);
                    break;
                case Tag.BlendingAlphaDestinationValue:
                    material.DstAlphaBlendFactor = (BlendValue) ReadUint(stream);
                    break;
                case Tag.BlendingRgbOperation:
                    material.ColorBlendOperation = (BlendOperation) ReadUint(stream);
                    break;
                case Tag.BlendingAlphaOperation:
                    material.AlphaBlendOperation = (BlendOperation) ReadUint(stream);
                    break;
                case Tag.MaterialFlags:
                    material.Flags = (MaterialFlags) ReadUint(stream);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Most per-vertex tags (indices, vertices, normals, tangents, uvw, colors) open nested
        /// Data blocks that end with their own end tag. InterleavedData is instead a raw payload of
        /// tag.Length bytes.
        /// </summary>
        private bool MeshBlockHandler(Stream stream, Tag tag, Mesh mesh)
        {
            switch (tag.Identifier)
            {
                case Tag.NumVertices:
                    mesh.NumVertices = ReadUint(stream);
                    break;
                case Tag.NumFaces:
                    mesh.NumFaces = ReadUint(stream);
                    break;
                case Tag.NumUvwChannels:
                    mesh.NumUvwChannels = ReadUint(stream);
                    break;
                case Tag.VertexIndices:
                    mesh.VertexIndices = ReadBlock<Data>(stream, tag.Identifier, _dataBlockHandler);
                    break;
                case Tag.NumStrips:
                    mesh.NumStrips = ReadUint(stream);
                    break;
                case Tag.Vertices:
                    mesh.Vertices = ReadBlock<Data>(stream, tag.Identifier, _dataBlockHandler);
                    break;
                case Tag.Normals:
                    mesh.Normals = ReadBlock<Data>(stream, tag.Identifier, _dataBlockHandler);
                    break;
                case Tag.Tangent:
                    mesh.Tangent = ReadBlock<Data>(stream, tag.Identifier, _dataBlockHandler);
                    break;
                case Tag.Uvw:
                    mesh.Uvw = ReadBlock<Data>(stream, tag.Identifier, _dataBlockHandler);
                    break;
                case Tag.Colors:
                    mesh.Colors = ReadBlock<Data>(stream, tag.Identifier, _dataBlockHandler);
                    break;
                case Tag.InterleavedData:
                    mesh.InterleavedData = ReadData(stream, tag.Length);
                    break;
                case Tag.UnpackMatrix:
                    // Reads exactly sizeof(Matrix4D) bytes, independent of tag.Length.
                    mesh.Unpack = ReadMatrix(stream);
                    break;
                case Tag.MeshType:
                    mesh.MeshType = (MeshType) ReadUint(stream);
                    break;
                default:
                    return false;
            }

            return true;
        }

        private bool CameraBlockHandler(Stream stream, Tag tag, Camera camera)
        {
            switch (tag.Identifier)
            {
                case Tag.CameraTargetIndex:
                    camera.TargetIndex = ReadUint(stream);
                    break;
                case Tag.FieldOfView:
                    camera.FieldOfView = ReadFloat(stream);
                    break;
                case Tag.Near:
                    camera.Near = ReadFloat(stream);
                    break;
                case Tag.Far:
                    camera.Far = ReadFloat(stream);
                    break;
                default:
                    return false;
            }

            return true;
        }

        private bool LightBlockHandler(Stream stream, Tag tag, Light light)
        {
            switch (tag.Identifier)
            {
                case Tag.LightTargetIndex:
                    light.TargetIndex = ReadUint(stream);
                    break;
                case Tag.LightColor:
                    light.Color = ReadColor3(stream);
                    break;
                case Tag.LightType:
                    light.Type = (LightType) ReadUint(stream);
                    break;
                case Tag.ConstantAtt:
                    light.ConstantAtt = ReadFloat(stream);
                    break;
                case Tag.LinearAtt:
                    light.LinearAtt = ReadFloat(stream);
                    break;
                case Tag.QuadAtt:
                    light.QuadAtt = ReadFloat(stream);
                    break;
                case Tag.SpotCutoff:
                    light.SpotCutoff = ReadFloat(stream);
                    break;
                case Tag.SpotExp:
                    light.SpotExp = ReadFloat(stream);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only the name is kept; ReadBlock skips any other tag inside a texture block.
        /// </summary>
        private bool TextureBlockHandler(Stream stream, Tag tag, Texture texture)
        {
            switch (tag.Identifier)
            {
                case Tag.TextureName:
                    texture.Name = ReadString(stream, tag.Length);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Fills one Data object. DataArray receives the raw payload bytes, stored alongside the
        /// Type, NumComponents and Stride values read from their own tags.
        /// </summary>
        private bool DataBlockHandler(Stream stream, Tag tag, Data data)
        {
            switch (tag.Identifier)
            {
                case Tag.DataType:
                    data.Type = (DataType) ReadUint(stream);
                    break;
                case Tag.NumComponents:
                    data.NumComponents = ReadUint(stream);
                    break;
                case Tag.Stride:
                    data.Stride = ReadUint(stream);
                    break;
                case Tag.Data:
                    data.DataArray = ReadData(stream, tag.Length);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// length counts a terminating byte. Example: length 6 over the bytes "hello" plus a zero
        /// decodes 5 bytes to "hello". A length of 0 gives a count of -1, which GetString rejects
        /// with ArgumentOutOfRangeException. A length over _buffer.Length makes the Read call
        /// throw.
        /// </summary>
        private string ReadString(Stream stream, uint length)
        {
            stream.Read(_buffer, 0, (int)length);
            // Cut of the last byte, so we don't copy an ASCII '\0'-char into the .NET string.
            return Encoding.UTF8.GetString(_buffer, 0, (int) length - 1);
        }
        
        /// <summary>
        /// Reads 4 bytes into _buffer and reinterprets them in the host's native byte order. The
        /// uint is copied out as the return value before the fixed block ends, so later reads into
        /// _buffer can't change it.
        /// </summary>
        private unsafe uint ReadUint(Stream stream)
        {
            const int size = sizeof(uint);
            fixed (byte* buffer = _buffer) {
                stream.Read(_buffer, 0, size);
                return *(uint*)buffer;
            }
        }
        
        private unsafe int ReadInt(Stream stream)
        {
            const int size = sizeof(int);
            fixed (byte* buffer = _buffer) {
                stream.Read(_buffer, 0, size);
                return *(int*)buffer;
            }
        }
        
        private unsafe float ReadFloat(Stream stream)
        {
            const int size = sizeof(float);
            fixed (byte* buffer = _buffer)
            {
                stream.Read(_buffer, 0, size);
                return *(float*)buffer;
            }
        }

        /// <summary>
        /// Color3 is packed with Pack = 1, so sizeof gives 12 bytes and the three floats map
        /// straight onto the payload.
        /// </summary>
        private unsafe Color3 ReadColor3(Stream stream)
        {
            var size = sizeof(Color3);
            fixed (byte* buffer = _buffer) {
                stream.Read(_buffer, 0, size);
                return *(Color3*)buffer;
            }
        }
        
        /// <summary>
        /// Copies the payload as one value, which depends on Matrix4D's in-memory layout matching
        /// the stream byte for byte.
        /// </summary>
        private unsafe Matrix4D ReadMatrix(Stream stream)
        {
            var size = sizeof(Matrix4D);
            fixed (byte* buffer = _buffer) {
                stream.Read(_buffer, 0, size);
                return *(Matrix4D*)buffer;
            }
        }

        /// <summary>
        /// Guards the array readers. A payload longer than _buffer throws before any of it is read.
        /// </summary>
        private void CheckBufferLength(uint length)
        {
            if (length > (uint) _buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(length));
        }

        /// <summary>
        /// The element count is length / sizeof(Vector3D), rounded down. With 12-byte elements,
        /// length 100 gives 8 vectors; the last 4 bytes are read but dropped. All length bytes are
        /// still consumed, so the next tag header lines up.
        /// </summary>
        private unsafe Vector3D[] ReadVectorArray(Stream stream, uint length)
        {
            CheckBufferLength(length);
            var vectors = new Vector3D[length / sizeof(Vector3D)];
            fixed (byte* buffer = _buffer) {
                // ReadAtLeast keeps reading until length bytes have arrived or the stream ends;
                // with throwOnEndOfStream false, it returns short instead of throwing.
                stream.ReadAtLeast(_buffer.AsSpan(0, (int) length), (int) length, false);
                var bufferPtr = (Vector3D*) buffer;
                // Copies the elements out of the pinned buffer one by one, since the next read
                // into _buffer would overwrite them.
                for (var i = 0; i < vectors.Length; i++)
                    vectors[i] = *bufferPtr++;
            }

            return vectors;
        }

        /// <summary>
        /// Same scheme as ReadVectorArray; the element count comes from sizeof(Scale).
        /// </summary>
        private unsafe Scale[] ReadScaleArray(Stream stream, uint length)
        {
            CheckBufferLength(length);
            var scales = new Scale[length / sizeof(Scale)];
            fixed (byte* buffer = _buffer) {
                stream.ReadAtLeast(_buffer.AsSpan(0, (int) length), (int) length, false);
                var bufferPtr = (Scale*) buffer;
                for (var i = 0; i < scales.Length; i++)
                    scales[i] = *bufferPtr++;
            }

            return scales;
        }

        /// <summary>
        /// Same scheme as ReadVectorArray; the element count comes from sizeof(Rotation).
        /// </summary>
        private unsafe Rotation[] ReadRotationArray(Stream stream, uint length)
        {
            CheckBufferLength(length);
            var rotations = new Rotation[length / sizeof(Rotation)];
            fixed (byte* buffer = _buffer) {
                stream.ReadAtLeast(_buffer.AsSpan(0, (int) length), (int) length, false);
                var bufferPtr = (Rotation*) buffer;
                for (var i = 0; i < rotations.Length; i++)
                    rotations[i] = *bufferPtr++;
            }

            return rotations;
        }

        /// <summary>
        /// Same scheme as ReadVectorArray; the element count comes from sizeof(Matrix4D).
        /// </summary>
        private unsafe Matrix4D[] ReadMatrixArray(Stream stream, uint length)
        {
            CheckBufferLength(length);
            var matrices = new Matrix4D[length / sizeof(Matrix4D)];
            fixed (byte* buffer = _buffer) {
                stream.ReadAtLeast(_buffer.AsSpan(0, (int) length), (int) length, false);
                var bufferPtr = (Matrix4D*) buffer;
                for (var i = 0; i < matrices.Length; i++)
                    matrices[i] = *bufferPtr++;
            }

            return matrices;
        }

        /// <summary>
        /// Unlike the array readers, this allocates a fresh array of exactly length bytes, so its
        /// payload is not limited by _buffer. Stream.Read may return fewer bytes than asked, hence
        /// the loop. A return of 0 means end of stream, and the unread tail of the array stays
        /// zero.
        /// </summary>
        private byte[] ReadData(Stream stream, uint length)
        {
            var buffer = new byte[length];
            var offset = 0;
            while (offset < (int) length)
            {
                var read = stream.Read(buffer, offset, (int) length - offset);
                if (read == 0)
                    break;
                offset += read;
            }
            return buffer;
        }
    }
}

/*
 * Builds the render buffers for each vertex layout and the batches that draw through them. For
 * every layout in the render-support list it creates dynamic vertex buffers and a 16-bit index
 * buffer. It uses mapped writers when the device can map buffer ranges and copying writers
 * otherwise, and files the quad and primitive render buffers under the layout's IntType. A
 * BatchStateManager over the Position2DColorTexture quad buffer then feeds the quad, mesh and 3D
 * batches; with instancing, per-instance buffers are added and QuadBatch switches to the instanced
 * batch.
 */
using System;
using System.Collections.Generic;
using Evtero.Graphics.Batching;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;
using Evtero.Utils;
using static Evtero.Graphics.VertexLayout.LayoutDescription;

namespace Evtero.Graphics {
    public class RenderContext : Disposable {
        public const int VertexMiddleCapacity = 2000;
        /// <summary>
        /// 65536 / 6 = 10922 by integer division. 10922 × 6 = 65532 indices fit in IndexCapacity,
        /// and the 10922 × 4 = 43688 vertices of the large buffers stay addressable by 16-bit
        /// indices.
        /// </summary>
        public const int VertexMaxCapacity = (ushort.MaxValue + 1) / 6;
        public const int VertexMinCapacity = 500;
        /// <summary>
        /// Each index buffer holds 65536 unsigned-short indices.
        /// </summary>
        private const int IndexCapacity = ushort.MaxValue + 1;

        /// <summary>
        /// Custom batches are stored as plain objects; the index returned at registration is the
        /// only way to get one back.
        /// </summary>
        private readonly List<object> _customBatch;

        public readonly BatchStateManager BatchStateManager;

        public readonly IDeviceContext DeviceContext;

        public readonly IGraphicsDevice GraphicsDevice;

        public readonly InstancedQuadBatch InstanceBasedQuadBatch;

        public readonly IPrimitiveRenderBuffer[] PrimitiveRenderBuffers;

        public readonly IQuadBatch QuadBatch;

        public readonly IMeshBatch MeshBatch;
        public readonly MeshBatch3D MeshBatch3D;
        public readonly QuadBatch3D QuadBatch3D;

        public readonly IQuadRenderBuffer[] QuadInstancedRenderBuffers;

        public readonly IQuadRenderBuffer[] QuadRenderBuffers;

        public readonly QuadBatch VertexBasedQuadBatch;

        public readonly IRenderObjectBuffer RenderObjectBuffer;

        public RenderContext(RenderSupport renderSupport, IDeviceContext deviceContext,
            GraphicsDeviceCapabilities capabilities) {
            _customBatch = new List<object>(3);

            GraphicsDevice = renderSupport.GraphicsDevice;

            DeviceContext = deviceContext;

            // Count is LayoutDescription's static Count. The arrays are indexed by IntType, and
            // slots for layouts not in the lists stay null.
            int layoutCount = Count;

            QuadRenderBuffers = new IQuadRenderBuffer[layoutCount];
            PrimitiveRenderBuffers = new IPrimitiveRenderBuffer[layoutCount];
            QuadInstancedRenderBuffers = new IQuadRenderBuffer[layoutCount];

            RenderObjectBuffer = new RenderObjectBuffer(renderSupport, DeviceContext);

            var layoutDescriptions = renderSupport.RenderBufferLayouts.Items;
            // With range mapping, each layout gets a single 43688-element vertex buffer behind a
            // MapBufferWriter, and the layout's quad and primitive render buffers share that
            // writer, and so the same buffer.
            if ((capabilities & GraphicsDeviceCapabilities.MapBufferRange) != 0) {
                for (int i = 0; i < layoutDescriptions.Count; i++) {
                    var description = layoutDescriptions[i];
                    int stride = description.Slots[0].Stride;

                    var vertexBuffer = GraphicsDevice.CreateVertexBuffer(stride, VertexMaxCapacity * 4,
                        BufferUsage.Dynamic, IntPtr.Zero);
                    IBufferWriter directBufferWriter =
                        new MapBufferWriter(GraphicsDevice, DeviceContext, vertexBuffer);

                    var indexBuffer = GraphicsDevice.CreateIndexBuffer(IndexSize.UnsignedShort,
                        IndexCapacity, BufferUsage.Dynamic, IntPtr.Zero);
                    IBufferWriter indexBufferWriter =
                        new MapBufferWriter(GraphicsDevice, DeviceContext, indexBuffer);

                    QuadRenderBuffers[description.IntType] =
                        new QuadRenderBuffer(renderSupport, DeviceContext, description, directBufferWriter);
                    PrimitiveRenderBuffers[description.IntType] = new PrimitiveRenderBuffer(renderSupport,
                        DeviceContext, description, indexBufferWriter, directBufferWriter);
                }
            }
            else {
                // Without range mapping, three vertex buffers of 2000, 8000 and 43688 elements go
                // to a SmartCopyBufferWriter and indices go through a CopyBufferWriter; the vertex
                // writer is again shared by the quad and primitive buffers.
                for (int i = 0; i < layoutDescriptions.Count; i++) {
                    var description = layoutDescriptions[i];
                    int stride = description.Slots[0].Stride;

                    var smallVertexBuffer = GraphicsDevice.CreateVertexBuffer(stride, VertexMiddleCapacity,
                        BufferUsage.Dynamic, IntPtr.Zero);
                    var middleVertexBuffer = GraphicsDevice.CreateVertexBuffer(stride, 2000 * 4,
                        BufferUsage.Dynamic, IntPtr.Zero);
                    var largeVertexBuffer = GraphicsDevice.CreateVertexBuffer(stride,
                        VertexMaxCapacity * 4, BufferUsage.Dynamic, IntPtr.Zero);
                    IBufferWriter directBufferWriter = new SmartCopyBufferWriter(DeviceContext, smallVertexBuffer,
                        middleVertexBuffer, largeVertexBuffer);

                    var indexBuffer = GraphicsDevice.CreateIndexBuffer(IndexSize.UnsignedShort,
                        IndexCapacity, BufferUsage.Dynamic, IntPtr.Zero);
                    IBufferWriter indexBufferWriter = new CopyBufferWriter(DeviceContext, indexBuffer);

                    QuadRenderBuffers[description.IntType] =
                        new QuadRenderBuffer(renderSupport, DeviceContext, description, directBufferWriter);
                    PrimitiveRenderBuffers[description.IntType] = new PrimitiveRenderBuffer(renderSupport,
                        DeviceContext, description, indexBufferWriter, directBufferWriter);
                }
            }

            // This must come after the loops because it takes the Position2DColorTexture quad
            // buffer, which is null unless that layout is among RenderBufferLayouts; every batch
            // below shares this manager.
            BatchStateManager = new BatchStateManager(this,
                QuadRenderBuffers[LayoutPosition2DColorTexture.Description.IntType]);

            VertexBasedQuadBatch = new QuadBatch(BatchStateManager);
            MeshBatch = new MeshBatch(BatchStateManager);
            MeshBatch3D = new MeshBatch3D(BatchStateManager);
            // Vertex-based quads are the default, and the instancing branch replaces them.
            QuadBatch = VertexBasedQuadBatch;

            QuadBatch3D = new QuadBatch3D(BatchStateManager);
            if ((capabilities & GraphicsDeviceCapabilities.Instancing) != 0) {
                var instancedDescriptions = renderSupport.InstancedRenderBufferLayouts.Items;
                for (int i = 0; i < instancedDescriptions.Count; i++) {
                    var description = instancedDescriptions[i];
                    // Slot 1 sizes these buffers, and the capacities of 500, 2000 and 10922 carry
                    // no ×4 factor, unlike the per-layout vertex buffers above.
                    int stride = description.Slots[1].Stride;

                    var smallVertexBuffer = GraphicsDevice.CreateVertexBuffer(stride, VertexMinCapacity,
                        BufferUsage.Dynamic, IntPtr.Zero);
                    var middleVertexBuffer = GraphicsDevice.CreateVertexBuffer(stride, VertexMiddleCapacity,
                        BufferUsage.Dynamic, IntPtr.Zero);
                    var largeVertexBuffer = GraphicsDevice.CreateVertexBuffer(stride, VertexMaxCapacity,
                        BufferUsage.Dynamic, IntPtr.Zero);

                    var directBufferWriter = new SmartCopyBufferWriter(DeviceContext, smallVertexBuffer,
                        middleVertexBuffer, largeVertexBuffer);

                    QuadInstancedRenderBuffers[description.IntType] =
                        new InstancedQuadRenderBuffer(renderSupport, DeviceContext, description,
                            directBufferWriter);
                }

                InstanceBasedQuadBatch = new InstancedQuadBatch(BatchStateManager);
                QuadBatch = InstanceBasedQuadBatch;
            }
        }

        /// <summary>
        /// This throws if index is out of range and throws InvalidCastException if the registered
        /// object is not a T.
        /// </summary>
        public T GetCustomBatch<T>(int index) where T : class {
            return (T) _customBatch[index];
        }

        /// <summary>
        /// The result is the object's 0-based position in registration order; registering the same
        /// object twice gives it two indices.
        /// </summary>
        public int RegisterCustomBatch(object customBatch) {
            _customBatch.Add(customBatch);

            return _customBatch.Count - 1;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The null checks skip layouts that were never created, including every instanced
                // slot when instancing is unsupported.
                for (int i = 0; i < QuadRenderBuffers.Length; i++) {
                    if (QuadRenderBuffers[i] != null) {
                        QuadRenderBuffers[i].Dispose();
                    }
                }

                for (int i = 0; i < PrimitiveRenderBuffers.Length; i++) {
                    if (PrimitiveRenderBuffers[i] != null) {
                        PrimitiveRenderBuffers[i].Dispose();
                    }
                }

                for (int i = 0; i < QuadInstancedRenderBuffers.Length; i++) {
                    if (QuadInstancedRenderBuffers[i] != null) {
                        QuadInstancedRenderBuffers[i].Dispose();
                    }
                }
            }
        }
    }
}

/*
 * Defines the commands that DeferredContext records and CommandsExecutor plays back, the creator
 * structs that ObjectPool uses to build fresh commands, and CommandPool, which groups one pool per
 * command kind. Each command constructor passes a fixed integer type that CommandsExecutor uses to
 * pick both its executor and its free routine. Commands are taken from CommandPool while
 * recording, filled field by field, and returned to the pool of their own kind once the list has
 * been executed.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using Evtero.Utils;

namespace Evtero.Graphics.Deferred
{
    /// <summary>
    /// Each creator returns a new default-constructed command; ObjectPool takes the creator as a
    /// type argument alongside the command type.
    /// </summary>
    public struct ClearCreator : ICreator<ClearCommand>
    {
        public ClearCommand Create() => new();
    }

    public struct SetDataCreator : ICreator<SetDataCommand>
    {
        public SetDataCommand Create() => new();
    }

    public struct SetSubDataCreator : ICreator<SetSubDataCommand>
    {
        public SetSubDataCommand Create() => new();
    }

    public struct DrawCreator : ICreator<DrawCommand>
    {
        public DrawCommand Create() => new();
    }

    public struct DrawIndexedCreator : ICreator<DrawIndexedCommand>
    {
        public DrawIndexedCommand Create() => new();
    }

    public struct DrawIndexedInstancedCreator : ICreator<DrawIndexedInstancedCommand>
    {
        public DrawIndexedInstancedCommand Create() => new();
    }

    public struct MapCreator : ICreator<MapCommand>
    {
        public MapCommand Create() => new();
    }

    public struct SetProgramDataCreator : ICreator<SetProgramDataCommand>
    {
        public SetProgramDataCommand Create() => new();
    }

    /// <summary>
    /// One instance is shared through SharedPools, so the context that allocates commands and the
    /// executor that frees them use the same pools.
    /// </summary>
    public class CommandPool
    {
        private readonly ObjectPool<ClearCommand, ClearCreator> _clearPool;
        private readonly ObjectPool<SetDataCommand, SetDataCreator> _setDataPool;
        private readonly ObjectPool<SetSubDataCommand, SetSubDataCreator> _setSubDataPool;
        private readonly ObjectPool<DrawCommand, DrawCreator> _drawPool;
        private readonly ObjectPool<DrawIndexedCommand, DrawIndexedCreator> _drawIndexedPool;

        private readonly ObjectPool<DrawIndexedInstancedCommand, DrawIndexedInstancedCreator>
            _drawIndexedInstancedPool;

        private readonly ObjectPool<MapCommand, MapCreator> _mapPool;
        private readonly ObjectPool<SetProgramDataCommand, SetProgramDataCreator> _setProgramDataPool;
        private readonly ObjectPool<TextureDataCommand, TextureDataCreator> _textureDataPool;
        private readonly ObjectPool<TextureSubDataCommand, TextureSubDataCreator> _textureSubDataPool;
        private readonly ObjectPool<GenerateMipsCommand, GenerateMipsCreator> _generateMipsPool;

        /// <summary>
        /// Each pool, one a command type, is given the same capacity.
        /// </summary>
        public CommandPool(int capacity)
        {
            _clearPool = new ObjectPool<ClearCommand, ClearCreator>(capacity);
            _setDataPool = new ObjectPool<SetDataCommand, SetDataCreator>(capacity);
            _setSubDataPool = new ObjectPool<SetSubDataCommand, SetSubDataCreator>(capacity);
            _drawPool = new ObjectPool<DrawCommand, DrawCreator>(capacity);
            _drawIndexedPool = new ObjectPool<DrawIndexedCommand, DrawIndexedCreator>(capacity);
            _drawIndexedInstancedPool = new ObjectPool<DrawIndexedInstancedCommand, DrawIndexedInstancedCreator>(capacity);
            _mapPool = new ObjectPool<MapCommand, MapCreator>(capacity);
            _setProgramDataPool = new ObjectPool<SetProgramDataCommand, SetProgramDataCreator>(capacity);
            _textureDataPool = new ObjectPool<TextureDataCommand, TextureDataCreator>(capacity);
            _textureSubDataPool = new ObjectPool<TextureSubDataCommand, TextureSubDataCreator>(capacity);
            _generateMipsPool = new ObjectPool<GenerateMipsCommand, GenerateMipsCreator>(capacity);
        }

        /// <summary>
        /// Each Alloc has a matching Free for the same kind; CommandsExecutor chooses the Free
        /// method by the command's integer type, so a command always returns to the pool it came
        /// from.
        /// </summary>
        public ClearCommand AllocClear() => _clearPool.Alloc();

        public void FreeClear(ClearCommand command) => _clearPool.Free(command);

        public SetDataCommand AllocSetData() => _setDataPool.Alloc();

        public void FreeSetData(SetDataCommand command) => _setDataPool.Free(command);

        public SetSubDataCommand AllocSetSubData() => _setSubDataPool.Alloc();

        public void FreeSetSubData(SetSubDataCommand command) => _setSubDataPool.Free(command);

        public DrawCommand AllocDraw() => _drawPool.Alloc();

        public void FreeDraw(DrawCommand command) => _drawPool.Free(command);

        public DrawIndexedCommand AllocDrawIndexed() => _drawIndexedPool.Alloc();

        public void FreeDrawIndexed(DrawIndexedCommand command) => _drawIndexedPool.Free(command);

        public DrawIndexedInstancedCommand AllocDrawIndexedInstanced() => _drawIndexedInstancedPool.Alloc();

        public void FreeDrawIndexedInstanced(DrawIndexedInstancedCommand command) =>
            _drawIndexedInstancedPool.Free(command);

        public MapCommand AllocMap() => _mapPool.Alloc();

        public void FreeMap(MapCommand command) => _mapPool.Free(command);

        public SetProgramDataCommand AllocSetProgramData() => _setProgramDataPool.Alloc();

        public void FreeSetProgramData(SetProgramDataCommand command) => _setProgramDataPool.Free(command);

        public TextureDataCommand AllocTextureData() => _textureDataPool.Alloc();

        public void FreeTextureData(TextureDataCommand command) => _textureDataPool.Free(command);

        public TextureSubDataCommand AllocTextureSubData() => _textureSubDataPool.Alloc();

        public void FreeTextureSubData(TextureSubDataCommand command) => _textureSubDataPool.Free(command);

        public GenerateMipsCommand AllocGenerateMips() => _generateMipsPool.Alloc();

        public void FreeGenerateMips(GenerateMipsCommand command) => _generateMipsPool.Free(command);
    }

    /// <summary>
    /// The integer type picks the executor and free delegates by array index, so it must stay
    /// below CommandType.Count and match the tables in CommandsExecutor.
    /// </summary>
    public abstract class AbstractCommand : AbstractItem
    {
        protected AbstractCommand(int type) : base(type)
        {
        }
    }

    /// <summary>
    /// Type 0. The render target is copied from the recording context, and ExecuteClear sets it
    /// before clearing, so the clear lands on the target that was current when Clear was called.
    /// </summary>
    public class ClearCommand : AbstractCommand
    {
        public RenderTarget2D RenderTarget2D;
        public ClearPlane ClearPlane;
        public Color Color;
        public float Depth;
        public int Stencil;

        public ClearCommand() : base(0)
        {
        }
    }

    /// <summary>
    /// BufferHandle refers to BufferPool memory holding a copy of the caller's bytes, and Count is
    /// that copy's size in bytes; CommandsExecutor releases the handle when it frees the command.
    /// </summary>
    public abstract class AbstractDataCommand : AbstractCommand
    {
        public BufferHandle BufferHandle;
        public int Count;

        protected AbstractDataCommand(int type) : base(type)
        {
        }
    }

    /// <summary>
    /// Type 1: uploads Count bytes from the handle into Buffer.
    /// </summary>
    public class SetDataCommand : AbstractDataCommand
    {
        public DataBuffer Buffer;

        public SetDataCommand() : base(1)
        {
        }
    }

    /// <summary>
    /// Type 2: Offset and Count are passed unchanged to the device context's SetSubData with the
    /// copied bytes.
    /// </summary>
    public class SetSubDataCommand : AbstractDataCommand
    {
        public int Offset;
        public DataBuffer Buffer;

        public SetSubDataCommand() : base(2)
        {
        }
    }

    /// <summary>
    /// Type 7: the target is a program rather than a data buffer, so it has no Buffer field.
    /// </summary>
    public class SetProgramDataCommand : AbstractDataCommand
    {
        public AbstractProgram Program;

        public SetProgramDataCommand() : base(7)
        {
        }
    }

    /// <summary>
    /// Type 6: ExecuteMap ignores Count and uploads Buffer.Size bytes, matching the Buffer.Size
    /// bytes that Map allocates.
    /// </summary>
    public class MapCommand : AbstractDataCommand
    {
        public DataBuffer Buffer;

        public MapCommand() : base(6)
        {
        }
    }

    /// <summary>
    /// Holds a snapshot of the pipeline state taken when a draw was recorded, so later state
    /// changes on the recording context do not alter draws already queued.
    /// </summary>
    public abstract class AbstractDrawCommand : AbstractCommand
    {
        public RenderTarget2D RenderTarget2D;
        public ProjectionState ProjectionState;
        public BlendState BlendState;
        /// <summary>
        /// A pooled copy made per draw by DeferredContext.Draw and returned to its pool when the
        /// command is freed.
        /// </summary>
        public RasterizerContext RasterizerContext;
        public DepthStencilState DepthStencilState;
        public PrimitiveType PrimitiveType;
        public IndexBufferView IndexBufferView;
        public AbstractProgram Program;
        public LayoutDescription LayoutDescription;
        /// <summary>
        /// The arrays are created once per command object, so a pooled command reuses them; Draw
        /// overwrites all eight texture and sampler slots each time.
        /// </summary>
        public readonly Texture[] Textures;
        public readonly SamplerState[] SamplerStates;
        public readonly VertexBufferView[] VertexBufferView;
        /// <summary>
        /// Only the first VertexBufferCount entries are meaningful, and it must not exceed the two
        /// slots allocated below.
        /// </summary>
        public int VertexBufferCount;

        protected AbstractDrawCommand(int type) : base(type)
        {
            // Eight slots match the eight-slot texture and sampler arrays of DeferredContext, and
            // ExecuteAbstractDraw copies all eight.
            Textures = new Texture[8];
            SamplerStates = new SamplerState[8];
            VertexBufferView = new VertexBufferView[2];
        }
    }

    /// <summary>
    /// Type 3: a non-indexed draw starting at StartVertex.
    /// </summary>
    public class DrawCommand : AbstractDrawCommand
    {
        public int StartVertex;
        public int PrimitiveCount;

        public DrawCommand() : base(3)
        {
        }
    }

    /// <summary>
    /// Type 4: an indexed draw using the captured IndexBufferView.
    /// </summary>
    public class DrawIndexedCommand : AbstractDrawCommand
    {
        public int StartIndex;
        public int PrimitiveCount;

        public DrawIndexedCommand() : base(4)
        {
        }
    }

    /// <summary>
    /// Type 5: an indexed draw repeated InstanceCount times.
    /// </summary>
    public class DrawIndexedInstancedCommand : AbstractDrawCommand
    {
        public int StartIndex;
        public int PrimitiveCountPerInstance;
        public int InstanceCount;

        public DrawIndexedInstancedCommand() : base(5)
        {
        }
    }
}

/*
 * Plays back recorded command lists on a device context and then returns every command, and the
 * memory it holds, to the shared pools. The constructor builds two delegate tables indexed by a
 * command's integer type, one to execute and one to free each kind. A list must be executed before
 * it is freed: freeing releases the copied data and the pooled rasterizer contexts that the
 * executors read. Draw commands leave their state set on the context, so later commands in the
 * same list run with it.
 */
using System;
using System.Collections.Generic;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Utils;

namespace Evtero.Graphics.Deferred
{
    public class CommandsExecutor
    {
        private readonly CommandPool _commandPool;
        private readonly ObjectPool<CommandList, CommandListCreator> _commandListPool;
        private readonly ObjectPool<RasterizerContext, RasterizerContextCreator> _rasterizerContextPool;
        private readonly BufferPool _bufferPool;

        /// <summary>
        /// Indexed by AbstractCommand.IntType, with one entry per command kind up to
        /// CommandType.Count.
        /// </summary>
        private readonly Action<IDeviceContext, AbstractCommand>[] _commandsExecutors;
        private readonly Action<AbstractCommand>[] _commandsFree;

        public CommandsExecutor(SharedPools sharedPools)
        {
            _commandPool = sharedPools.CommandPool;
            _commandListPool = sharedPools.CommandListPool;
            _rasterizerContextPool = sharedPools.RasterizerContextPool;
            _bufferPool = sharedPools.BufferPool;

            // Slots 0 to 7 must match the type values passed in the command constructors; a slot
            // left unset would throw NullReferenceException when a command of that type is
            // dispatched.
            _commandsExecutors = new Action<IDeviceContext, AbstractCommand>[CommandType.Count];
            _commandsExecutors[0] = ExecuteClear;
            _commandsExecutors[1] = ExecuteSetData;
            _commandsExecutors[2] = ExecuteSetSubData;
            _commandsExecutors[3] = ExecuteDraw;
            _commandsExecutors[4] = ExecuteDrawIndexed;
            _commandsExecutors[5] = ExecuteDrawIndexedInstanced;
            _commandsExecutors[6] = ExecuteMap;
            _commandsExecutors[7] = ExecuteSetProgramData;
            _commandsExecutors[CommandType.TextureData] = ExecuteTextureData;
            _commandsExecutors[CommandType.TextureSubData] = ExecuteTextureSubData;
            _commandsExecutors[CommandType.GenerateMips] = ExecuteGenerateMips;

            // Built with the same indices as the executor table, so each kind is released in the
            // way that matches what its recording allocated.
            _commandsFree = new Action<AbstractCommand>[CommandType.Count];
            _commandsFree[0] = FreeClear;
            _commandsFree[1] = FreeSetData;
            _commandsFree[2] = FreeSetSubData;
            _commandsFree[3] = FreeDraw;
            _commandsFree[4] = FreeDrawIndexed;
            _commandsFree[5] = FreeDrawIndexedInstanced;
            _commandsFree[6] = FreeMap;
            _commandsFree[7] = FreeSetProgramData;
            _commandsFree[CommandType.TextureData] = FreeTextureData;
            _commandsFree[CommandType.TextureSubData] = FreeTextureSubData;
            _commandsFree[CommandType.GenerateMips] = FreeGenerateMips;
        }

        /// <summary>
        /// Commands run in recording order, so a clear or upload recorded before a draw takes
        /// effect before it.
        /// </summary>
        public void ExecuteCommandList(IDeviceContext context, CommandList commandList)
        {
            IReadOnlyList<AbstractCommand> commands = commandList.Commands;
            for (int i = 0; i < commands.Count; i++)
            {
                AbstractCommand command = commands[i];
                _commandsExecutors[command.IntType](context, command);
            }
        }

        /// <summary>
        /// After this call the list and its commands belong to the pools again and must not be
        /// executed.
        /// </summary>
        public void FreeCommandList(CommandList commandList)
        {
            IReadOnlyList<AbstractCommand> commands = commandList.Commands;

            for (int i = 0; i < commands.Count; i++)
            {
                AbstractCommand command = commands[i];
                _commandsFree[command.IntType](command);
            }

            // The list is emptied before it goes back, so a list later taken from the pool does
            // not carry old commands.
            commandList.Clear();
            _commandListPool.Free(commandList);
        }

        private void FreeClear(AbstractCommand command) => _commandPool.FreeClear((ClearCommand) command);

        private void FreeSetData(AbstractCommand command)
        {
            SetDataCommand setDataCommand = (SetDataCommand) command;
            // Releases the copy made while recording, which ExecuteSetData has already uploaded.
            _bufferPool.Free(ref setDataCommand.BufferHandle);
            _commandPool.FreeSetData(setDataCommand);
        }

        private void FreeSetSubData(AbstractCommand command)
        {
            SetSubDataCommand setDataCommand = (SetSubDataCommand) command;
            _bufferPool.Free(ref setDataCommand.BufferHandle);
            _commandPool.FreeSetSubData(setDataCommand);
        }

        private void FreeSetProgramData(AbstractCommand command)
        {
            SetProgramDataCommand setDataCommand = (SetProgramDataCommand) command;
            _bufferPool.Free(ref setDataCommand.BufferHandle);
            _commandPool.FreeSetProgramData(setDataCommand);
        }

        private void FreeTextureData(AbstractCommand command)
        {
            TextureDataCommand textureDataCommand = (TextureDataCommand) command;
            // A level made without data took no memory.
            if (textureDataCommand.BufferHandle.Pointer != IntPtr.Zero)
                _bufferPool.Free(ref textureDataCommand.BufferHandle);
            // The handle and texture references are cleared before pooling, so the pooled command
            // does not keep textures reachable.
            textureDataCommand.BufferHandle = default;
            textureDataCommand.Texture2D = null;
            textureDataCommand.TextureCube = null;
            _commandPool.FreeTextureData(textureDataCommand);
        }

        private void FreeTextureSubData(AbstractCommand command)
        {
            TextureSubDataCommand textureSubDataCommand = (TextureSubDataCommand) command;
            _bufferPool.Free(ref textureSubDataCommand.BufferHandle);
            textureSubDataCommand.Texture2D = null;
            _commandPool.FreeTextureSubData(textureSubDataCommand);
        }

        /// <summary>
        /// Generating mips records no data, so only the texture reference needs clearing.
        /// </summary>
        private void FreeGenerateMips(AbstractCommand command)
        {
            GenerateMipsCommand generateMipsCommand = (GenerateMipsCommand) command;
            generateMipsCommand.Texture = null;
            _commandPool.FreeGenerateMips(generateMipsCommand);
        }

        private void FreeMap(AbstractCommand command)
        {
            MapCommand mapCommand = (MapCommand) command;
            _bufferPool.Free(ref mapCommand.BufferHandle);
            _commandPool.FreeMap(mapCommand);
        }

        /// <summary>
        /// Draw commands hold no BufferPool memory; only the per-draw rasterizer copy goes back to
        /// its pool.
        /// </summary>
        private void FreeDraw(AbstractCommand command)
        {
            DrawCommand drawCommand = (DrawCommand) command;
            _rasterizerContextPool.Free(drawCommand.RasterizerContext);
            _commandPool.FreeDraw(drawCommand);
        }

        private void FreeDrawIndexed(AbstractCommand command)
        {
            DrawIndexedCommand drawIndexedCommand = (DrawIndexedCommand) command;
            _rasterizerContextPool.Free(drawIndexedCommand.RasterizerContext);
            _commandPool.FreeDrawIndexed(drawIndexedCommand);
        }

        private void FreeDrawIndexedInstanced(AbstractCommand command)
        {
            DrawIndexedInstancedCommand drawIndexedInstancedCommand = (DrawIndexedInstancedCommand) command;
            _rasterizerContextPool.Free(drawIndexedInstancedCommand.RasterizerContext);
            _commandPool.FreeDrawIndexedInstanced(drawIndexedInstancedCommand);
        }

        private void ExecuteClear(IDeviceContext context, AbstractCommand command)
        {
            ClearCommand clearCommand = (ClearCommand) command;
            // The recorded target is set first, so the clear applies to it rather than to whatever
            // an earlier command left current.
            context.SetRenderTarget(clearCommand.RenderTarget2D);
            context.Clear(clearCommand.ClearPlane, clearCommand.Color, clearCommand.Depth, clearCommand.Stencil);
        }

        private void ExecuteSetData(IDeviceContext context, AbstractCommand command)
        {
            SetDataCommand setDataCommand = (SetDataCommand) command;
            context.SetData(setDataCommand.Buffer, setDataCommand.Count, setDataCommand.BufferHandle.Pointer);
        }

        private void ExecuteSetSubData(IDeviceContext context, AbstractCommand command)
        {
            SetSubDataCommand setSubDataCommand = (SetSubDataCommand) command;

            context.SetSubData(setSubDataCommand.Buffer, setSubDataCommand.Offset, setSubDataCommand.Count,
                setSubDataCommand.BufferHandle.Pointer);
        }

        private void ExecuteSetProgramData(IDeviceContext context, AbstractCommand command)
        {
            SetProgramDataCommand setProgramDataCommand = (SetProgramDataCommand) command;
            context.SetData(setProgramDataCommand.Program, setProgramDataCommand.Count,
                setProgramDataCommand.BufferHandle.Pointer);
        }

        /// <summary>
        /// A non-null TextureCube selects the cube face upload, otherwise the 2D path is taken;
        /// when the level was recorded without data, CopyData left a default handle and its pointer
        /// is passed on.
        /// </summary>
        private void ExecuteTextureData(IDeviceContext context, AbstractCommand command)
        {
            TextureDataCommand textureDataCommand = (TextureDataCommand) command;
            if (textureDataCommand.TextureCube != null)
                context.SetData(textureDataCommand.TextureCube, textureDataCommand.BufferHandle.Pointer,
                    textureDataCommand.Face, textureDataCommand.Level);
            else
                context.SetData(textureDataCommand.Texture2D, textureDataCommand.BufferHandle.Pointer,
                    textureDataCommand.Level);
        }

        private void ExecuteTextureSubData(IDeviceContext context, AbstractCommand command)
        {
            TextureSubDataCommand textureSubDataCommand = (TextureSubDataCommand) command;
            context.SetSubData(textureSubDataCommand.Texture2D, textureSubDataCommand.BufferHandle.Pointer,
                textureSubDataCommand.Level, textureSubDataCommand.X, textureSubDataCommand.Y,
                textureSubDataCommand.Width, textureSubDataCommand.Height);
        }

        private void ExecuteGenerateMips(IDeviceContext context, AbstractCommand command)
        {
            context.GenerateMips(((GenerateMipsCommand) command).Texture);
        }

        private void ExecuteMap(IDeviceContext context, AbstractCommand command)
        {
            MapCommand mapCommand = (MapCommand) command;
            // The whole buffer is uploaded because Map reserved Buffer.Size bytes and the caller
            // may have written anywhere in them.
            context.SetData(mapCommand.Buffer, mapCommand.Buffer.Size, mapCommand.BufferHandle.Pointer);
        }

        private void ExecuteDraw(IDeviceContext context, AbstractCommand command)
        {
            DrawCommand drawCommand = (DrawCommand) command;
            ExecuteAbstractDraw(context, drawCommand);
            context.DrawPrimitives(drawCommand.StartVertex, drawCommand.PrimitiveCount);
        }

        private void ExecuteDrawIndexed(IDeviceContext context, AbstractCommand command)
        {
            DrawIndexedCommand drawIndexedCommand = (DrawIndexedCommand) command;
            ExecuteAbstractDraw(context, drawIndexedCommand);
            context.DrawIndexedPrimitives(drawIndexedCommand.StartIndex, drawIndexedCommand.PrimitiveCount);
        }

        private void ExecuteDrawIndexedInstanced(IDeviceContext context, AbstractCommand command)
        {
            DrawIndexedInstancedCommand drawIndexedInstancedCommand = (DrawIndexedInstancedCommand) command;
            ExecuteAbstractDraw(context, drawIndexedInstancedCommand);

            context.DrawIndexedInstancedPrimitives(drawIndexedInstancedCommand.StartIndex,
                drawIndexedInstancedCommand.PrimitiveCountPerInstance, drawIndexedInstancedCommand.InstanceCount);
        }

        /// <summary>
        /// Restores the snapshot taken at recording time: the render target first, then every
        /// pipeline setting, then all texture and sampler slots.
        /// </summary>
        private void ExecuteAbstractDraw(IDeviceContext context, AbstractDrawCommand command)
        {
            context.SetRenderTarget(command.RenderTarget2D);
            context.BlendState = command.BlendState;
            context.RasterizerContext = command.RasterizerContext;
            context.DepthStencilState = command.DepthStencilState;
            context.ProjectionState = command.ProjectionState;
            context.Indices = command.IndexBufferView;
            context.SetVertexBuffers(command.VertexBufferView, command.VertexBufferCount);
            context.PrimitiveType = command.PrimitiveType;
            context.Program = command.Program;
            context.LayoutDescription = command.LayoutDescription;

            var textures = context.Textures;
            var samplerStates = context.SamplerStates;

            // All eight slots are copied, nulls included, so textures bound by an earlier draw do
            // not carry over; the context's arrays must have at least as many slots.
            for (int i = 0; i < command.Textures.Length; i++)
            {
                textures[i] = command.Textures[i];
                samplerStates[i] = command.SamplerStates[i];
            }
        }
    }
}

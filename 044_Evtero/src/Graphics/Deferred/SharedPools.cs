/*
 * Holds the pools that both the recording context and the executor use, so commands, lists,
 * rasterizer contexts and copied data pass from one to the other. The pools are built once with
 * fixed capacities, and only BufferPool is disposed with this object.
 */
using Evtero.Graphics.States;
using Evtero.Utils;

namespace Evtero.Graphics.Deferred
{
    public struct RasterizerContextCreator : ICreator<RasterizerContext>
    {
        public RasterizerContext Create()
        {
            // A default context is enough because Draw overwrites its state, scissor and viewport
            // before use.
            return new RasterizerContext();
        }
    }
    
    public class SharedPools : Disposable
    {
        public readonly CommandPool CommandPool;
        public readonly ObjectPool<CommandList, CommandListCreator> CommandListPool;
        public readonly ObjectPool<RasterizerContext, RasterizerContextCreator> RasterizerContextPool;
        public readonly BufferPool BufferPool;

        public SharedPools()
        {
            // This capacity goes to each of CommandPool's per-kind pools.
            CommandPool = new CommandPool(100);
            CommandListPool = new ObjectPool<CommandList, CommandListCreator>(10);
            RasterizerContextPool = new ObjectPool<RasterizerContext, RasterizerContextCreator>(5);
            BufferPool = new BufferPool();
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BufferPool.Dispose();
            }
        }
    }
}

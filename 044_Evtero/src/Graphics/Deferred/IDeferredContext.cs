/*
 * A disposable device context with Begin, End, and WaitCommandList, which returns a draw-pass and
 * a render-target-pass CommandList.
 */
using Evtero.Graphics.States;
using System;

namespace Evtero.Graphics.Deferred
{
    public interface IDeferredContext : IDeviceContext, IDisposable
    {
        void Begin();

        void End();

        void WaitCommandList(out CommandList drawPassList, out CommandList renderTargetPassList);
    }
}

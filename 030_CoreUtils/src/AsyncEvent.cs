/*
 * Events whose handlers return tasks; Fire awaits each handler in subscription order, so one
 * finishes before the next starts.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Core.Utils {
    [StructLayout(LayoutKind.Auto)]
    public class AsyncEvent<T> {
        /// <summary>
        /// The no-op initial handler keeps Fired non-null when nobody else has subscribed.
        /// </summary>
        public event System.Func<T, Task> Fired = _ => TaskUtils.CompletedTask;
        public async Task Fire(T t) {
            // A handler's exception propagates out of Fire, skipping the remaining handlers.
            foreach (var async in Fired.GetInvocationList().Cast<System.Func<T, Task>>()) {
                await async(t);
            }
        }
    }

    [StructLayout(LayoutKind.Auto)]
    public class AsyncEvent {
        public event System.Func<Task> Fired = () => TaskUtils.CompletedTask;

        public async Task Fire() {
            foreach (var async in Fired.GetInvocationList().Cast<System.Func<Task>>()) {
                await async();
            }
        }
    }
}

/*
 * Awaiter that always suspends: the continuation after await is passed to the
 * ActionCollectionPass's Add, and GetResult returns nothing.
 */
using System.Runtime.CompilerServices;
using Evtero.Threading;

namespace Evtero.Threading
{
    public struct ActionPassAwaiter : INotifyCompletion
    {
        private readonly ActionCollectionPass _pass;

        public ActionPassAwaiter(ActionCollectionPass pass) => _pass = pass;

        public bool IsCompleted => false;

        public void OnCompleted(System.Action action) => _pass.Add(action);

        public void GetResult()
        {
        }
    }
}

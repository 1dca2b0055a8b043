/*
 * Recycles objects on a locked stack. Alloc pops a pooled object, or asks a struct creator for a
 * new one outside the lock when the stack is empty, and Free pushes objects back without checking
 * capacity or duplicates. The disposable variant disposes whatever is pooled when it is disposed,
 * and leaves objects still handed out untouched.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Utils
{
    public class ObjectPool<TObject, TCreator>
        where TObject : class
        where TCreator : struct, ICreator<TObject>
    {
        /// <summary>
        /// The creator is a struct called through a constrained type parameter, so Create runs
        /// without boxing. The field is not readonly, so any state that Create changes is kept
        /// between calls.
        /// </summary>
        private TCreator _creator;
        protected readonly Stack<TObject> Stack;

        public ObjectPool(int capacity)
        {
            _creator = new TCreator();
            Stack = new Stack<TObject>(capacity);
        }

        public TObject Alloc()
        {
            lock (Stack)
            {
                if (Stack.Count > 0)
                {
                    return Stack.Pop();
                }
            }
            return _creator.Create();
        }

        public void Free(TObject buffer)
        {
            lock (Stack)
            {
                Stack.Push(buffer);
            }
        }

        public void Free(IReadOnlyList<TObject> objects)
        {
            lock (Stack)
            {
                for (var i = 0; i < objects.Count; i++)
                {
                    Stack.Push(objects[i]);
                }
            }
        }
    }

    public class DisposableObjectPool<TObject, TCreator> : ObjectPool<TObject, TCreator>, IDisposable
        where TObject : class, IDisposable
        where TCreator : struct, ICreator<TObject>
    {
        public DisposableObjectPool(int capacity) : base(capacity) {}

        public void Dispose()
        {   
            lock (Stack)
            {
                while (Stack.Count > 0)
                {
                    Stack.Pop().Dispose();                    
                }
            }
        }
    }
}

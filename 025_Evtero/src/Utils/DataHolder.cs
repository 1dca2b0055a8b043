/*
 * Wraps one mutable value of type T behind the untyped IDataHolder view. DataType reports the
 * runtime type of the value rather than T, so it needs non-null data.
 */
using System;

namespace Evtero.Utils
{
    public class DataHolder<T>: IDataHolder
    {
        private T _data;

        public DataHolder(T data)
        {
            _data = data;
        }

        public Type DataType => _data.GetType();

        public object DataObject => _data;

        public T Data
        {
            get => _data;
            set => _data = value;
        }
    }
}

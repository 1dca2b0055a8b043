/*
 * Extends content view with a Close overload that carries a typed result, which is reported
 * through OnClosed.
 */
using System;

namespace ZALVETIA.Common.UserInterface.Popups
{
    public interface IContentViewWithResult<T> : IContentView
    {
        event Action<T> OnClosed;

        void Close(T result);
    }
}

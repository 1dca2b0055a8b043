/*
 * Declares a disposable content view with a root container marked never null, open and close
 * methods, and an event raised once it has opened.
 */
using System;
using JetBrains.Annotations;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Popups
{
    public interface IContentView : IDisposable
    {
        [NotNull]
        ContainerNode Content { get; }

        event Action OnOpened;

        void Open();

        void Close();
    }
}

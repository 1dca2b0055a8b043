using System;
using System.Collections.Generic;
using Evtero.Components;

namespace Evtero.MVC
{
    /// <summary>
    /// The view of one model cell in a scroll view: the components it adds to the content and the
    /// size it takes.
    /// </summary>
    public interface IScrollItem : IDisposable
    {
        IReadOnlyList<GameComponent> Views { get; }
        Size ItemSize { get; }
    }
}

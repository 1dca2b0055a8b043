/*
 * Receives data of one type through SetData; contravariant, so broader outputs fit.
 */
using Evtero.Components;
using Evtero.Events;
using Evtero.Models;
using Evtero.Utils;

namespace Evtero.Scene.Outputs
{
    public interface IOutput<in T>
    {
        void SetData(T data);
    }
}

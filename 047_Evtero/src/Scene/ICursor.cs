/*
 * A covariant cursor exposing its view component and taking a base-line offset.
 */
using Evtero.Components;

namespace Evtero.Scene
{
    public interface ICursor<out T> where T : GameComponent
    {
        T View { get; }
        void SetBaseOffset(int baseLine);
    }
}

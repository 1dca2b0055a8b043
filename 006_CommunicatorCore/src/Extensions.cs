/*
 * Supplies two small helpers. TransformLocalToWorld forwards to the node's CalculateLocalToWorld.
 * FilterEvent calls the callback and then accepts the event, but only when the event is of type T;
 * an event of another type is neither passed on nor accepted.
 */
using System;

using Evtero;
using Evtero.Components;
using Evtero.Events;
using Evtero.Scene.V3;

namespace Communicator.Core
{
    #region Extension Methods For V3 SDK
    public static class SceneObjectExtensions
    {
        public static Vector2D TransformLocalToWorld(this AbstractNode so, Vector2D localPos)
        {
            return so.CalculateLocalToWorld(localPos);
        }
    }
    #endregion Extension Methods For V3 SDK

    public class DelegateHelper
    {
        #region local types for untyped delegates

        public static void FilterEvent<T>(Event e, Action callback) where T : Evtero.Events.Event
        {
            if (e is T)
            {
                callback();
                e.Accept();
            }
        }

        public static void FilterEvent<T>(Event e, Action<T> callback) where T : Evtero.Events.Event
        {
            if (e is T)
            {
                callback((T)e);
                e.Accept();
            }
        }

        #endregion local types for untyped delegates
    }
}

/*
 * Links a built interval action to a reflected component, using the node's reflection info and a
 * member index.
 */
using Evtero.Actions.Interval;
using Evtero.Components;
using System;

namespace Evtero.Scene.Builders.V3
{
    public interface IConnector
    {
        void Connect(AbstractIntervalAction action, IReflectComponent component, in NodeReflectInfo reflectInfo, UInt32 memberIndex);
    }
}

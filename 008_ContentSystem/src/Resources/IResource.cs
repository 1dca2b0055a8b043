/*
 * A loaded value paired with the content node whose usage it holds until disposed.
 */
using System;

namespace ContentSystem.Resources
{
    internal interface IResource<out T> : IDisposable
    {
        T Value { get; }
        ContentNode ContentNode { get; }
    }
}

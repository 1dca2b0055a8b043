/*
 * Holds a node's property holders and method holders for reflection.
 */
using Evtero.Components;

namespace Evtero.Scene.Builders.V3
{
    public struct NodeReflectInfo
    {
        public IPropertyHolder[] PropertyHolder;
        public IMethodHolder[] MethodHolder;
    }
}

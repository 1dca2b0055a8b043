/*
 * Method signature holding a name and an array of parameter type codes.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3
{
    public struct MethodTypeResource
    {
        public string Name;
        public UnsafeArray<int> ParameterTypes;
    }
}

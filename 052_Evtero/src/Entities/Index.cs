/*
 * Pairs a component's slot in entity arrays with its name; only this assembly can construct one.
 */
namespace Evtero.Entities
{
    public struct Index
    {
        public readonly int ComponentIndex;
        public readonly string ComponentName;

        internal Index(int index, string name)
        {
            ComponentIndex = index;
            ComponentName = name;
        }
    }
}

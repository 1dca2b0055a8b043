/*
 * Holds a named animation's iteration count, loop time and a string-keyed dictionary of
 * animations, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace Evtero.Resource.Scene.V1
{
    public class Animation
    {
        public Animation()
        {
            Animations = new Dictionary<string, object>();
        }

        public string Name { get; set; }
        public uint Iterations { get; set; }
        public float LoopTime { get; set; }
        public Dictionary<string, object> Animations { get; set; }
    }
}

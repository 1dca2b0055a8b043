using System;

namespace Slots.Common.Screen
{
    /// <summary>
    /// Binds a node field to the node of the control's scene with this id when the control initializes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AutoBindAttribute : Attribute
    {
        public string Id { get; }

        /// <summary>
        /// The control fails to initialize when the node is missing.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// The node's state-machine events are also sent on to the nodes beneath it.
        /// </summary>
        public bool Propagate { get; set; }

        public AutoBindAttribute(string id)
        {
            Id = id;
        }
    }
}

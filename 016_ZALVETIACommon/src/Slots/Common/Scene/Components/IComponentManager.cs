using System;
using Evtero.Components;

namespace Slots.Common.Scene.Components
{
    /// <summary>
    /// How a component is shown on top of the screen: flags.
    /// </summary>
    [Flags]
    public enum Mode
    {
        Normal = 0,
        Modal = 1,
        Log = 2,
        Unique = 4,
        /// <summary>
        /// Shown over everything, one at a time, and logged.
        /// </summary>
        Forced = Log | Unique
    }

    /// <summary>
    /// The options a component is added with.
    /// </summary>
    public class ComponentOption
    {
        public Mode Mode { get; set; }
    }

    /// <summary>
    /// Adds components to the top of the screen and takes them off again.
    /// </summary>
    public interface IComponentManager
    {
        void Add(GameComponent component, ComponentOption option);

        void Remove(GameComponent component);
    }
}

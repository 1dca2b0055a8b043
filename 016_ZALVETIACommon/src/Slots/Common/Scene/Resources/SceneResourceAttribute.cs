using System;

namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// Names the scene resource (an .object file of the content) that a control is built from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SceneResourceAttribute : Attribute
    {
        public string RootResourceName { get; }

        public SceneAspect Aspect { get; }

        public AsyncStates AsyncState { get; }

        /// <summary>
        /// Whether the loaded scene may be cached and shared by the next control of this type.
        /// </summary>
        public bool Cacheable { get; }

        public SceneResourceAttribute(string rootResourceName, SceneAspect aspect = SceneAspect.Default)
        {
            RootResourceName = rootResourceName;
            Aspect = aspect;
            AsyncState = AsyncStates.None;
            Cacheable = true;
        }

        public SceneResourceAttribute(string rootResourceName, AsyncStates asyncState, bool cacheable = true)
        {
            RootResourceName = rootResourceName;
            Aspect = SceneAspect.Default;
            AsyncState = asyncState;
            Cacheable = cacheable;
        }

        /// <summary>
        /// The resource name with its placeholders ({1}, {2}, ...) filled from the arguments in order.
        /// </summary>
        public virtual string GetResourceName(params object[] args)
        {
            string name = RootResourceName;
            if (args == null)
            {
                return name;
            }
            for (int i = 0; i < args.Length; i++)
            {
                name = name.Replace("{" + (i + 1) + "}", Convert.ToString(args[i], System.Globalization.CultureInfo.InvariantCulture));
            }
            return name;
        }
    }
}

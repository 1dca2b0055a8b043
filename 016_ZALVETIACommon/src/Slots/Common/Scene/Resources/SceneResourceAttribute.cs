using System;
using System.Text.RegularExpressions;

namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// Names the scene resource (an .object file of the content) that a control is built from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SceneResourceAttribute : Attribute
    {
        private static readonly Regex Placeholder = new Regex(@"\{[^{}]*\}");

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
        /// The resource name with its placeholders filled from the arguments in order: each
        /// placeholder, numbered ({1}, {2}, ...) or named ({InfinityCommon}, {Coin}), takes the next
        /// argument; one that no argument is left for stays.
        /// </summary>
        public virtual string GetResourceName(params object[] args)
        {
            int next = 0;
            return Placeholder.Replace(RootResourceName, match => args != null && next < args.Length
                ? Convert.ToString(args[next++], System.Globalization.CultureInfo.InvariantCulture)
                : match.Value);
        }
    }
}

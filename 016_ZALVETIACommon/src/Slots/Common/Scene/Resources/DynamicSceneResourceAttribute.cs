using System;
using System.Text.RegularExpressions;

namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// A scene resource that comes with the remote assets: "{Bundle}/path.object" names the bundle
    /// the path is found in (the first argument, as the placeholders are filled for
    /// SceneResourceAttribute; with none, the bundle that the placeholder names).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DynamicSceneResourceAttribute : SceneResourceAttribute
    {
        private static readonly Regex BundlePattern = new Regex(@"^\{([^{}]*)\}/");

        public DynamicSceneResourceAttribute(string rootResourceName, SceneAspect aspect = SceneAspect.Default)
            : base(rootResourceName, aspect)
        {
        }

        public DynamicSceneResourceAttribute(string rootResourceName, AsyncStates asyncState, bool cacheable = true)
            : base(rootResourceName, asyncState, cacheable)
        {
        }

        /// <summary>
        /// The bundle's folder and the path inside it, with the placeholders filled.
        /// </summary>
        public override string GetResourceName(params object[] args)
        {
            return BundlePattern.Replace(base.GetResourceName(args), "$1/");
        }
    }
}

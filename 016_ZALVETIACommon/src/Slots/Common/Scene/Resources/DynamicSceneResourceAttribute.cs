using System;
using System.Text.RegularExpressions;

namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// A scene resource that comes with the remote assets: "{Bundle}/path.object" names the bundle
    /// the path is found in; numbered placeholders are filled as for SceneResourceAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DynamicSceneResourceAttribute : SceneResourceAttribute
    {
        private static readonly Regex BundlePattern = new Regex(@"^\{([A-Za-z_]\w*)\}/");

        public DynamicSceneResourceAttribute(string rootResourceName, SceneAspect aspect = SceneAspect.Default)
            : base(rootResourceName, aspect)
        {
        }

        public DynamicSceneResourceAttribute(string rootResourceName, AsyncStates asyncState, bool cacheable = true)
            : base(rootResourceName, asyncState, cacheable)
        {
        }

        /// <summary>
        /// The remote bundle named at the start of the path, or null where there is none.
        /// </summary>
        public string BundleName
        {
            get
            {
                Match match = BundlePattern.Match(RootResourceName);
                return match.Success ? match.Groups[1].Value : null;
            }
        }

        /// <summary>
        /// The path inside the bundle, with the numbered placeholders filled.
        /// </summary>
        public override string GetResourceName(params object[] args)
        {
            return BundlePattern.Replace(base.GetResourceName(args), string.Empty);
        }
    }
}

/*
 * A path resolver built with the single entry "$DroidSans.ttf".
 */
using Slots.Common.Content;

namespace BrivaRix.Android
{
    public class AndroidFontPathResolver : PathResolverBase
    {
        public AndroidFontPathResolver() : base(new[] { "$DroidSans.ttf" }) { }
    }
}

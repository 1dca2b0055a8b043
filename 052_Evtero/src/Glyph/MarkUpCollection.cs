/*
 * Collection of markup creators that passes the solid-token creator and then the split-token
 * creator to Set, with a shared default instance.
 */
using Evtero.Utils;

namespace Evtero.Glyph
{
    public class MarkUpCollection : AbstractItemArray<AbstractMarkupCreator>
    {
        /// <summary>
        /// Index constants for the two creators, in the order they are passed to Set in the
        /// constructor.
        /// </summary>
        public const int SolidTokenMarkup = 0;

        public const int SplitTokenMarkup = 1;

        // =============================================================================================================

        public MarkUpCollection(int size = 2) : base(size)
        {
            Set(new SolidTokenMarkupCreator());
            Set(new SplitTokenMarkupCreator());
        }

        // =============================================================================================================

        public static AbstractItemArray<AbstractMarkupCreator> DefaultMarkup = new MarkUpCollection(2);

        // =============================================================================================================
    }
}

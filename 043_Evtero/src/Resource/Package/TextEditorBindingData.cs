/*
 * Text editor binding holding the cursor and text-view kinds, their view node indices, and the
 * editor node index.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TextEditorBindingData
    {
        public uint CursorType;
        public uint CursorViewNodeIndex;
        public uint TextViewType;
        public uint TextViewNodeIndex;
        public uint TextEditorNodeIndex;
        /// <summary>
        /// The cursor kinds share the values 0 and 1 with the text-view kinds below, so comparing
        /// against a constant from the wrong group compiles and can match.
        /// </summary>
        public const uint DefaultCursor = 0U;
        public const uint SceneCursor = 1U;
        public const uint TextLineView = 0U;
        public const uint TextBlockView = 1U;
    }
}

/*
 * Initial soft input: input type, action button, text and cursor position.
 */
using System;

namespace Evtero.Input
{
    public struct SoftInputData
    {
        public SoftInputType InputType;

        public ActionButtonType ActionButtonType;

        public String Text;

        public Int32 CursorPosition;
    }
}

/*
 * Doubles each curly brace so string.Format treats braces as literal text.
 */
using System;
using System.Runtime.InteropServices;

namespace Core.Utils {
    [StructLayout(LayoutKind.Auto)]
    public static class Extensions {
        public static string EscapeFormattingBraces(this string s) {
            return s.Replace( "{" ,  "{{" ).Replace("}" ,  "}}");
        }
    }
}

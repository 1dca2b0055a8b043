/*
 * Exposes the library version both as a constant string and as a System.Version parsed from that
 * string.
 */
using System;

namespace Nucleus
{
    public static class NucleusVersion
    {
        public const string Text = "3.8.8";
        public static readonly Version Value = new Version(Text);
    }
}

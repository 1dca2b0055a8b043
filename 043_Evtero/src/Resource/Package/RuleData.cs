/*
 * Four-byte rule record holding only RuleType; SwitchRuleData embeds it as its first field.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RuleData
    {
        public int RuleType;
    }
}

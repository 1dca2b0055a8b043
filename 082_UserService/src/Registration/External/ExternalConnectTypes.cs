/*
 * Named string constants for connect result values. Comparing strings with == against them is
 * ordinal and case-sensitive.
 */
namespace UserService.Registration.External
{
    public class ExternalConnectTypes
    {
        public const string Merge = "MERGED";
        public const string Linked = "LINKED";
        public const string Unchanged = "UNCHANGED";
    }
}

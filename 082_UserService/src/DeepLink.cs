/*
 * Mutable holder for a deep link's URL and its type string.
 */
namespace UserService
{
    public class DeepLink
    {
        public string Url { get; set; }

        public string Type { get; set; }
    }
}

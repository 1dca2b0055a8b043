/*
 * Pairs a user id with a marketplace string, and ToString prints both in brackets.
 */
namespace Telrania.Purchases.Amazon.Models
{
    public class UserData
    {
        public string UserId { get; set; }
        public string Marketplace { get; set; }

        public override string ToString()
        {
            return $"[UserId: {UserId}, Marketplace: {Marketplace}]";
        }
    }
}

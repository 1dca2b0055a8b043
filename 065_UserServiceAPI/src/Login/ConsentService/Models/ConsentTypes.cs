/*
 * String constant for a consent type that is not defined.
 */
namespace UserService.API.Login.ConsentService.Models
{
    public static class ConsentTypes
    {
        public const string NotDefined = "not-defined";
    }
}

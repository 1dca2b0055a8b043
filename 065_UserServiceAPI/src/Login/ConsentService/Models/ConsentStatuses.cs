/*
 * String constants naming the three consent states.
 */
namespace UserService.API.Login.ConsentService.Models
{
    public static class ConsentStatuses
    {
        /// <summary>
        /// The pending state's value is "required".
        /// </summary>
        public const string ConsentPending = "required";
        public const string ConsentDeclined = "declined";
        public const string ConsentAccepted = "accepted";
    }
}

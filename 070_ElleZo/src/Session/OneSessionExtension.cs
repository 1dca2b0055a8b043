/*
 * Turns a stored session into the ElleZoId handed to callers, copying only the access token.
 */
namespace ElleZo.Session
{
    internal static class OneSessionExtension
    {
        public static ElleZoId ToOneId(this OneSession @this)
        {
            return new ElleZoId
                   {
                       Token = @this.AccessToken
                   };
        }
    }
}

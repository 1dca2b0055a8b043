/*
 * Body of a 400 refresh response; Post only checks error for account_banned.
 */
namespace ElleZo.Session
{
    internal class ErrorDto
    {
        public string error;
        public string error_description;
    }
}

/*
 * Lists where request data goes: WebForms or QueryString.
 */
namespace Core.Http
{
    public enum RequestPlacement
    {
        WebForms,
        QueryString
    }
}

/*
 * Contract that supplies the HttpSettings object on request.
 */
namespace Core.Http
{
    public interface IHttpSettingsProvider
    {
        HttpSettings GetHttpSettings();
    }
}

/*
 * Installation-token registration call event. Its only data is the url kept by
 * UserServiceApiCallBase.
 */
namespace UserService.API.Metronome.Events.Registration.InstallationToken
{
    public class InstallationTokenUserRegisterCall : UserServiceApiCallBase
    {
        public InstallationTokenUserRegisterCall(string url)
            : base(url)
        {
        }
    }
}

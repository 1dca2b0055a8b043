/*
 * Published from LoginAsync's catch block with the same data as LoginCall plus the caught
 * exception, before that exception is rethrown.
 */
using System;
using UserService.API.Login.Models;

namespace UserService.API.Metronome.Events.LoginService
{
    public class LoginCallFailed : LoginCall
    {
        public Exception Exception { get; }

        public LoginCallFailed(string url, string loginToken, ClientInformationRequestParameters clientInformation, Exception exception)
            : base(url, loginToken, clientInformation)
        {
            Exception = exception;
        }
    }
}

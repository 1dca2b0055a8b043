/*
 * Published from LoginWebAsync's catch block with LoginWebCall's data plus the caught exception,
 * including validation failures.
 */
using System;
using UserService.API.Login.Models;

namespace UserService.API.Metronome.Events.LoginService
{
    public class LoginWebCallFailed : LoginWebCall
    {
        public Exception Exception { get; }

        public LoginWebCallFailed(string url, string loginToken, ClientInformationRequestParameters clientInformation, Exception exception)
            : base(url, loginToken, clientInformation)
        {
            Exception = exception;
        }
    }
}

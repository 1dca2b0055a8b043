/*
 * Published from RefreshAsync's catch block with RefreshCall's data plus the caught exception,
 * before that exception is rethrown.
 */
using System;
using UserService.API.Login.Models;

namespace UserService.API.Metronome.Events.LoginService
{
    public class RefreshCallFailed : RefreshCall
    {
        public Exception Exception { get; }

        public RefreshCallFailed(string url, string refreshToken, ClientInformationRequestParameters clientInformation, Exception exception)
            : base(url, refreshToken, clientInformation)
        {
            Exception = exception;
        }
    }
}

/*
 * Published from RefreshWebAsync's catch block with the URL, the client information and the caught
 * exception.
 */
using System;
using UserService.API.Login.Models;

namespace UserService.API.Metronome.Events.LoginService
{
    public class RefreshWebCallFailed : RefreshWebCall
    {
        public Exception Exception { get; }

        public RefreshWebCallFailed(string url, ClientInformationRequestParameters clientInformation, Exception exception)
            : base(url, clientInformation)
        {
            Exception = exception;
        }
    }
}

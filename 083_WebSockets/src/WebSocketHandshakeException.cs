/*
 * WebSocket exception for a failed handshake. It keeps the HTTP request and, when the failure came
 * from the server's answer, the response as well. The constructor used decides OccuredOn: the
 * two-argument form marks the client request, the three-argument form marks the server response,
 * and both reject null arguments. ToString prints the request, then the response when there is
 * one, then the base exception text.
 */
using System;

namespace WebSockets
{
    public class WebSocketHandshakeException : WebSocketException
    {
        public enum When
        {
            ClientRequest,
            ServerResponse
        }

        private readonly HttpGetRequest _request;
        /// <summary>
        /// Null when the failure was on the request side.
        /// </summary>
        private readonly HttpResponse _responseInfo;
        private readonly When _occuredOn;

        public WebSocketHandshakeException(string message, HttpGetRequest request)
            : base(message)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            _request = request;
            _occuredOn = When.ClientRequest;
        }

        public WebSocketHandshakeException(string message, HttpGetRequest request, HttpResponse responseInfo)
            : base(message)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (responseInfo == null)
            {
                throw new ArgumentNullException("responseInfo");
            }

            _request = request;
            _responseInfo = responseInfo;
            _occuredOn = When.ServerResponse;
        }

        public When OccuredOn
        {
            get { return _occuredOn; }
        }

        public HttpGetRequest Request
        {
            get { return _request; }
        }

        public HttpResponse ResponseInfo
        {
            get { return _responseInfo; }
        }

        /// <summary>
        /// The base text, which holds the message and stack trace, comes last, so the HTTP exchange
        /// is printed first.
        /// </summary>
        public override string ToString()
        {
            if (_occuredOn == When.ServerResponse)
            {
                return "Request: " + Environment.NewLine + _request + Environment.NewLine +
                    "Occured on response: " + Environment.NewLine + _responseInfo + Environment.NewLine + base.ToString();
            }
            else
            {
                return "Occured on request: " + Environment.NewLine + _request + Environment.NewLine + base.ToString();
            }
        }
    }
}

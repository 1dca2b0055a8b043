/*
 * Holds the settings a web socket client uses for its opening handshake: cookies, keep-alive,
 * proxy, client certificates, and the sub-protocols and extensions to request. It also holds the
 * set of extensions the server accepted. ClientWebSocketOptions keeps requested values in
 * insertion order and exposes them read-only, so they grow only through the Add methods.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Nucleus.WebSockets.ClientWebSocketCustom
{
    /// <summary>
    /// What the client asks for in the opening handshake, and the extensions the server accepted.
    /// </summary>
    public interface IClientWebSocketOptions
    {
        CookieContainer Cookies { get; set; }
        TimeSpan KeepAliveInterval { get; set; }
        IWebProxy Proxy { get; set; }
        X509CertificateCollection ClientCertificates { get; set; }
        IReadOnlyList<string> RequestedSubProtocols { get; }
        IReadOnlyList<string> RequestedExtensions { get; }
        ICollection<string> NegotiatedExtensions { get; }
        void AddSubProtocol(string subProtocol);
        void AddExtension(string extension);
    }

    public class ClientWebSocketOptions : IClientWebSocketOptions
    {
        /// <summary>
        /// These are the backing lists for the two Requested properties, which return these same
        /// lists, so later Add calls show through them.
        /// </summary>
        private readonly List<string> _subProtocols = new List<string>();
        private readonly List<string> _extensions = new List<string>();

        public CookieContainer Cookies { get; set; }
        public TimeSpan KeepAliveInterval { get; set; }
        public IWebProxy Proxy { get; set; }
        public X509CertificateCollection ClientCertificates { get; set; } = new X509CertificateCollection();
        public IReadOnlyList<string> RequestedSubProtocols => _subProtocols;
        public IReadOnlyList<string> RequestedExtensions => _extensions;
        /// <summary>
        /// The set is case-insensitive, so adding the same extension name twice in different case
        /// keeps one entry.
        /// </summary>
        public ICollection<string> NegotiatedExtensions { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public void AddSubProtocol(string subProtocol)
        {
            // There is no check for duplicates or null; each call appends.
            _subProtocols.Add(subProtocol);
        }

        public void AddExtension(string extension)
        {
            _extensions.Add(extension);
        }
    }
}

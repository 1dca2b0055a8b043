/*
 * Describes where and how to connect: the server URI, an authentication URI built from it, exactly
 * one of an access token or a session id, a destination, extra parameters, client info and an
 * optional proxy. Instances cannot be changed from outside. Each With method returns a new
 * endpoint, or the same one when nothing changes, and copies every other setting across. Host,
 * port and security are read from the parsed URI.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Nucleus.Dto;
using Nucleus.Transports;
using Nucleus.Utils;

namespace Nucleus.Endpoint
{
  public class DefaultConnectionEndpoint : IConnectionEndpoint
  {
    public string Host => Uri.Host;
    public int Port => Uri.Port;
    /// <summary>
    /// Only an exact https scheme counts as secure.
    /// </summary>
    public bool Secure => "https".Equals(Uri.Scheme);
    public string Destination { get; }

    public string ProxyHost { get; private set; }
    public int ProxyPort { get; private set; }

    /// <summary>
    /// A proxy counts only when the host is non-empty and the port is not -1; Proxy builds a new
    /// WebProxy on each read.
    /// </summary>
    public bool HasProxy => !string.IsNullOrEmpty(ProxyHost) && ProxyPort != -1;

    public string SessionId { get; }

    public IWebProxy Proxy
    {
      get
      {
        if (HasProxy)
        {
          return new Nucleus.Transports.WebProxy(ProxyHost, ProxyPort);
        }

        return null;
      }
    }

    public string AccessToken { get; }
    public Uri AuthUri { get; }
    public Uri Uri { get; }
    public Dictionary<string, string> ExtraParams { get; }
    public ClientInfo ClientInfo { get; private set; }

    private readonly string _authPath;

    public DefaultConnectionEndpoint(string address, string accessToken, string sessionId, string destination,
      string authPath, Dictionary<string, string> extraParams = null)
    {
      if (address == null) throw new ArgumentNullException(nameof(address));
      // Exactly one of accessToken and sessionId must be given; passing both as null or both as
      // set throws ArgumentException.
      if (accessToken == null && sessionId == null)
      {
        throw new ArgumentException(
          "Only one of the arguments \"accessToken\" or \"sessionId\" must be null, not both");
      }

      if (accessToken != null && sessionId != null)
      {
        throw new ArgumentException(
          "Expected only of the parameters specified: accessToken or sessionId");
      }

      if (destination == null) throw new ArgumentNullException(nameof(destination));
      if (authPath == null) throw new ArgumentNullException(nameof(authPath));

      Uri = NucleusAddressHelpers.ConvertToUri(address);
      AuthUri = CreateAuthUri(Uri, authPath);
      Destination = destination;
      AccessToken = accessToken;
      SessionId = sessionId;

      ExtraParams = extraParams;
      _authPath = authPath;
    }

    private static Uri CreateAuthUri(Uri uri, string authPath)
    {
      var builder = new UriBuilder(uri);
      builder.Path = NormalizePath(builder.Path + "/" + authPath);

      return builder.Uri;
    }

    /// <summary>
    /// Collapses each run of slashes to one by dropping every slash after the first in a run, so
    /// //api///auth becomes /api/auth.
    /// </summary>
    private static string NormalizePath(string path)
    {
      var sb = new StringBuilder();
      var numSlashes = 0;
      for (var i = 0; i < path.Length; i++)
      {
        var ch = path[i];
        if ('/'.Equals(ch))
        {
          numSlashes++;
        }
        else
        {
          numSlashes = 0;
        }

        if (numSlashes < 2) sb.Append(ch);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Copies every field as given, skipping the validation and URI building of the public
    /// constructor, so the With methods can change a single setting.
    /// </summary>
    private DefaultConnectionEndpoint(
      Uri uri, Uri authUri, string accessToken, string sessionId, string destination, string authPath,
      Dictionary<string, string> extraParams, ClientInfo clientInfo, string proxyHost, int proxyPort)
    {
      Uri = uri;
      AuthUri = authUri;
      AccessToken = accessToken;
      SessionId = sessionId;
      Destination = destination;
      _authPath = authPath;
      ExtraParams = extraParams;
      ClientInfo = clientInfo;
      ProxyHost = proxyHost;
      ProxyPort = proxyPort;
    }

    public IConnectionEndpoint WithSession(string sessionId)
    {
      // A null or unchanged session id returns this endpoint; otherwise the copy drops the access
      // token so that only the session id remains.
      return sessionId != null && sessionId != SessionId
        ? new DefaultConnectionEndpoint(
          Uri, AuthUri, null, sessionId, Destination, _authPath, ExtraParams, ClientInfo, ProxyHost, ProxyPort)
        : (IConnectionEndpoint) this;
    }

    public IConnectionEndpoint WithAddress(string address, string sessionId)
    {
      // Rebuilds through the public constructor so the new address is parsed and the auth URI
      // recomputed. The access token is dropped, so a null sessionId throws ArgumentException.
      return new DefaultConnectionEndpoint(address, null, sessionId, Destination, _authPath, ExtraParams)
      {
        ClientInfo = ClientInfo, 
        ProxyHost = ProxyHost, 
        ProxyPort = ProxyPort
      };
    }

    public IConnectionEndpoint WithExtraParams(Dictionary<string, string> extraParams)
    {
      return new DefaultConnectionEndpoint(
        Uri, AuthUri, AccessToken, SessionId, Destination, _authPath, extraParams, ClientInfo, ProxyHost, ProxyPort);
    }

    public IConnectionEndpoint WithClientInfo(ClientInfo clientInfo)
    {
      return new DefaultConnectionEndpoint(
        Uri, AuthUri, AccessToken, SessionId, Destination, _authPath, ExtraParams, clientInfo, ProxyHost, ProxyPort);
    }

    public IConnectionEndpoint WithProxy(string host, int port)
    {
      return new DefaultConnectionEndpoint(
        Uri, AuthUri, AccessToken, SessionId, Destination, _authPath, ExtraParams, ClientInfo, host, port);
    }

    public override string ToString()
    {
      return $"[{nameof(DefaultConnectionEndpoint)}(uri={Uri}, authUri={AuthUri}, accessToken={AccessToken}, " +
             $"sessionId={SessionId}, destination={Destination}, extraParams={ExtraParams}, clientInfo={ClientInfo}, " +
             $"proxy=[host={ProxyHost}, port={ProxyPort}]]";
    }
  }
}

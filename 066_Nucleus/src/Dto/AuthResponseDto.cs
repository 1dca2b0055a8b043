/*
 * Plain data shapes: the authentication response with a socket session and its transport list,
 * each transport with its sub-protocols and free-form parameters, and the client description that
 * ProlongDto carries.
 */
using System.Collections.Generic;

namespace Nucleus.Dto
{
  using System;

  public sealed class AuthResponseDto
  {
    public string socketSession;
    public TransportSettings[] transports;
  }

  public sealed class TransportSettings
  {
    public string type;
    public SubProtocolSettings[] subProtocols;
    public Dictionary<string, object> parameters;
  }

  public sealed class SubProtocolSettings
  {
    public string type;
    public string version;
    public string qualifiedName;
  }

  public class ClientInfo
  {
    public readonly string version;
    public readonly string nucleusVersion;
    public readonly string runtime;
    public readonly string osName;
    public readonly string osVersion;
    public readonly string browser;

    public ClientInfo(string version, string runtime, string osName, string osVersion, string browser = null)
    {
      this.version = version;
      this.runtime = runtime;
      this.osName = osName;
      this.osVersion = osVersion;
      this.browser = browser;

      // The Nucleus version is fixed here and does not come from the caller.
      nucleusVersion = "3.8.8";
    }

    public override string ToString()
    {
      // Browser is accepted by the constructor but left out of this text.
      return $"IXTALOR Client SDK. Version {version}. Nucleus version {nucleusVersion} " +
             $@"[runtime=""{runtime}"", osName=""{osName}"", osVersion=""{osVersion}""]";
    }
  }
}

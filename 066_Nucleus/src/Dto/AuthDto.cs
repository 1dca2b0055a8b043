/*
 * Adds an access token to the client info and extra parameters that ProlongDto holds.
 */
using System.Collections.Generic;

namespace Nucleus.Dto
{
  internal sealed class AuthDto : ProlongDto
  {
    public readonly string accessToken;
    
    public AuthDto(string accessToken, ClientInfo client, Dictionary<string, string> extraParams = null) :
      base(client, extraParams)
    {
      this.accessToken = accessToken;
    }
  }
}

/*
 * Holds client info plus extra parameters; a null extraParams becomes an empty dictionary, so the
 * field is never null.
 */
using System.Collections.Generic;

namespace Nucleus.Dto
{
  internal class ProlongDto
  {
    public readonly ClientInfo client;
    public readonly Dictionary<string, string> extraParams;

    public ProlongDto(ClientInfo client, Dictionary<string, string> extraParams = null)
    {
      this.client = client;
      this.extraParams = extraParams ?? new Dictionary<string, string>();
    }
  }
}

using System;
using System.Linq;

namespace Browser.Ng.Extensions
{
  public static class UrlExtension
  {
    /// <summary>
    /// The string overload strips the query from the full uri text, keeping the scheme and host.
    /// </summary>
    public static string RemoveQueryParams(this Uri uri)
    {
      if (uri == null)
        return null;

      return RemoveQueryParams(uri.ToString());
    }

    public static string RemoveQueryParams(this string url)
    {
      if (url == null)
        return null;

      // Keeps everything before the first '?'; a string with no '?' is returned unchanged.
      return url.Split('?').First();
    }
  }
}

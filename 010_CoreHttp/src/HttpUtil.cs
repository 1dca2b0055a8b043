using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace Core.Http
{
    /// <summary>
    /// Turns request payloads into bytes, using DefaultEncoding for anything that is not already
    /// bytes.
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>
        /// Gets the bytes of the provided request object.
        /// </summary>
        /// <param name="request">The provided request object.</param>
        /// <returns>Bytes of the provided request object.</returns>
        public static byte[] GetRequestBytes(object request)
        {
            byte[] dataBytes;
            // A byte array is returned as is, not copied, so later changes to it show in the
            // result.
            if (request is byte[])
            {
                dataBytes = (byte[])request;
            }
            else if (request == null)
            {
                dataBytes = new byte[0];
            }
            else
            {
                // Any other object becomes a query string and is then encoded by the string
                // overload.
                return GetRequestBytes(UriQueryBuilder.Build(request, forRequestPlacement: false));
            }
            return dataBytes;
        }

        /// <summary>
        /// Gets the bytes of the provided request dictionary.
        /// </summary>
        /// <param name="query">The provided request dictionary.</param>
        /// <returns>Bytes of the provided request dictionary.</returns>
        public static byte[] GetRequestBytes(Dictionary<string, string> query)
        {
            return GetRequestBytes(UriQueryBuilder.Build(query, forRequestPlacement: false));
        }

        /// <summary>
        /// Gets the bytes of the provided query string request.
        /// </summary>
        /// <param name="query">The provided query string request.</param>
        /// <returns>Bytes of the provided query string request.</returns>
        public static byte[] GetRequestBytes(string query)
        {
            // A null query yields an empty array, never null.
            if (query != null)
            {
                return DefaultEncoding.GetBytes(query);
            }
            else
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// Mutable and shared; changing it affects every later call in the process.
        /// </summary>
        public static Encoding DefaultEncoding = Latin1Encoding.Encoding;
    }
}

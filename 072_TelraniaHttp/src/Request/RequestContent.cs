/*
 * Request body held as bytes together with its media type and charset, plus helpers that compute
 * an MD5 digest of those bytes. The helpers share one lazily created MD5 instance and use it only
 * behind a static lock.
 */
using System;
using System.Security.Cryptography;

namespace Telrania.Http.Request
{
    public class RequestContent
    {
        public bool UseContentMd5Header { get; set; }
        public readonly byte[] Content;  
        public readonly string MediaType;
        public readonly string Charset;

        public RequestContent(byte[] content, string mediaType, string charset)
        {
            // A null body is rejected at construction, so Content is never null.
            Content = content ?? throw new ArgumentNullException(nameof(content));
            MediaType = mediaType;
            Charset = charset;
        }
    }

    public static class RequestContentExtensions
    {
        private static readonly object Lock = new object();
        private static MD5 _md5;

        private static MD5 Md5
        {
            get
            {
                if(_md5==null)
                {
                    lock (Lock)
                    {
                        _md5 = _md5 ?? MD5.Create();
                    }
                }
                return _md5;
            }
        }

        public static byte[] ComputeContentMd5HashInBytes(this RequestContent requestContent)
        {
            // A single MD5 object serves all callers and keeps internal state between calls, so
            // hashing runs under the lock; the Md5 getter takes the same lock again, which Monitor
            // allows on the same thread.
            lock (Lock)
            {
                return Md5.ComputeHash(requestContent.Content);
            }
        }

        public static string ComputeContentMd5HashInBase64String(this RequestContent requestContent)
        {
            // A 16-byte MD5 digest encodes to a 24-character Base64 string.
            return Convert.ToBase64String(ComputeContentMd5HashInBytes(requestContent));
        }

    }
}

using System;

namespace Slots.Common.Exceptions
{
    /// <summary>A server request that was aborted before its answer came (the MAAS machines' services catch it).</summary>
    public class RequestAbortedException : Exception
    {
        public RequestAbortedException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

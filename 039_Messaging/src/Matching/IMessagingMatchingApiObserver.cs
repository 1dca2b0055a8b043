using System;

namespace Messaging.Matching {
    /// <summary>Observe every event happened during MessagingMatchingApi functioning</summary>
    public interface IMessagingMatchingApiObserver {
        /// <summary>Called on any error occur in <see cref="IMessagingMatchingApi" /></summary>
        /// <param name="error">Error occurred</param>
        /// <param name="message">Bad response payload (if available)</param>
        /// <param name="e">Exception (if any)</param>
        void Error(MessagingMatchingApiError error, string message = null, Exception e = null);
    }

    /// <summary>Error occurred in <see cref="IMessagingMatchingApi" /></summary>
    public enum MessagingMatchingApiError
    {
        /// <summary>Matching http request failed</summary>
        RequestFailed,

        /// <summary>Bad match response was returned</summary>
        NonSuccessStatusCode,

        /// <summary>Reading response failed</summary>
        ReadResponseFailed,

        /// <summary>Response deserialize failed</summary>
        DeserializeFailed,

        /// <summary>Response is successfully deserialized, but the result is Failure (Error is not null)</summary>
        NonSuccessResponse,
        
        /// <summary>Response is successfully deserialized, but does not contains all necessary fields</summary>
        InvalidResponse
    }
}

namespace Messaging.Matching {
    /// <summary>Message subscriber granted connection</summary>
    public class MessagingMatchResponse {
        /// <summary>Connection authentication token</summary>
        public string token;

        /// <summary>Connection address</summary>
        public string address;

        /// <summary>Connection destination</summary>
        public string destination;
    }
}

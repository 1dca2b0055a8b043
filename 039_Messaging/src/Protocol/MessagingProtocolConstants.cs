namespace Messaging.Protocol {
    ///<summary>Protocol version description</summary>
    public static class MessagingProtocolConstants {
        ///<summary>Protocol version internal specification parameter name</summary>
        public const string ProtocolVersionParameterName = "protocol-version";

        ///<summary>Protocol version 2.xx value</summary>
        public const string ProtocolVersion2ParameterValue = "2";
    }
}

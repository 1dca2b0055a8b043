namespace UserService.Authorization
{
    /// <summary>
    /// Authorization context representation used by earlier versions
    /// </summary>
    public class ObsoleteAuthorizationContext
    {
        /// <summary>
        /// Same fields as AuthorizationContext, but with tokens as plain strings.
        /// </summary>
        public int AuthenticatorHash { get; set; }
        public string ClientType { get; set; }
        public string SessionToken { get; set; }
        public string RefreshToken { get; set; }
    }
}

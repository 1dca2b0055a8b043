namespace ElleZo
{
    /// <summary>
    /// What a sign-in hands to callers: the access token only.
    /// </summary>
    public class ElleZoId
    {
        public string Token { get; set; }
    }
}

namespace UserService.API.Registration.Models
{
    /// <summary>
    ///  Enumeration of connect type
    /// </summary>
    public enum ConnectType
    {
        /// <summary>
        /// Gets merge type.
        /// </summary>
        Merge,

        /// <summary>
        /// Gets link type.
        /// </summary>
        Link,
    }
}

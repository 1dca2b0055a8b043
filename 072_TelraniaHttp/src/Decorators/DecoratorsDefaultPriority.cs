namespace Telrania.Http.Decorators
{
    /// <summary>
    /// Contains constants that describe different decorator priorities.
    /// </summary>
    public static class DecoratorsDefaultPriority
    {
        /// <summary>
        /// The priority constant to be used for the <see cref="TimeTrackingDecorator"/>.
        /// </summary> 
        public const int TimeTracking = int.MinValue;

        /// <summary>
        /// The priority constant to be used for the <see cref="ThrottlingDecorator"/>.
        /// </summary>
        public const int Throttling = -100;

        /// <summary>
        /// The priority constant to be used for the <see cref="IRequestRetryPolicy"/>.
        /// </summary>
        public const int RetryOnNoResponse = -90;

        /// <summary>
        /// The priority constant to be used for the <see cref="IRequestRetryPolicy"/>.
        /// </summary>
        public const int RetryOn500 = -80;
    }
}

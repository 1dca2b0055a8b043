using Autofac.Builder;

namespace ZALVETIA.Common.Bootstrapper
{
    /// <summary>
    /// Marks on a registration, as its metadata, what the program allows of its instances.
    /// </summary>
    public static class RegistrationBuilderExtensions
    {
        /// <summary>
        /// Metadata key of registrations whose instances may live side by side, many at one moment.
        /// </summary>
        public const string NotUniquePerMomentKey = "NotUniquePerMoment";

        public static IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> NotUniquePerMoment<TLimit, TActivatorData, TRegistrationStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> registration)
        {
            return registration.WithMetadata(NotUniquePerMomentKey, true);
        }
    }
}

#nullable enable

namespace Melretix.Payments.Constants
{
    /// <summary>
    ///     API versions
    /// </summary>
    internal class ApiVersions
    {
        /// <summary>
        ///     Версия исключает группы SKU из /payment-page-batch
        /// </summary>
        public const string V3 = "3.0";
    }
}

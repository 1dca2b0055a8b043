/*
 * Holds the SDK version as a const, which assemblies that use it copy in at build time.
 */
namespace Melretix.PaymentFlow
{
    public static class Constants
    {
        public const string SdkVersionValue = "5.0.0";
    }
}

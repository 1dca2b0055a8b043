/*
 * A single debug-message sink; each implementation decides where messages go.
 */
namespace Telrania.Purchases.Utils {
    public interface IPurchasesLogger {
        void LogDebug(string message);
    }
}

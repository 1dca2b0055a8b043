using System.Runtime.InteropServices;

namespace Core {
    /// <summary>
    /// A class which can be used to return async Task
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    public class VoidResult {
        /// <summary>
        /// Single shared instance; the private constructor keeps callers from creating others.
        /// </summary>
        public static readonly VoidResult Value = new VoidResult();
        private VoidResult() { }
    }
}

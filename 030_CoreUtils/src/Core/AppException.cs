using System;

namespace Core {
    /// <summary>
    /// An error in the application's own logic, such as a state that should never be reached.
    /// </summary>
    public class AppException : Exception {
        public AppException(string message) : base(message) { }
    }
}

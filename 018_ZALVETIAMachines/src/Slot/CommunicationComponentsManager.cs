using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// Messages the slot's components leave for each other by component name while a spin's result is played;
    /// the game clears them before its runner components run, and stops running them once told not to go on.
    /// </summary>
    public static class CommunicationComponentsManager
    {
        private static readonly Dictionary<string, object> Messages = new Dictionary<string, object>();

        /// <summary>Whether the game may run its next runner component.</summary>
        public static bool CanRunNextComponent { get; set; } = true;

        public static void SendMessage(string componentName, object message)
        {
            lock (Messages)
            {
                Messages[componentName] = message;
            }
        }

        /// <summary>The message left for the component, or null.</summary>
        public static object GetMessage(string componentName)
        {
            lock (Messages)
            {
                return Messages.TryGetValue(componentName, out var message) ? message : null;
            }
        }

        public static void ClearMessages()
        {
            lock (Messages)
            {
                Messages.Clear();
            }
            CanRunNextComponent = true;
        }
    }
}

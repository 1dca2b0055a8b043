namespace Evtero.Ext.Actions{
    /// <summary>
    /// Lets an action be jumped straight to its final state.
    /// </summary>
    public interface ISkippableAction{
        /// <summary>
        /// Skips this action to its ending state immediately
        /// </summary>
        void Skip();
    }
}

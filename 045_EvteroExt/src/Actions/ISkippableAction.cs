namespace Evtero.Ext.Actions{
    /// <summary>
    /// Lets an action be jumped straight to its final state.
    /// </summary>
    internal interface ISkippableAction{
        /// <summary>
        /// Skips this action to its ending state immediately
        /// </summary>
        void Skip();
    }
}

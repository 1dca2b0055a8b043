namespace Evtero.Events
{
    /// <summary>
    /// Carries text input. A handler may replace the text through Accept.
    /// </summary>
    public class TextEvent : Event
    {
        public readonly string Text;
        
        public TextEvent(string newText)
        {
            this.Text = newText;
        }

        private string _processedText = null;
        /// <summary>
        /// In case text was changed in text handler, this will contain a new text
        /// </summary>
        public string ProcessedText => _processedText;

        public void Accept(string processedText)
        {
            // ProcessedText stays null when the handler accepts the text unchanged.
            if (!string.Equals(processedText, Text))
            {
                this._processedText = processedText;
            }
            base.Accept();
        }
    }
}

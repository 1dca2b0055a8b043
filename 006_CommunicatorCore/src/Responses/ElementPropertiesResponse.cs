namespace Communicator.Core.Responses
{
    using System.Collections.Generic;
    /// <summary>
    /// Properties request response
    /// </summary>
    public class ElementPropertiesResponse : AckResponse
    {
        /// <summary>
        /// Creates instance of <see cref="ElementPropertiesResponse"/>
        /// </summary>
        public ElementPropertiesResponse() : base() { }


        /// <summary>
        /// Gets element properties
        /// </summary>
        public Dictionary<string,object> Properties { get; set; }
    }
}

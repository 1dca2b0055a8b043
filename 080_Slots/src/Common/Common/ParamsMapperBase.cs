using System;
using System.Collections.Generic;

namespace Slots.Common.Common
{
    /// <summary>
    /// Reads the parameters that the program was launched or reopened with (a link's query, a
    /// push's extras) and tells them on the root event aggregator.
    /// </summary>
    public abstract class ParamsMapperBase : IDisposable
    {
        private readonly RootEventAggregator _rootEventAggregator;

        protected ParamsMapperBase(RootEventAggregator rootEventAggregator)
        {
            _rootEventAggregator = rootEventAggregator;
        }

        /// <summary>
        /// Parameters are told only when there are any.
        /// </summary>
        protected void TryRaiseDataReceivedEvent(IDictionary<string, string> parameters)
        {
            if (parameters != null && parameters.Count > 0)
            {
                _rootEventAggregator.DataReceived.Raise(parameters);
            }
        }

        public abstract void Dispose();
    }
}

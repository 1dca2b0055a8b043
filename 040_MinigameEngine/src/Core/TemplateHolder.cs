using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Parameters;
using Evtero.Xml;

namespace MinigameEngine.Core
{
    /// <summary>
    /// Provides access to mini game templates
    /// </summary>
    public class TemplateHolder
    {
        /// <summary>
        /// Initializes this holder
        /// </summary>
        /// <param name="configuration">The configuration which describe templates, e.g. execute or parameters</param>
        public TemplateHolder(TemplateConfiguration configuration)
        {
            // Execution is parsed before parameters; each section is optional and a missing node
            // yields null here but an empty sequence for parameters.
            TemplateExecute = ParseExecute(configuration.TemplateExecution);
            Parameters = ParseParameters(configuration.TemplateParameters);
        }

        /// <summary>
        /// Gets templated parameters list
        /// </summary>
        public IEnumerable<ParameterConfiguration> Parameters { get; private set; }

        /// <summary>
        /// Gets templated execution container(dictionary with key equals to {componentName}_{behaviourName}
        /// and value equals to tuple with first element equals to this action channel and second is ordered sequence of execute containers)
        /// </summary>
        public IDictionary<string, System.Tuple<string, List<List<Infrastructure.Executor.Container.IExecuteContainer>>>> TemplateExecute {
            // Null when the configuration has no templates execute node, so callers must check
            // before looking up a key.
            get; 
            private set;
        }

        /// <summary>
        /// Parses execute node
        /// </summary>
        /// <param name="configuration">The execute node</param>
        private IDictionary<string, System.Tuple<string, List<List<Infrastructure.Executor.Container.IExecuteContainer>>>> ParseExecute(XmlNode configuration)
        {
            // Wrapping in a read-only dictionary stops callers adding or removing templates,
            // though the lists inside stay mutable.
            return configuration != null ? new ReadOnlyDictionary<string, System.Tuple<string, List<List<Infrastructure.Executor.Container.IExecuteContainer>>>>(Infrastructure.Executor.ExecuteParser.Load(configuration))  : null;
        }

        /// <summary>
        /// Parses the parameters node
        /// </summary>
        /// <param name="root">The parameters node</param>
        private IEnumerable<ParameterConfiguration> ParseParameters(XmlNode root)
        {
            // An absent parameters node gives an empty sequence rather than null, so callers can
            // enumerate without a check.
            return root != null ? ParametersParser.Load(root) : Enumerable.Empty<ParameterConfiguration>();
        }

    }
}

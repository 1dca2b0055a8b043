using System;
using System.Collections.Generic;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Parameters
{
	/// <summary>
	/// Puts the configured parameters into each round message, evaluated against the message, so
	/// the round's execution can name them. A round's own parameter replaces a template's of the
	/// same name.
	/// </summary>
	public class ParametersProcessor : IDisposable
	{
		private readonly Dictionary<string, ParameterConfiguration> _parameters = new Dictionary<string, ParameterConfiguration>();

		public ParametersProcessor(IEnumerable<ParameterConfiguration> parameters)
		{
			Add(parameters);
		}

		public void Add(IEnumerable<ParameterConfiguration> parameters)
		{
			foreach (var parameter in parameters)
				_parameters[parameter.Name] = parameter;
		}

		public void ProceedMessage(IRoundMessage message)
		{
			if (message == null)
				return;
			var context = new MessageContext(message);
			foreach (var parameter in _parameters.Values)
			{
				var format = string.IsNullOrEmpty(parameter.DataFormat) ? null : FormatHelper.GetFormatter(parameter.DataFormat);
				try
				{
					message.SetValue(parameter.Name, context.Eval(parameter.Value, format));
				}
				catch (MissingParameterException)
				{
					// The value it names is not in this message: the parameter is left unset.
				}
			}
		}

		public void Dispose()
		{
			_parameters.Clear();
		}
	}
}

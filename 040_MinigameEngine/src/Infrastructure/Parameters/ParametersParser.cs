/*
 * Turns each Parameter child of a node into a ParameterConfiguration of name, value and data
 * format, in the order they appear.
 */
using System.Collections.Generic;
using Evtero.Xml;
using MinigameEngine.Infrastructure.Configuration;

namespace MinigameEngine.Infrastructure.Parameters
{
	/// <summary>
	/// Reads the Parameter nodes of a Parameters section: &lt;Parameter name="win" value="{TotalWin}" dataFormat="N0"/&gt;.
	/// </summary>
	public static class ParametersParser
	{
		private const string ParameterNodeName = "Parameter";
		private const string NameAttribute = "name";
		private const string ValueAttribute = "value";
		private const string DataFormatAttribute = "dataFormat";

		public static IEnumerable<ParameterConfiguration> Load(XmlNode root)
		{
			var parameters = new List<ParameterConfiguration>();
			foreach (var node in root.Elements(ParameterNodeName))
			{
				var name = node.Attribute(NameAttribute);
				// A Parameter with a missing or empty name is skipped without error.
				if (string.IsNullOrEmpty(name))
					continue;
				// The value falls back to the node's text only when the value attribute is null,
				// so an empty value attribute is kept as an empty string.
				parameters.Add(new ParameterConfiguration(name, node.Attribute(ValueAttribute) ?? node.Text, node.Attribute(DataFormatAttribute)));
			}
			return parameters;
		}
	}
}

using System;
using System.Collections.Generic;
using Evtero.Xml;
using MinigameEngine.Infrastructure.Executor.Container;

namespace MinigameEngine.Infrastructure.Executor
{
	/// <summary>
	/// Reads an Execute section. Each child is an element run by its name (its name attribute, else
	/// its tag), on the channel its channel attribute names. Its children run in order; a Step
	/// child (or a paralleldata one, as MiniGame25's and MiniGame50's linkedState elements give) holds steps that run together. A step is a node named after its ExecuteType
	/// (&lt;ComponentAction elementId="btn" eventId="show"/&gt;), or a data node naming it in its
	/// type attribute.
	/// </summary>
	public static class ExecuteParser
	{
		private const string NameAttribute = "name";
		private const string ChannelAttribute = "channel";
		private const string StepElement = "Step";
		private const string ParallelElement = "paralleldata";
		private const string DataElement = "data";
		private const string TypeAttribute = "type";
		private const string InitialAttribute = "initial";

		public static IDictionary<string, Tuple<string, List<List<IExecuteContainer>>>> Load(XmlNode execute)
		{
			var elements = new Dictionary<string, Tuple<string, List<List<IExecuteContainer>>>>();
			foreach (var element in execute.Elements())
			{
				var steps = new List<List<IExecuteContainer>>();
				foreach (var child in element.Elements())
				{
					if (child.Name == StepElement || child.Name == ParallelElement)
					{
						var step = new List<IExecuteContainer>();
						foreach (var node in child.Elements())
							step.Add(CreateContainer(node));
						steps.Add(step);
					}
					else
					{
						steps.Add(new List<IExecuteContainer> { CreateContainer(child) });
					}
				}
				var name = element.Attribute(NameAttribute) ?? element.Name;
				elements[name] = new Tuple<string, List<List<IExecuteContainer>>>(element.Attribute(ChannelAttribute) ?? string.Empty, steps);
			}
			return elements;
		}

		private static IExecuteContainer CreateContainer(XmlNode node)
		{
			var typeName = node.Name == DataElement ? node.Attribute(TypeAttribute) : node.Name;
			var type = (ExecuteType)Enum.Parse(typeof(ExecuteType), typeName, true);
			var container = ExecuteFactory.CreateContainer(type);
			container.IsInitial = string.Equals(node.Attribute(InitialAttribute), "true", StringComparison.OrdinalIgnoreCase);
			container.Load(node);
			return container;
		}
	}
}

using MinigameEngine.Infrastructure.Enums;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// A round component as configured: its kind, how its scene elements are found or made, and
	/// what a touch sends to the server.
	/// </summary>
	public class ComponentConfiguration
	{
		public ComponentConfiguration(string type, string behaviour, ComponentTemplateConfiguration template, string sendValue, string name,
			ComponentCreateConfiguration creation, ComponentTemplateConfiguration placeHolder, int interval)
		{
			Type = RoundConfiguration.ParseEnum(type, ComponentType.ButtonSet);
			Behaviour = RoundConfiguration.ParseEnum(behaviour, BehaviourType.Static);
			Template = template;
			SendValue = RoundConfiguration.ParseEnum(sendValue, SendType.None);
			Name = name;
			Creation = creation;
			PlaceHolder = placeHolder;
			Interval = interval;
		}

		public ComponentType Type { get; private set; }

		public BehaviourType Behaviour { get; private set; }

		public ComponentTemplateConfiguration Template { get; private set; }

		public SendType SendValue { get; private set; }

		public string Name { get; private set; }

		public ComponentCreateConfiguration Creation { get; private set; }

		public ComponentTemplateConfiguration PlaceHolder { get; private set; }

		public int Interval { get; private set; }
	}

	/// <summary>
	/// Names Count elements by a format taking their index: "btn{0}" with count 3 gives btn0 to btn2.
	/// </summary>
	public class ComponentTemplateConfiguration
	{
		public ComponentTemplateConfiguration(string value, int count, string sourceScene)
		{
			Value = value;
			Count = count;
			SourceScene = sourceScene;
		}

		public string Value { get; private set; }

		public int Count { get; private set; }

		public string SourceScene { get; private set; }
	}

	/// <summary>
	/// Builds a component's elements from an element of another scene.
	/// </summary>
	public class ComponentCreateConfiguration
	{
		public ComponentCreateConfiguration(string sourceScene, string sourceId, string template)
		{
			SourceScene = sourceScene;
			SourceId = sourceId;
			Template = template;
		}

		public string SourceScene { get; private set; }

		public string SourceId { get; private set; }

		public string Template { get; private set; }
	}
}

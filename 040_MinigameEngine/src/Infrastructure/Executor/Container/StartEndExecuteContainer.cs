using Evtero.Xml;
using MinigameEngine.Infrastructure.Executor.Extensions;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// A timed step running from a start to an end value (a number, an element) at a speed, the
	/// exponent of its time curve: 1 is even, above 1 starts slow.
	/// </summary>
	public abstract class StartEndExecuteContainer : ActionExecuteContainer
	{
		private const string StartValueAttribute = "startValue";
		private const string EndValueAttribute = "endValue";
		private const string SpeedAttribute = "speed";

		public string StartValue;
		public string EndValue;
		public float Speed = 1f;

		protected StartEndExecuteContainer(ExecuteType type) : base(type)
		{
		}

		public override void Load(XmlNode element)
		{
			base.Load(element);
			StartValue = element.GetAttributeAsString(StartValueAttribute);
			EndValue = element.GetAttributeAsString(EndValueAttribute);
			Speed = (float)element.GetAttributeAsDouble(SpeedAttribute, 1d);
		}
	}
}

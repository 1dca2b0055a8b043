using Evtero.Xml;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// The shared Execute and Parameters nodes of the Templates section; either may be absent.
	/// </summary>
	public class TemplateConfiguration
	{
		public TemplateConfiguration(XmlNode templateExecution, XmlNode templateParameters)
		{
			TemplateExecution = templateExecution;
			TemplateParameters = templateParameters;
		}

		public XmlNode TemplateExecution { get; private set; }

		public XmlNode TemplateParameters { get; private set; }
	}
}

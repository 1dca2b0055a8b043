using System.Collections.Generic;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// A mini game as configured: its rounds in play order and the templates they share.
	/// </summary>
	public class MiniGameConfiguration
	{
		public MiniGameConfiguration(string name, IEnumerable<RoundConfiguration> rounds, TemplateConfiguration templateConfiguration)
		{
			Name = name;
			Rounds = rounds;
			TemplateConfiguration = templateConfiguration;
		}

		public string Name { get; private set; }

		public IEnumerable<RoundConfiguration> Rounds { get; private set; }

		public TemplateConfiguration TemplateConfiguration { get; private set; }
	}
}

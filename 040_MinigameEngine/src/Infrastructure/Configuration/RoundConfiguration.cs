using System;
using System.Collections.Generic;
using System.Globalization;
using Evtero.Xml;
using MinigameEngine.Infrastructure.Enums;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// A round as configured, its attribute strings parsed: a missing attribute takes the default
	/// (a plain scene round, no alignment, nothing returned, not final, no dimming).
	/// </summary>
	public class RoundConfiguration
	{
		public RoundConfiguration(string name, string type, string scene, string sceneAlign, bool jump, XmlNode executeSection,
			XmlNode parametersSection, string dimPercent, IEnumerable<ComponentConfiguration> components, string returns, string isFinalRound)
		{
			Name = name;
			Type = ParseEnum(type, RoundType.Scene);
			Scene = scene;
			SceneAlign = ParseEnum(sceneAlign, SceneAlign.None);
			Jump = jump;
			ExecuteSection = executeSection;
			ParametersSection = parametersSection;
			DimPercent = string.IsNullOrEmpty(dimPercent) ? 0d : double.Parse(dimPercent, CultureInfo.InvariantCulture);
			Components = components;
			Returns = ParseEnum(returns, RoundReturn.None);
			IsFinalRound = !string.IsNullOrEmpty(isFinalRound) && bool.Parse(isFinalRound);
		}

		public string Name { get; private set; }

		public RoundType Type { get; private set; }

		public string Scene { get; private set; }

		public SceneAlign SceneAlign { get; private set; }

		public bool Jump { get; private set; }

		public XmlNode ExecuteSection { get; private set; }

		public XmlNode ParametersSection { get; private set; }

		public double DimPercent { get; private set; }

		public IEnumerable<ComponentConfiguration> Components { get; private set; }

		public RoundReturn Returns { get; private set; }

		public bool IsFinalRound { get; private set; }

		/// <summary>
		/// Case-insensitive; flags may be listed with commas ("TotalWin, Picks").
		/// </summary>
		internal static T ParseEnum<T>(string value, T defaultValue) where T : struct
		{
			return string.IsNullOrEmpty(value) ? defaultValue : (T)Enum.Parse(typeof(T), value, true);
		}
	}
}

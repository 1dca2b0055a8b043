/*
 * Holds an Info string map and formats capability flags as text.
 */
using System.Collections.Generic;
using Evtero.Graphics;

namespace Evtero.Utils
{
	public class InfoAggregator
	{
		public readonly Dictionary<string, string> Info;
		static string Caps(GraphicsDeviceCapabilities capabilities, GraphicsDeviceCapabilities mask)
		{
			// Gives "True" if any mask bit is set, else "False".
			return ((capabilities & mask) != 0).ToString();
		}
	}
}

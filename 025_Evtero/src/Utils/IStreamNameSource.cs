/*
 * Declares opening a stream chosen by its name.
 */
using System.IO;

namespace Evtero.Utils
{
	public interface IStreamNameSource
	{
		Stream OpenStream(string name);
	}
}

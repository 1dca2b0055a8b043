/*
 * Declares a disposable source that opens a stream.
 */
using System;
using System.IO;

namespace Evtero.Utils
{
	public interface IStreamSource : IDisposable
	{
		Stream OpenStream();
	}
}

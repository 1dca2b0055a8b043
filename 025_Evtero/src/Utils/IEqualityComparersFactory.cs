/*
 * Declares a source of equality comparers for any requested type.
 */
using System.Collections.Generic;

namespace Evtero.Utils
{
	public interface IEqualityComparersFactory
	{
		IEqualityComparer<T> GetComparer<T>();
	}
}

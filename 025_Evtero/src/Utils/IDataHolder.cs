/*
 * Declares access to a held object and to its runtime type.
 */
using System;

namespace Evtero.Utils
{
	public interface IDataHolder
	{
		Type DataType
		{
			get;
		}

		object DataObject
		{
			get;
		}		
	}
}

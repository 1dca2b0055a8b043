/*
 * Orders entities by ascending UInt32 enumeration index read through a fixed Index, returning 0
 * for equal indexes; comparing rather than subtracting keeps large unsigned values from wrapping.
 */
using System.Collections.Generic;
using Evtero.Entities;

namespace ReelsEngine.EntityTools
{
	public class EntityEnumerationComparer : IComparer<Entity>
	{
		private readonly Index _enumerationIndex;

		public EntityEnumerationComparer(Index enumerationIndex)
		{
			_enumerationIndex = enumerationIndex;
		}

		public int Compare(Entity x, Entity y)
		{
			var xEnuIndex = x.Get<uint>(_enumerationIndex);
			var yEnuIndex = y.Get<uint>(_enumerationIndex);
			if (xEnuIndex > yEnuIndex)
				return 1;
			if (xEnuIndex < yEnuIndex)
				return -1;
			return 0;
		}
	}
}

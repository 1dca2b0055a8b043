/*
 * An immutable pair of entry kind and path, returned by the storages' GetEntries. ToString prints
 * the kind, then the path in brackets.
 */
#region Using Statements

using System;

#endregion // Using Statements

namespace Evtero.Storage
{
	public struct StorageEntry
	{
		public readonly string Path;
		public readonly EntryType Type;

		public StorageEntry(EntryType entryType, string path)
		{
			Path = path;
			Type = entryType;
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}]", Type, Path);
		}

		public enum EntryType
		{
			File,
			Directory
		}
	}
}

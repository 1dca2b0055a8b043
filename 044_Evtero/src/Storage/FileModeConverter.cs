/*
 * Maps the engine's own FileMode values one-to-one onto System.IO.FileMode for FileStorage. Any
 * value outside the six handled cases throws ArgumentException.
 */
#region Using Statements

using System;
using System.IO;

#endregion // Using Statements

namespace Evtero.Storage
{
	internal static class FileModeConverter
	{
		public static System.IO.FileMode Convert(FileMode fileMode)
		{
			switch (fileMode)
			{
				case FileMode.CreateNew:
					return System.IO.FileMode.CreateNew;
				case FileMode.Create:
					return System.IO.FileMode.Create;
				case FileMode.Open:
					return System.IO.FileMode.Open;
				case FileMode.OpenOrCreate:
					return System.IO.FileMode.OpenOrCreate;
				case FileMode.Truncate:
					return System.IO.FileMode.Truncate;
				case FileMode.Append:
					return System.IO.FileMode.Append;
			}

			// Reached, for example, by an integer cast to FileMode that matches no named member.
			throw new ArgumentException("fileMode");
		}
	}
}

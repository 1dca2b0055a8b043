/*
 * Implements IFileStorage on the local file system. Names passed to the open, exists, delete and
 * create methods are resolved against RootDirectory, or used as given when the root is null. A
 * plain read-open takes a fast path that logs a warning and returns null for a missing file. Other
 * access and mode pairs are converted to System.IO values and opened with File.Open. The async
 * opens run the synchronous open on the thread pool. Sub-storages are new instances rooted at a
 * combined path.
 */
#region Using Statements

using System;
using System.IO;
using System.Threading.Tasks;
using Evtero.Dev;

#endregion // Using Statements

namespace Evtero.Storage
{
	public class FileStorage : Disposable, IFileStorage
	{
		public FileStorage(string rootDir)
		{
			RootDirectory = rootDir;
		}

		public override string ToString()
		{
			return string.Format("FileStorage(RootDirectory: {0})", RootDirectory);
		}

		/// <summary>
		/// There are no fields to release, so disposal does nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		}

		public string GetDirectoryName(string path)
		{
			return System.IO.Path.GetDirectoryName(path);
		}

		public string GetFileName(string path)
		{
			return System.IO.Path.GetFileName(path);
		}

		public string CombinePath(string path1, string path2)
		{
			return System.IO.Path.Combine(path1, path2);
		}

		public bool StreamExists(string name)
		{
			return File.Exists(GetFullPath(name));
		}

		public Stream OpenStream(string name)
		{
			return OpenStream(name, FileAccess.Read, FileMode.Open);
		}
		
		public Task<Stream> OpenStreamAsync(string name)
		{
			return OpenStreamAsync(name, FileAccess.Read, FileMode.Open);
		}
		
		public Task<Stream> OpenStreamAsync(string name, FileAccess fileAccess, FileMode fileMode)
		{
			return Task.Run(() => OpenStream(name, fileAccess, fileMode));
		}

		public Stream OpenStream(string name, FileAccess fileAccess, FileMode fileMode)
		{
			if (name != null)
			{
				var fullPath = GetFullPath(name);
				// Only the plain read case checks for existence first. Other combinations let
				// File.Open throw; for example, Open with Write access on a missing file throws
				// FileNotFoundException.
				if (fileAccess == FileAccess.Read && fileMode == FileMode.Open)
				{
					if (File.Exists(fullPath))
					{
						return File.OpenRead(fullPath);
					}

					Log.Warning($"File {fullPath} does not exist");
					return null;
				}

				var convertedFileMode = FileModeConverter.Convert(fileMode);
				switch (fileAccess)
				{
					case FileAccess.Read:
						return File.Open(fullPath, convertedFileMode, System.IO.FileAccess.Read);
					case FileAccess.Write:
						return File.Open(fullPath, convertedFileMode, System.IO.FileAccess.Write);
					case FileAccess.ReadWrite:
					// Any access value other than Read or Write falls through to ReadWrite.
					default:
						return File.Open(fullPath, convertedFileMode, System.IO.FileAccess.ReadWrite);
				}
			}

			// A null name returns null instead of throwing.
			return null;
		}

		public string RootDirectory { get; set; }

		public IFileStorage CreateSubStorage(string directory)
		{
			return new FileStorage(Path.Combine(RootDirectory, directory));
		}

		public StorageEntry[] GetEntries()
		{
			return GetEntries(SearchOption.CurrentDirectory);
		}

		public StorageEntry[] GetEntries(SearchOption option)
		{
			var directoryInfo = new DirectoryInfo(RootDirectory);
			// Entries carry absolute FullName paths, not paths relative to the root.
			// AllDirectories recurses; any other option lists only the top level.
			var fileSystemInfos = directoryInfo.GetFileSystemInfos("*",
				option == SearchOption.AllDirectories ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);

			var entries = new StorageEntry[fileSystemInfos.Length];
			for (var i = 0; i < fileSystemInfos.Length; ++i)
			{
				var entryType = fileSystemInfos[i] is DirectoryInfo
								? StorageEntry.EntryType.Directory
								: StorageEntry.EntryType.File;

				entries[i] = new StorageEntry(entryType, fileSystemInfos[i].FullName);
			}

			return entries;
		}

		public void DeleteFile(string name)
		{
			if (name != null)
			{
				// Resolves the name the same way GetFullPath does. A file that does not exist is
				// ignored silently.
				var fullPath = RootDirectory != null ? Path.GetFullPath(Path.Combine(RootDirectory, name)) : name;

				if (File.Exists(fullPath))
				{
					File.Delete(fullPath);
				}
			}
		}

		public void CreateDirectory(string name)
		{
			var fullPath = GetFullPath(name);

			if (!Directory.Exists(fullPath))
			{
				Directory.CreateDirectory(fullPath);
			}
		}

		public void DeleteDirectory(string name)
		{
			var fullPath = GetFullPath(name);

			if (Directory.Exists(fullPath))
			{
				// Recursive, so the directory is removed together with all of its contents.
				Directory.Delete(fullPath, true);
			}
		}

		private string GetFullPath(string name)
		{
			// Path.Combine returns a rooted name unchanged, so absolute names ignore
			// RootDirectory. GetFullPath then collapses segments: root "/data" with name
			// "a/../b.txt" gives "/data/b.txt".
			return RootDirectory == null ? name : Path.GetFullPath(Path.Combine(RootDirectory, name));
		}
	}
}

/*
 * A read-only IFileStorage over a shared ZipArchive. It holds a reference on the archive for its
 * lifetime and releases it on dispose. RootDirectory acts as a forward-slash key prefix: each name
 * is joined to it, backslashes become '/', and the result is looked up as an archive entry key.
 * Entry streams that cannot seek are copied into memory before they are returned. Listings filter
 * archive entries by the prefix and build directory entries from file paths. Every write, delete
 * and create operation throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Evtero.Utils;
using Evtero.Zip;

namespace Evtero.Storage
{
	public class ZipStorage : Disposable, IFileStorage
	{
	    /// <summary>
	    /// Both separator characters are included so splitting works whichever slash a path uses.
	    /// </summary>
	    private static readonly char[] Separators = 
	    {
	        Path.DirectorySeparatorChar,
	        Path.AltDirectorySeparatorChar
	    };

		private readonly ZipArchive _zipArchive;

		public ZipStorage(ZipArchive zipArchive, string rootDir)
		{
			// Adds a trailing '/' so the prefix test in the searches cannot match sibling names.
			// "data" becomes "data/", so "database/x" no longer matches. A null or empty root is
			// kept unchanged.
			RootDirectory = string.IsNullOrEmpty(rootDir) || rootDir.EndsWith("/")
							? rootDir
							: rootDir + "/";
			_zipArchive = zipArchive;
			_zipArchive.AddReference();
		}

		public ZipArchive ZipArchive
		{
			get { return _zipArchive; }
		}

		public override string ToString()
		{
			return $"ZipStorage(ZipPath: {Path.Combine(RootDirectory, _zipArchive.ToString())})";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_zipArchive.Release();
			}
		}

		public string RootDirectory { get; set; }
		
		public IFileStorage CreateSubStorage(string directory)
		{
			// Path.Combine may insert a backslash, so it is replaced to keep the new root in
			// archive key form. The new instance's constructor then adds the trailing slash.
			return new ZipStorage(_zipArchive, Path.Combine(RootDirectory, directory).Replace('\\', '/'));
		}

		public StorageEntry[] GetEntries()
		{
			return GetEntries(SearchOption.CurrentDirectory);
		}

		public StorageEntry[] GetEntries(SearchOption option)
		{
			var archiveEntries = _zipArchive.GetEntries;
			// A directory entry can be produced once for every file found beneath it.
			var entries = new SetArray<StorageEntry>();
			if (option == SearchOption.AllDirectories)
			{
				SearchAll(archiveEntries, entries);
			}
			else
			{
				// Depth is the number of non-empty segments in the root: "data/sub/" gives 2, and
				// a null root gives 0.
				var rootDepth = (RootDirectory ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries).Length;
				SearchCurrent(rootDepth, archiveEntries, entries);
			}

			return entries.Array;
		}

	    /// <summary>
	    /// Lists only the direct children of the root, using full archive paths. With root "data/"
	    /// and depth 1, file "data/a.png" has 2 parts and is listed as a File. File
	    /// "data/img/b.png" has 3 parts and yields Directory "data/img/". Directory entry
	    /// "data/img/" has 2 parts and is listed as itself. The root's own entry "data/" has 1 part
	    /// and is skipped.
	    /// </summary>
	    private void SearchCurrent(int rootDepth, IDictionary<string, ZipArchiveEntry> arhiveEntries, SetArray<StorageEntry> entries)
	    {
	        foreach (var zipEntry in arhiveEntries.Values)
	        {
	            if (!zipEntry.CentralDirEntry.FileName.StartsWith(RootDirectory ?? string.Empty))
	            {
	                continue;
	            }

	            var pathParts =
	                    zipEntry.CentralDirEntry.FileName.Split(Separators, StringSplitOptions.RemoveEmptyEntries);

	            if (!zipEntry.IsDirectory && pathParts.Length == rootDepth + 1)
	            {
	                entries.Add(new StorageEntry(StorageEntry.EntryType.File, zipEntry.CentralDirEntry.FileName));
	            }
	            else if (!zipEntry.IsDirectory && pathParts.Length > rootDepth)
	            {
	                var item = Path.Combine(pathParts.Take(rootDepth + 1).ToArray()).Replace('\\', '/') + '/';
	                entries.Add(new StorageEntry(StorageEntry.EntryType.Directory, item));
	            }
	            else if (zipEntry.IsDirectory && pathParts.Length == rootDepth + 1)
	            {
	                entries.Add(new StorageEntry(StorageEntry.EntryType.Directory, zipEntry.CentralDirEntry.FileName));
	            }
	        }
        }

		/// <summary>
		/// Lists every entry under the root and, for each file, its immediate parent directory:
		/// "data/img/b.png" adds File "data/img/b.png" and Directory "data/img/". Higher ancestors
		/// appear only if the archive has entries for them, or if files sit directly inside them.
		/// </summary>
		private void SearchAll(IDictionary<string, ZipArchiveEntry> arhiveEntries, SetArray<StorageEntry> entries)
		{
			foreach (var zipEntry in arhiveEntries.Values)
			{
				if (!zipEntry.CentralDirEntry.FileName.StartsWith(RootDirectory ?? string.Empty))
				{
					continue;
				}

				var pathParts =
						zipEntry.CentralDirEntry.FileName.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
				if (!zipEntry.IsDirectory)
				{
					entries.Add(new StorageEntry(StorageEntry.EntryType.File, zipEntry.CentralDirEntry.FileName));
					if (pathParts.Length > 1)
					{
						var item = Path.Combine(pathParts.Take(pathParts.Length - 1).ToArray()).Replace('\\', '/') + '/';

						entries.Add(new StorageEntry(StorageEntry.EntryType.Directory, item));
					}
				}
				else
				{
					entries.Add(new StorageEntry(StorageEntry.EntryType.Directory, zipEntry.CentralDirEntry.FileName));
				}
			}
		}

		public string GetDirectoryName(string path)
		{
			// Path helpers use System.IO, then convert backslashes to '/' so results match archive
			// key form.
			return Path.GetDirectoryName(path).Replace('\\', '/');
		}

		public string GetFileName(string path)
		{
			return Path.GetFileName(path).Replace('\\', '/');
		}

		public string CombinePath(string path1, string path2)
		{
			return Path.Combine(path1, path2).Replace('\\', '/');
		}

		public bool StreamExists(string name)
		{
			name = (RootDirectory != null ? Path.Combine(RootDirectory, name) : name).Replace('\\', '/');
			return _zipArchive.GetEntries.ContainsKey(name);
		}

		public Stream OpenStream(string name)
		{
			Stream resultStream = null;
			if (name != null)
			{
				// Builds the archive key the same way StreamExists does: the root prefix plus the
				// name, with backslashes turned into '/'.
				name = (RootDirectory != null ? Path.Combine(RootDirectory, name) : name).Replace('\\', '/');
				resultStream = _zipArchive.OpenStream(name);
				// A stream that cannot seek is read fully into a MemoryStream, rewound, and
				// returned in its place after the original is disposed. Callers therefore get
				// either a seekable stream or null.
				if (resultStream != null && !resultStream.CanSeek)
				{
					var memoryStream = new MemoryStream();
					resultStream.CopyTo(memoryStream);
					memoryStream.Seek(0, SeekOrigin.Begin);
					resultStream.Dispose();
					resultStream = memoryStream;
				}
			}
			return resultStream;
		}

		public Stream OpenStream(string name, FileAccess fileAccess, FileMode fileMode)
		{
			// Only a plain read-open is supported; any other access and mode pair throws before
			// anything is opened.
			if (fileAccess == FileAccess.Read && fileMode == FileMode.Open)
			{
				return OpenStream(name);
			}

			throw new NotSupportedException();
		}

		public Task<Stream> OpenStreamAsync(string name)
		{
			// Runs the synchronous open on the thread pool, including any copy into memory.
			return Task.Run(() => OpenStream(name));
		}

		public Task<Stream> OpenStreamAsync(string name, FileAccess fileAccess, FileMode fileMode)
		{
			if (fileAccess == FileAccess.Read && fileMode == FileMode.Open)
			{
				return OpenStreamAsync(name);
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Explicit interface implementations: mutation through IStorage always throws on this
		/// read-only storage.
		/// </summary>
		void IStorage.DeleteFile(string name)
		{
			throw new NotSupportedException();
		}

		void IStorage.CreateDirectory(string name)
		{
			throw new NotSupportedException();
		}

		void IStorage.DeleteDirectory(string name)
		{
			throw new NotSupportedException();
		}
	}
}

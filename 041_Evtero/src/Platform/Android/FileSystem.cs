/*
 * Maps the engine's storage interfaces onto the installed package and the app's private files
 * directory. The constructor reads the APK's directory and file name from the package info and
 * opens the APK as a zip for asset storage rooted at its assets folder. It roots app storage at
 * FilesDir and picks a file whose name contains "dpi" in the APK directory as the density-specific
 * resources archive. Each storage created here gets AddReference, which Dispose balances with
 * Release.
 */
using Android.App;
using Evtero.Storage;
using Evtero.Utils;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Evtero.Platform.Android {
	class FileSystem : Disposable, IDensitySpecificSupportingFileSystem {
		public FileSystem(Activity activity, string densitySpecificFolderPath) {
			var baseContext = activity.BaseContext;
			var packageManager = baseContext.PackageManager;
			var packageInfo = packageManager.GetPackageInfo(baseContext.PackageName, global::Android.Content.PM.PackageInfoFlags.Configurations);
			_appStorageDir = baseContext.FilesDir.AbsolutePath;
			_appDirName = Path.GetDirectoryName(packageInfo.ApplicationInfo.SourceDir);
			_appFileName = Path.GetFileName(packageInfo.ApplicationInfo.SourceDir);
			

			_assetStorage = CreateAssetStorage(""); 
			DisposableExtension.AddReference(_assetStorage);

			_appStorage = CreateAppStorage("");
			DisposableExtension.AddReference(_appStorage);

			// With no match the name is null, and CreateResourcesStorage then returns null. With
			// several matches the first listed is used, and GetFiles guarantees no order.
			List<string> matchList = Directory.GetFiles(_appDirName,"*dpi*").ToList();
			_dpiModuleFileName = matchList.FirstOrDefault();

			_densitySpecificResourcesStorage = CreateResourcesStorage(densitySpecificFolderPath);
			DisposableExtension.AddReference(_densitySpecificResourcesStorage);
		}

		/// <summary>
		/// Asset gives the folder path inside the APK archive, not a file system path. Folders not
		/// listed give an empty string.
		/// </summary>
		public string GetFolderPath(SpecialFolder folder) {
			switch (folder) {
				case SpecialFolder.Asset:
					return AssetsDirectory;
				case SpecialFolder.Fonts:
					return "/system/fonts";
				case SpecialFolder.AppStorage:
					return _appStorageDir;
			}
			return "";
		}

		public IFileStorage AssetStorage => _assetStorage;

		public IFileStorage DensitySpecificResourcesStorage => _densitySpecificResourcesStorage;

		public IFileStorage AppStorage => _appStorage;

		/// <summary>
		/// Each call opens a fresh zip archive over the APK and roots the storage at the given path
		/// under assets.
		/// </summary>
		public IFileStorage CreateAssetStorage(string path) {
			var storage = new FileStorage(_appDirName);
			var archive = storage.CreateZipArchive(_appFileName);
			return new ZipStorage(archive, Path.Combine(AssetsDirectory, path));
		}

		public IFileStorage CreateAppStorage(string path) {
			return new FileStorage(Path.Combine(_appStorageDir, path));
		}

		/// <summary>
		/// Returns null when no density archive was found; otherwise the path is the root inside
		/// that archive.
		/// </summary>
		private IFileStorage CreateResourcesStorage(string path) {
			if (string.IsNullOrEmpty(_dpiModuleFileName)) {
				return null;
			}
			var storage = new FileStorage(_appDirName);
			var archive = storage.CreateZipArchive(_dpiModuleFileName);
			return new ZipStorage(archive, path);
		}

		#region Overrides of Disposable

		protected override void Dispose(bool disposing) {
			if (disposing) {
				_assetStorage.Release();
				_appStorage.Release();
				_densitySpecificResourcesStorage.Release();
			}
		}

		#endregion
		
		private const string AssetsDirectory = "assets";

		private readonly string _appStorageDir;
		private readonly string _appFileName;
		private readonly string _appDirName;
		private readonly string _dpiModuleFileName;
		private readonly IFileStorage _assetStorage;
		private readonly IFileStorage _appStorage;
		private readonly IFileStorage _densitySpecificResourcesStorage;
	}
}

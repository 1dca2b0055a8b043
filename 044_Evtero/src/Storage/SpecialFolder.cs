/*
 * The folders whose paths IFileSystem.GetFolderPath resolves: assets, fonts and app storage.
 */
namespace Evtero.Storage
{
    public enum SpecialFolder
    {
        Asset,
        Fonts,
        AppStorage
    }
}

/*
 * A storage rooted at a settable directory that can create sub-storages for child directories.
 */
using System;

namespace Evtero.Storage
{
    public interface IFileStorage : IStorage
    {
        String RootDirectory { get; set; }
        IFileStorage CreateSubStorage(String directory);
    }
}

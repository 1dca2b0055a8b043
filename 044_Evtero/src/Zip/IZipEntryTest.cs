/*
 * A test applied to one ZipArchiveEntry at a time that answers with a Boolean.
 */
using System;

namespace Evtero.Zip
{
    public interface IZipEntryTest
    {
        Boolean CheckEntry(ZipArchiveEntry entry);
    }
}

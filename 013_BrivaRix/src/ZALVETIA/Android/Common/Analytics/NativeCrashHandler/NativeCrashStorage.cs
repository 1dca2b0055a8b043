/*
 * Extension helpers for writing and reading JSON, text and byte files through the IDirectory and
 * IFile storage abstraction. Each Try method catches every exception, logs it through the optional
 * logger and returns false. JSON goes through a serializer that omits null values and writes
 * compact output.
 */
using System;
using System.IO;
using Core.Storage;
using Newtonsoft.Json;
using XLog;

namespace ZALVETIA.Android.Common.Analytics.NativeCrashHandler
{
    internal static class NativeCrashStorage
    {
        public static void DeleteSafe(this IDirectory directory)
        {
            try
            {
                // Deletes through System.IO on the raw path; a missing directory or any other
                // error is ignored.
                Directory.Delete(directory.Path, recursive: true);
            }
            catch
            {
            }
        }

        public static bool TryWriteJsonFile(this IDirectory directory, string fileName, object content, Logger log = null)
        {
            var file = directory.File(fileName);
            try
            {
                using (var stream = file.Open(XFileMode.Write))
                using (var streamWriter = new StreamWriter(stream))
                using (var writer = new JsonTextWriter(streamWriter))
                {
                    // Returning inside the using blocks means disposal flushes the writer
                    // afterwards. An exception during that flush still reaches the catch and turns
                    // the result into false.
                    Serializer.Serialize(writer, content);
                    return true;
                }
            }
            catch (Exception ex)
            {
                log?.Error($"An error occurred when trying to write file {file.Path}", ex);
                return false;
            }
        }

        /// <summary>
        /// A new serializer is created on every access.
        /// </summary>
        private static JsonSerializer Serializer =>
            JsonSerializer.Create(new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None
            });

        public static bool TryReadFile(this IDirectory directory, string fileName, out string content, Logger log = null)
        {
            return TryReadFile(directory.File(fileName), out content, log);
        }

        public static bool TryReadFile(this IFile file, out string content, Logger log = null)
        {
            content = string.Empty;
            try
            {
                using (var stream = file.Open(XFileMode.Read))
                using (var streamReader = new StreamReader(stream))
                {
                    content = streamReader.ReadToEnd();
                    // An empty file yields false, and content is left as an empty string.
                    return !string.IsNullOrEmpty(content);
                }
            }
            catch (Exception ex)
            {
                log?.Error($"An error occurred when trying to read file {file.Path}", ex);
                return false;
            }
        }

        public static bool TryReadJsonFile<TContent>(this IDirectory directory, string fileName, out TContent content, Logger log = null)
        {
            return TryReadJsonFile(directory.File(fileName), out content, log);
        }

        private static bool TryReadJsonFile<TContent>(this IFile file, out TContent content, Logger log = null)
        {
            content = default;
            try
            {
                using (var stream = file.Open(XFileMode.Read))
                using (var streamReader = new StreamReader(stream))
                using (var reader = new JsonTextReader(streamReader))
                {
                    content = Serializer.Deserialize<TContent>(reader);
                    // A JSON null literal yields false. For a value-type TContent the result is
                    // never null, so any successful parse returns true.
                    return content != null;
                }
            }
            catch (Exception ex)
            {
                log?.Error($"An error occurred when trying to read file {file.Path}", ex);
                return false;
            }
        }

        public static bool TryReadFileBytes(this IFile file, out byte[] content, Logger log = null)
        {
            content = default;
            try
            {
                using (var stream = file.Open(XFileMode.Read))
                {
                    // The whole file length is cast to int and read in one buffer.
                    content = ReadBytes(stream, (int)stream.Length);
                    return content != null;
                }
            }
            catch (Exception ex)
            {
                log?.Error($"An error occurred when trying to read file {file.Path}", ex);
                return false;
            }
        }

        private static byte[] ReadBytes(Stream stream, int length)
        {
            var bytes = new byte[length];
            var bytesReadSummary = 0;
            while (bytesReadSummary < length)
            {
                // Read may return fewer bytes than requested, so the loop keeps reading at the
                // running offset until the buffer is full.
                bytesReadSummary += stream.Read(bytes, bytesReadSummary, length - bytesReadSummary);
            }
            return bytes;
        }
    }
}

/*
 * Bundles what a content type reader receives: the stream to read, the ResourceInfo describing the
 * request, and the shared ContentReaderSupport that supplies the platform, the providers and the
 * content manager.
 */
using System.IO;
using Evtero.Graphics;
using Evtero.Content;

namespace Evtero.Content
{
    public struct TypeReaderContext
    {
        public readonly ResourceInfo ResourceInfo;
        public readonly Stream Stream;
        public readonly ContentReaderSupport Support;
        public TypeReaderContext(Stream st, ResourceInfo resourceInfo, ContentReaderSupport support)
        {
            this.Stream = st;
            this.Support = support;
            this.ResourceInfo = resourceInfo;
        }
    }
}

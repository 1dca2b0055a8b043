/*
 * Facts about a graphics device: its API, version, GPU name, two capability sets, texture limits
 * and an emulator flag.
 */
using System;

namespace Evtero.Graphics
{
    public struct GraphicsDeviceInfo
    {
        public const int MaxSlotsCount = 2;

        public RenderingApi RenderingApi;
        public string Version;
        public string GpuName;
        public GraphicsDeviceCapabilities Capabilities;
        public GraphicsDeviceCapabilities SupportedCapabilities;
        public int MaxTextureUnit;
        public int MaxTextureSize;
        public bool Emulator;
    }
}

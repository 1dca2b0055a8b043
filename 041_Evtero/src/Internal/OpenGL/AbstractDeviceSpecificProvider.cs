using System;
using Evtero.Device;
using Evtero.Graphics;
using Evtero.Utils;
using OpenTK.Graphics.ES20;

#if MONOANDROID
using Evtero.Internal.RenderTarget;
#elif MONOMAC || WIN32
using Evtero.RenderTarget;
#endif

namespace Evtero.Internal.OpenGL
{
    public abstract class AbstractDeviceSpecificProvider
    {
        protected readonly int Version;

        protected readonly GraphicsDeviceCapabilities UseCapabilities;

        protected readonly bool _simulator;
        
        public abstract GraphicsDeviceSpecific GetDeviceSpecific();
        
        protected AbstractDeviceSpecificProvider(IDeviceInfo device, int version, GraphicsDeviceCapabilities useCapabilities)
        {
            Version = version;
            UseCapabilities = useCapabilities;
            _simulator = device.Simulator;
        }
        
        protected string[] GetExtensions()
        {
            return GL.GetString(StringName.Extensions).Split(' ');
        }
    }
}

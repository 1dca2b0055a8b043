using System;
using System.Runtime.CompilerServices;
using Evtero.Device;
using Evtero.Graphics;
using Evtero.Internal.OpenGL.Extensions;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// This class provides the least common set of supported capabilities and features.
    /// In Android, App can using OpenGL ES10 or ES20 context.
    /// In the Graphics system, we do not using version 20 unique capabilities.
    /// (Such as the GLES20 previously used Vertex Buffer Instancing)
    /// Android system is upgrading every moment. High version devices may support OpenGL ES30.
    /// Hence Android should distinguish more.
    /// We also should consider-using a specific platform graphics backend.
    /// Such as OpenGl, Vulkan, Metal, Direct3D.
    /// </summary>
    class OpenGlDeviceSpecificProviderExt : AbstractDeviceSpecificProvider
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="device">Device info.</param>
        /// <param name="version">
        /// Context profile version major number.
        /// </param>
        /// <param name="useCapabilities">
        /// Use this capabilities.
        /// </param>
        public OpenGlDeviceSpecificProviderExt(IDeviceInfo device, int version, GraphicsDeviceCapabilities useCapabilities) : base(device, version, useCapabilities)
        {}

        /// <summary>
        /// Builds the capability set and backend helpers from the current GL context, so it must
        /// run on the thread that owns a live context.
        /// </summary>
        public override GraphicsDeviceSpecific GetDeviceSpecific()
        {
            // OR-ed into Emulator when an ANDROID_EMU extension shows up, so any such extension
            // sets Emulator to true.
            var logcatDebug = true;

            //  Get all the extension strings from the driver and parse.
            var exts = GetExtensions();

            //  Basic capabilities of the system.
            GraphicsDeviceInfo device_info = new GraphicsDeviceInfo();
            // Starts from the provider's own emulator flag; the extension scan below can only turn
            // it on, never off.
            device_info.Emulator = _simulator;
            device_info.GpuName = GL.GetString(StringName.Renderer);
            device_info.Version = GL.GetString(StringName.Version);
            // Both queries write straight into the info fields, so they depend on a current
            // context like the string queries above.
            GL.GetInteger(GetPName.MaxTextureImageUnits, out device_info.MaxTextureUnit);
            GL.GetInteger(GetPName.MaxTextureSize, out device_info.MaxTextureSize);

            device_info.RenderingApi = RenderingApi.OpenGl;

            // Holds capabilities that are masked by UseCapabilities later;
            // device_info.Capabilities holds those that are never masked.
            var SupportedCapabilities = (GraphicsDeviceCapabilities)0;

            IGlBgraInternalFormat          exInternalFormatBgra = null;
            IGlR8Rg8InternalFormat         exInternalFormatRG   = null;

            /// <summary>
            /// In the OpenGL ES20 we using:
            ///     Vertex Buffer Instancing ( ver:11 ) - ( OpenGlDeviceSpecificProvider.cs )
            ///     MapBufferRange           ( ver:30 ) - ( OpenGlDeviceSpecificProvider.cs )
            ///     Vertex Array Objects     ( ver:11 ) - ( OpenGlDeviceSpecificProvider.cs )
            /// We should not put these official extension into the ANDROID device extension set for workaround.
            /// Otherwise, when we using separate VAO and VBO, we got the error.
            ///             - #12   debug   updated 1 attributes for no VAO bound
            /// System uses the ES20 VBO and ES30 VAO together. And fails.
            /// There are two way to solve this problem.
            ///     a) We create two extension instance one is for android and the other is for the ES30. ex) GlExtVertexArrayObject and GlAndroid_ExtVertexArrayObject
            ///     b) We detect the system support and divide the system support and user env settings. if emulator is true, doesn't override to true
            /// 
            /// The current solution is a, we create two separate GL vao instance.
            /// </summary>
            //  Lookup for affordable extensions.
            if (Version == 3)
            {
                // On ES 3.x these three are core, so they are assumed without an extension lookup.
                SupportedCapabilities |= GraphicsDeviceCapabilities.MapBufferRange
                                       | GraphicsDeviceCapabilities.VertexBufferInstanceing
                                       | GraphicsDeviceCapabilities.VertexArrayObject;
                // Also core on ES 3.x; these go into the unmasked set because the user settings
                // cannot turn them off.
                device_info.Capabilities |= GraphicsDeviceCapabilities.BlendEquation
                                          | GraphicsDeviceCapabilities.Depth24Stencil8
                                          | GraphicsDeviceCapabilities.DepthTexture;

                // Extension names are matched in full, ignoring case; the same name listed twice
                // only sets the same bit again.
                for (int i = 0; i < exts.Length; ++i)
                {
                    if (string.Compare(exts[i], "GL_EXT_texture_lod_bias", StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Capabilities |= GraphicsDeviceCapabilities.TextureLodBias;

                    if (string.Compare(exts[i], "GL_EXT_bgra", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        device_info.Capabilities |= GraphicsDeviceCapabilities.Bgra8unormExt;
                        // Only GL_EXT_bgra supplies a BGRA internal format;
                        // GL_EXT_texture_format_BGRA8888 sets the capability bit but leaves this
                        // null.
                        exInternalFormatBgra = new GlBgraExtInternalFormat();
                    }

                    if (string.Compare(exts[i], "GL_EXT_texture_format_BGRA8888", StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Capabilities |= GraphicsDeviceCapabilities.Bgra8unormExt;

                    if (string.Compare(exts[i], "GL_EXT_debug_label", StringComparison.OrdinalIgnoreCase) == 0)
                            device_info.Capabilities |= GraphicsDeviceCapabilities.DebugLabel;

                    // Prefix match on the first 11 characters, so every extension whose name
                    // starts with ANDROID_EMU counts.
                    if (string.Compare(exts[i], 0, "ANDROID_EMU", 0, 11, StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Emulator |= logcatDebug;
                }
            }
            else
            {
                // Before ES 3.x every optional feature needs its extension; MapBufferRange and
                // instancing are never set here, so their helpers stay null.
                for (int i = 0; i < exts.Length; ++i)
                {
                    if (string.Compare(exts[i], "GL_OES_vertex_array_object", StringComparison.OrdinalIgnoreCase) == 0)
                        SupportedCapabilities |= GraphicsDeviceCapabilities.VertexArrayObject;
                    if (string.Compare(exts[i], "GL_EXT_blend_minmax", StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Capabilities |= GraphicsDeviceCapabilities.BlendEquation;
                    // GL_OES_packed_depth_stencil supplies the combined format for the Depth24Stencil8 bit.
                    if (string.Compare(exts[i], "GL_OES_packed_depth_stencil", StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Capabilities |= GraphicsDeviceCapabilities.Depth24Stencil8;
                    if (string.Compare(exts[i], "GL_OES_depth_texture", StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Capabilities |= GraphicsDeviceCapabilities.DepthTexture;
                    if (string.Compare(exts[i], "GL_EXT_texture_lod_bias", StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Capabilities |= GraphicsDeviceCapabilities.TextureLodBias;
                    if (string.Compare(exts[i], "GL_EXT_bgra", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        device_info.Capabilities |= GraphicsDeviceCapabilities.Bgra8unormExt;
                        exInternalFormatBgra = new GlBgraExtInternalFormat();
                    }
                    if (string.Compare(exts[i], "GL_EXT_texture_format_BGRA8888", StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Capabilities |= GraphicsDeviceCapabilities.Bgra8unormExt;

                    if (string.Compare(exts[i], "GL_EXT_debug_label", StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Capabilities |= GraphicsDeviceCapabilities.DebugLabel;

                    if (string.Compare(exts[i], 0, "ANDROID_EMU", 0, 11, StringComparison.OrdinalIgnoreCase) == 0)
                        device_info.Emulator |= logcatDebug;
                }
            }

            // Records what the hardware offers before the user mask below removes anything, so it
            // may hold more than Capabilities.
            device_info.SupportedCapabilities = device_info.Capabilities | SupportedCapabilities;

            //  Create backend implementations.
            //  OpenGL implementations and platform specific device capabilities.
            SupportedCapabilities &= UseCapabilities;

            // Default blend-equation helper used when neither branch below replaces it.
            IGlBlendEquation exBlendEquation = new GlEsBlendEquation();
            IGlInstancedArrays exInstancedArrays = null;
            IGlMapBufferRange exMapBufferRange = null;
            IGlVertexArrayObject exVertexArrayObject = null;
            IGlDebugLabel exDebugLabel = null;

            // Uses the unmasked set, so debug labels are created whenever the driver offers them.
            if ((device_info.Capabilities & GraphicsDeviceCapabilities.DebugLabel) != 0)
            {
                exDebugLabel = new GlExtDebugLabel();
            }

            // Core ES 3.x entry points and the ES 2.0 extension entry points are separate classes,
            // so a VAO from one API is never mixed with buffers bound through the other.
            if (Version == 3)
            {
                // BlendEquation is never masked by UseCapabilities, so this depends only on the
                // driver.
                if ((device_info.Capabilities & GraphicsDeviceCapabilities.BlendEquation) != 0)
                    exBlendEquation = new GlBlendEquation();
                if ((SupportedCapabilities & GraphicsDeviceCapabilities.VertexArrayObject) != 0)
                    exVertexArrayObject = new GlEsVertexArrayObject();
                if ((SupportedCapabilities & GraphicsDeviceCapabilities.MapBufferRange) != 0)
                    exMapBufferRange = new GlMapBufferRange();
                if ((SupportedCapabilities & GraphicsDeviceCapabilities.VertexBufferInstanceing) != 0)
                    exInstancedArrays = new GlInstancedArrays();
            }
            else
            {
                if ((device_info.Capabilities & GraphicsDeviceCapabilities.BlendEquation) != 0)
                    exBlendEquation = new GlExtBlendEquation();
                if ((SupportedCapabilities & GraphicsDeviceCapabilities.VertexArrayObject) != 0)
                    exVertexArrayObject = new GlExtVertexArrayObject();
                if ((SupportedCapabilities & GraphicsDeviceCapabilities.MapBufferRange) != 0)
                    exMapBufferRange = new GlExtBufferRange();
                if ((SupportedCapabilities & GraphicsDeviceCapabilities.VertexBufferInstanceing) != 0)
                    exInstancedArrays = new GlExtInstancedArrays();
            }

            // Select implementations.

            //  Vertex Attribute Factory
            IOpenGlVertexAttributeFactory vertexAttributeFactory;
            // Instanced attributes need the instancing helper; without it the plain factory is
            // used.
            if (exInstancedArrays != null)
                vertexAttributeFactory = new OpenGlInstancedVertexAttributeFactory(exInstancedArrays);
            else
                vertexAttributeFactory = new OpenGlVertexAttributeFactory();

            //  Input Layout Factory
            IOpenGlInputLayoutFactory inputLayoutFactory;
            // The VAO factory wraps the attribute factory chosen above, so that choice has to be
            // made first.
            if (exVertexArrayObject != null)
                inputLayoutFactory = new OpenGlInputLayoutFactoryVao(exVertexArrayObject, vertexAttributeFactory);
            else
                inputLayoutFactory = new OpenGlInputLayoutFactory(vertexAttributeFactory);


            // Adds the masked capabilities back, so Capabilities ends up as the driver set plus
            // only the features the user allowed.
            device_info.Capabilities |= SupportedCapabilities;

            // Return create result.
            return new GraphicsDeviceSpecific
            {
                Info = device_info,
                InstancedArrays = exInstancedArrays,
                MapBufferRange = exMapBufferRange,
                BlendEquation = exBlendEquation,
                InputLayoutFactory = inputLayoutFactory,
                DebugLabel = exDebugLabel,
                R8Rg8InternalFormat = exInternalFormatRG,
                BgraInternalFormat = exInternalFormatBgra,
            };
        }
    }
}

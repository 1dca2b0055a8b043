/*
 * Constant resource path names for GLSL, HLSL and Metal shader sources, and a separate name for
 * HLSL binaries.
 */
using System;

namespace Evtero.Platform
{
    public static class ShaderResourcePath
    {
        public const String GlslSource = "ShaderSource.GLSL";
        public const String HlslSource = "ShaderSource.HLSL";
        public const String HlslBin = "shaders";
        public const String MetalSource = "ShaderSource.Metal";
    }
}

/*
 * Stencil settings for a "stencil" scene entry. The defaults leave the test disabled, make the
 * comparison always pass, keep the buffer on every outcome, and use uint.MaxValue masks so that
 * all bits are compared and written.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class StencilDescriptionResource
    {
        [JsonMember("enabled")] public bool Enable = false;
        [JsonMember("referenceValue")] public int ReferenceValue = 0;
        [JsonMember("mask")] public uint Mask = uint.MaxValue;
        [JsonMember("writeMask")] public uint WriteMask = uint.MaxValue;
        [JsonMember("fail")] public StencilOperation Fail = StencilOperation.Keep;
        [JsonMember("zFail")] public StencilOperation ZFail = StencilOperation.Keep;
        [JsonMember("zPass")] public StencilOperation ZPass = StencilOperation.Keep;
        [JsonMember("function")] public CompareFunction Function = CompareFunction.Always;
    }
}

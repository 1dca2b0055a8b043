/*
 * Stencil test settings for a scene object: an enable flag, a reference value, read and write
 * masks, the three stencil operations and the compare function.
 */
using Evtero.Json.Legacy;
using Evtero.Graphics;
using Evtero.Graphics.States;

namespace Evtero.Resource.Scene.V1
{
    public class StencilEffectDescription : SceneObjectDescription
    {
        [JSONValue(Name = "enabled")]
        public bool Enable;

        [JSONValue(Name = "referenceValue")]
        public int ReferenceValue;

        [JSONValue(Name = "mask")]
        public uint Mask;

        [JSONValue(Name = "writeMask")]
        public uint WriteMask;

        [JSONValue(Name = "fail")]
        public StencilOperation Fail;

        [JSONValue(Name = "zFail")]
        public StencilOperation ZFail;

        [JSONValue(Name = "zPass")]
        public StencilOperation ZPass;

        [JSONValue(Name = "function")]
        public CompareFunction Function;


        /// <summary>
        /// Defaults describe a disabled stencil. If it were enabled, it would pass every pixel
        /// (Always) and keep the stored value (Keep) for all three outcomes.
        /// </summary>
        public StencilEffectDescription()
        {
            Enable = false;
            ReferenceValue = 0;
            // 0xFFFFFFFF sets all 32 bits, so no bit is masked out of the comparison or the write.
            Mask = 0xFFFFFFFF;
            WriteMask = 0xFFFFFFFF;
            Fail = StencilOperation.Keep;
            ZFail = StencilOperation.Keep;
            ZPass = StencilOperation.Keep;
            Function = CompareFunction.Always;
        }
    }
}

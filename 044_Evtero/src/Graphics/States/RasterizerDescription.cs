/*
 * Holds the culling mode, the fill mode, and whether the scissor test and viewport apply. All four
 * presets use no culling and solid fill. They differ only in the two flags, with one preset for
 * each combination.
 */
namespace Evtero.Graphics.States
{
    public struct RasterizerDescription
    {
        public CullMode CullMode;
        public FillMode FillMode;
        public bool ScissorTestEnable;
        public bool ViewPortEnable;

        /// <summary>
        /// Copies each field, which is the same as plain struct assignment.
        /// </summary>
        public RasterizerDescription(RasterizerDescription description)
        {
            CullMode = description.CullMode;
            FillMode = description.FillMode;
            ScissorTestEnable = description.ScissorTestEnable;
            ViewPortEnable = description.ViewPortEnable;
        }

        public static readonly RasterizerDescription ScissorDisableViewPortDisable = new RasterizerDescription() { CullMode = CullMode.None, FillMode = FillMode.Solid, ScissorTestEnable = false, ViewPortEnable = false };

        public static readonly RasterizerDescription ScissorDisableViewPortEnable = new RasterizerDescription() { CullMode = CullMode.None, FillMode = FillMode.Solid, ScissorTestEnable = false, ViewPortEnable = true };

        public static readonly RasterizerDescription ScissorEnableViewPortEnable = new RasterizerDescription() { CullMode = CullMode.None, FillMode = FillMode.Solid, ScissorTestEnable = true, ViewPortEnable = true };

        public static readonly RasterizerDescription ScissorEnableViewPortDisable = new RasterizerDescription() { CullMode = CullMode.None, FillMode = FillMode.Solid, ScissorTestEnable = true, ViewPortEnable = false };
    }
}

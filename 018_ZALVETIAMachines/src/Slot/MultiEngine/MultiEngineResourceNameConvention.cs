namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The resource names of an engine of a multi-engine slot: its holders and line files carry the
    /// engine's index ({0}, as its users format them).
    /// </summary>
    public class MultiEngineResourceNameConvention : DefaultResourceNameConvention
    {
        public override string IconsHolderName => "icons_holder_{0}";

        public override string AnimIconHolderName => "anim_icons_holder_{0}";

        public override string LinesWidthName => "lines_width_{0}";

        public override string FrameLineFile => "slot/frame_lines_{0}.polyline";

        /// <summary>The node that holds the engine's lines.</summary>
        public virtual string LinesHolderName => "lines_holder_{0}";
    }
}

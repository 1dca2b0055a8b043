namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// The names a slot's package gives its resources: the icons and sounds scenes, the holders the reels draw
    /// their icons in, the icons' name patterns and win animation, the win lines' files and width node, the scatter
    /// scene and the anticipators' backgrounds. A machine whose package names them otherwise overrides them.
    /// </summary>
    public class DefaultResourceNameConvention : IResourceNameConvention
    {
        public virtual string IconsSceneName => "slot/icons.object";

        public virtual string SoundSceneName => "slot/sounds.object";

        public virtual string IconsHolderName => "icons_holder";

        public virtual string AnimIconHolderName => "anim_icons_holder";

        public virtual string StaticIconNamePattern => "icon_{0}";

        public virtual string AnimIconNamePattern => "icon_{0}_anim";

        public virtual string AnimationName => "win";

        public virtual string LinesWidthName => "lines_width";

        public virtual string LineConfigFile => "slot/line_config.polyline";

        public virtual string FrameLineFile => "slot/frame_lines.polyline";

        public virtual string ScatterSceneName => "slot/scatter.object";

        public virtual string AnticipatorsBgContainerTemplate => "anticipators_bg_{0}";

        /// <summary>A machine's package is named after its game id: "game7" for game 7.</summary>
        public virtual string GetMachinePackageName(int gameSubTypeId)
        {
            return string.Format("game{0}", gameSubTypeId);
        }
    }
}

namespace ZALVETIA.Machines.Slot
{
    /// <summary>The names under which a slot's resources stand: its scenes, icon holders and patterns, animation, line files and package.</summary>
    public interface IResourceNameConvention
    {
        string IconsSceneName { get; }

        string SoundSceneName { get; }

        /// <summary>A format with the reel (or engine) index.</summary>
        string IconsHolderName { get; }

        string AnimIconHolderName { get; }

        string StaticIconNamePattern { get; }

        string AnimIconNamePattern { get; }

        string AnimationName { get; }

        string LinesWidthName { get; }

        string LineConfigFile { get; }

        string FrameLineFile { get; }

        string GetMachinePackageName(int gameSubTypeId);
    }
}

using System;

namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// The variant of a scene resource to load: its layout aspect, orientation or quality set.
    /// Flags, so one resource may name several (LOGIC | OBJECT).
    /// </summary>
    [Flags]
    public enum SceneAspect : long
    {
        None = 0,
        NotSet = None,
        Default = 1L << 0,
        Portrait = 1L << 1,
        Landscape = 1L << 2,
        UiHd = 1L << 3,
        CustomAspect = 1L << 4,
        Release = 1L << 5,
        Full = 1L << 6,
        Resolution = 1L << 7,
        LOGIC = 1L << 8,
        Logic = LOGIC,
        OBJECT = 1L << 9,
        AspectRatio16_9 = 1L << 10,
        Aspect16_9 = AspectRatio16_9,
        _16x9 = AspectRatio16_9,
        AspectRatio = 1L << 11,
        Both = Portrait | Landscape,
        Common = 1L << 12,
        Desktop = 1L << 13,
        Fhd = 1L << 14,
        GameIndependent = 1L << 15,
        HeroProduction = 1L << 16,
        HighOrMedium = 1L << 17,
        LegacyV3 = 1L << 18,
        LobbyAndPopups = 1L << 19,
        Ltr = 1L << 20,
        Mobile43 = 1L << 21,
        Overlay = 1L << 22,
        REGULAR = 1L << 23,
        Standard = REGULAR,
        Ratio21_9 = 1L << 24,
        Resource = 1L << 25,
        Size1280_720 = 1L << 26,
        Size8K = 1L << 27,
        Vertical = Portrait,
        WIDE = 1L << 28,
        Wide = WIDE,
        Widescreen = WIDE
    }
}

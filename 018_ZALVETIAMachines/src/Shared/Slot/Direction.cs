using Evtero.Ext;

namespace ZALVETIA.Machines.Shared.Slot
{
    /// <summary>
    /// A step from one cell of the field to a neighbour; its value is the name a scene's state event is made
    /// of (442's sticky icons post "upgrade_{value}"; 450's rhombus coins face one of the last six, their values the
    /// coin's "coin_" nodes' suffixes, as its control names them). The first eight's values are invented: no file names them.
    /// </summary>
    public enum Direction
    {
        [Value("up")]
        Up,
        [Value("down")]
        Down,
        [Value("right")]
        Right,
        [Value("left")]
        Left,
        [Value("right_up")]
        RightUp,
        [Value("left_up")]
        LeftUp,
        [Value("right_down")]
        RightDown,
        [Value("left_down")]
        LeftDown,
        [Value("n")]
        Top,
        [Value("s")]
        Bottom,
        [Value("ne")]
        TopRight,
        [Value("nw")]
        TopLeft,
        [Value("se")]
        BottomRight,
        [Value("sw")]
        BottomLeft
    }
}

using Evtero.Ext;

namespace ZALVETIA.Machines.Shared.Slot
{
    /// <summary>
    /// A step from one cell of the field to a neighbour; its value is the name a scene's state event is made
    /// of (442's sticky icons post "upgrade_{value}"; 450's rhombus coins face one of the last six). The values are
    /// invented: no file names them.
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
        [Value("top")]
        Top,
        [Value("bottom")]
        Bottom,
        [Value("top_right")]
        TopRight,
        [Value("top_left")]
        TopLeft,
        [Value("bottom_right")]
        BottomRight,
        [Value("bottom_left")]
        BottomLeft
    }
}

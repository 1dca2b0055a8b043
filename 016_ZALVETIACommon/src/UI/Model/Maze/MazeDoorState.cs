namespace ZALVETIA.Common.UI.Model.Maze
{
    /// <summary>
    /// The state of a door on a maze board, as MazeDoorStateVo pairs it with the door's position.
    /// </summary>
    public enum MazeDoorState
    {
        Closed,
        Opened
    }
}

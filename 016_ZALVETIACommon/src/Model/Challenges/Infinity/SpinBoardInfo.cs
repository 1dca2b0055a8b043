namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Data representing after spin result to spin each board game by id
    /// </summary>
    public class SpinBoardInfo
    {
        public int LocationId { get; set; }
        public int BoardId { get; set; }

        public SpinBoardInfo(int locationId, int boardId)
        {
            LocationId = locationId;
            BoardId = boardId;
        }
    }
}

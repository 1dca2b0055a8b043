namespace Slots.Common.API.Model.Machine
{
    /// <summary>A board game's collect: beside what the collect pays, the field (card) the server chose.</summary>
    public class FarmCollectResponse : CollectResponse
    {
        public BoardGameMessage CardMessage;
    }
}

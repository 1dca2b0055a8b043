namespace ZALVETIA.Machines.Shared.ServiceFacade
{
    /// <summary>A scatter selection request: the game, the selection and the bet it is made on.</summary>
    public class ScatterRequestParams
    {
        public ScatterRequestParams(int subGameId, int selection, long bet)
        {
            SubGameId = subGameId;
            Selection = selection;
            Bet = bet;
        }

        public int SubGameId { get; }

        public int Selection { get; }

        public long Bet { get; }
    }
}

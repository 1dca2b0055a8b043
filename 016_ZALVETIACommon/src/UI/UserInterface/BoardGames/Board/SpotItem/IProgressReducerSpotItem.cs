namespace ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem
{
    /// <summary>
    /// CAI-9. CA. Infinity Challenges. New negative reward type of progress reducer
    /// </summary>
    public interface IProgressReducerSpotItem : IBoardGameSpotItem
    {
        #region Public methods

        /// <summary>
        /// Update promo state.
        /// </summary>
        /// <param name="promoActive"></param>
        void UpdatePromoState(bool promoActive);

        #endregion
    }
}

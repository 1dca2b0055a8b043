namespace ZALVETIA.Common.Model.Utils
{
    /// <summary>
    /// A paged view that a page navigator moves: shows a page and its previous/next buttons.
    /// </summary>
    public interface IScrollableObject
    {
        void SetPage(int page);

        void SetNextBtnVisible(bool visible);

        void SetPrevBtnVisible(bool visible);
    }
}

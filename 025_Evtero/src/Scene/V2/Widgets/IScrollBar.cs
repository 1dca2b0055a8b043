namespace Evtero.Scene.V2.Widgets
{
    /// <summary>
    /// A scroll bar of a scroll area: told the sizes of the view and of the content, and where the
    /// content now is.
    /// </summary>
    public interface IScrollBar
    {
        void UpdateSize(in Size viewPortSize, in Size contentSize);
        void UpdatePosition(in Vector2D contentPosition);
        void Show();
        void Hide();
    }
}

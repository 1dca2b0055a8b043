namespace Evtero.Scene.V2.Layout
{
    /// <summary>
    /// A layout element object that places a content object given to it by the scene builder.
    /// </summary>
    public interface ILayoutElementContentHolder
    {
        void SetContent(SceneObject sceneObject);
    }
}

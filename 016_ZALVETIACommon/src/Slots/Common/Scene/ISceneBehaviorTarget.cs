namespace Slots.Common.Scene
{
    /// <summary>
    /// A scene (a popup) that takes a behaviour of this kind: it owns the behaviour and lets it
    /// act on its nodes.
    /// </summary>
    public interface ISceneBehaviorTarget<in TBehavior>
    {
        void AttachBehavior(TBehavior behavior);
    }
}
